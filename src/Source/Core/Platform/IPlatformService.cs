namespace Source.Core.Platform
{
    /// <summary>
    /// Platform Service from which to fetch important platform-based constants i.e. Steam IDs, 
    /// Epic Games Launcher, etc. 
    /// </summary>
    public interface IPlatformService
    {
        /// <summary>
        /// Flag denoting whether or not the platform service has been successfully initialized and authenticated
        /// </summary>
        bool IsAuthenticated { get; }

        /// <summary>
        /// Unique identifier for the currently connected platform user
        /// </summary>
        string UserID { get; }

        /// <summary>
        /// Current platform type being used i.e. Steam, Epic Launcher, etc.
        /// </summary>
        string PlatformType { get; }
    }
}
