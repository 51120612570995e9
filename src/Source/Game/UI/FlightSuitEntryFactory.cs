using Source.Game.UI.Menus.Armory;

using SBM.DependencyInjection.Factories;

namespace Source.Game.UI
{
    /// <summary>
    /// Factory that is used to create and recycle Flight Suit Entrys.
    /// </summary>
    public sealed class FlightSuitEntryFactory : MonoFactory<FlightSuitEntry>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="prefab">FlightSuitEntry Prefab to Instantiate</param>
        /// <param name="initialSize">Pool Size</param>
        public FlightSuitEntryFactory(FlightSuitEntry prefab, int initialSize = 10) : base(prefab, initialSize)
        {
        }
    }
}
