/*
 * Server regions: Invalid is -1, NA to AP are 0 to 3, and Count is 4.
 */
namespace Source.Core.WebServices
{
    public enum Region
    {
        Invalid = -1,
        NA,
        SA,
        EU,
        AP,
        Count
    }
}
