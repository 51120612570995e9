using SBM.DependencyInjection.Factories;

namespace Source.Game.UI.Overlay
{
    /// <summary>
    /// Factory class that produces EdgeIndictors (arrows)
    /// </summary>
    public sealed class EdgeIndicatorFactory : MonoFactory<EdgeIndicator>
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="prefab">Prefab to Instantiate</param>
        /// <param name="initialSize">Pool size</param>
        public EdgeIndicatorFactory(EdgeIndicator prefab, int initialSize = 10) : base(prefab, initialSize)
        {
        }

        #endregion // Constructor
    }
}
