namespace Source.Game.UI.Gameplay
{
    using SBM.DependencyInjection.Signals;

    /// <summary>
    /// Signal for notifying when the local player's health has changed
    /// </summary>
    public sealed class PlayerHealthChangedSignal : Signal<int>
    {
    }
}
