namespace Source.Game.UI.Navigation
{
    /// <summary>
    /// Represents what type of navigation event has happened.
    /// </summary>
    public enum NavigationEventType
    {
        /// <summary>
        /// GameBack is 0 and the default event type.
        /// </summary>
        GameBack,
        GameChat
    }
}
