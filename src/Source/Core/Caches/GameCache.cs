namespace Source.Core.Caches
{
    /// <summary>
    /// What the client keeps of its last connection to the web backend.
    /// </summary>
    public sealed class GameCache
    {
        /// <summary>
        /// Where the asset bundles are downloaded from.
        /// </summary>
        public string CDNLocation { get; set; }
    }
}
