/*
 * A single lookup: GetString maps an int string ID to a string.
 */
namespace Source.Game.UI.Localization
{
    public interface ILocalization
    {
        string GetString(int stringID);
    }
}
