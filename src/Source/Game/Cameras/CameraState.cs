namespace Source.Game.Cameras
{
    /// <summary>
    /// State of camera from which to govern follow behavior and UI behavior
    /// </summary>
    internal enum CameraState
    {
        /// <summary>
        /// None is zero, so it is the default of any unassigned field.
        /// </summary>
        None,
        Spectate,
        SpawnCinematic,
        FollowPlayer,
        FollowKiller,
        LastPlayerPosition
    }
}
