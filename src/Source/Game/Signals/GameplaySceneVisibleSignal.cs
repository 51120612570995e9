/*
 * Signal type that carries no data and has only a parameterless constructor.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.Signals
{
    public sealed class GameplaySceneVisibleSignal : Signal
    {
        public GameplaySceneVisibleSignal()
        {
        }
    }
}
