/*
 * Contract for starting a purchase by product ID and for reporting whether initialization is
 * complete.
 */
namespace Source.Core.Purchasing
{
    public interface IPurchasingService
    {
        bool IsInitialized { get; }

        void Purchase(int productID);
    }
}
