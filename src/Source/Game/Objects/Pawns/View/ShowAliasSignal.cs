using SBM.DependencyInjection.Signals;

namespace Source.Game.Objects.Pawns.View
{
    /// <summary>
    /// Shows or hides the players' aliases above their characters (the Player Names setting).
    /// </summary>
    public sealed class ShowAliasSignal : Signal<bool>
    {
    }
}
