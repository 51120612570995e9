using SBM.DependencyInjection.Signals;

namespace Source.Game.Objects.Pawns.View
{
    /// <summary>
    /// A signal for visual effects to set alpha of all pink elements.
    /// </summary>
    public sealed class ShowAliasSignal : Signal<bool>
    {
    }
}
