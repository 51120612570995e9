namespace Source.Game.UI.Gameplay.XPCoin
{
    using SBM.DependencyInjection.Factories;

    /// <summary>
    /// A pooling factory specifically created to spawn <c>XPCoin</c>s.
    /// </summary>
    public sealed class XPCoinFactory : MonoFactory<PlayerSeeker>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XPCoinFactory"/> class.
        /// </summary>
        /// <param name="prefab">The <c>XPCoin</c></param>
        /// <param name="initialSize">is the amount of coins that this pool contains from the start</param>
        public XPCoinFactory(PlayerSeeker prefab, int initialSize) : base(prefab, initialSize)
        {
        }
    }
}
