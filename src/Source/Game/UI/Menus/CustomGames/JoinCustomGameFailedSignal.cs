using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Menus.CustomGames
{
    /// <summary>
    /// Signal for notifying the <see cref="JoinCustomGameController"/> of join custom game failure
    /// </summary>
    public sealed class JoinCustomGameFailedSignal : Signal { }
}
