/*
 * Signal that carries the scene location the application should reload into.
 */
using SBM.DependencyInjection.Signals;
using Source.Core.Scenes;

namespace Source.Core.Connectivity
{
    public sealed class ApplicationReloadSignal : Signal<SceneLocation>
    {
        public ApplicationReloadSignal()
        {
        }
    }
}
