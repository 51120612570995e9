namespace Source.Core.StorageServices
{
    /// <summary>
    /// Where a file lives.
    /// </summary>
    public enum LocationDirectory
    {
        /// <summary>
        /// The application's persistent data folder (Application.persistentDataPath).
        /// </summary>
        Persistent,

        /// <summary>
        /// Another name of <see cref="Persistent"/>, as the settings code spells it.
        /// </summary>
        PersistentDataPath = Persistent,

        /// <summary>
        /// The files shipped with the application (Application.streamingAssetsPath); read only.
        /// </summary>
        Application
    }
}
