/*
 * Wires the countdown: the view is bound to the instance set on this scene object, and the
 * controller is bound to its interface as a single non-lazy service. The controller then gets that
 * view, the signals and the services through its injected properties.
 */
using SBM.DependencyInjection.Installers;
using  SBM.DependencyInjection.Containers;
using UnityEngine;

namespace Source.Game.UI.Gameplay.CountdownTimers
{
    public sealed class CountdownTimerInstaller : MonoInstaller
    {
        [SerializeField] private CountdownTimerView _view;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<ICountdownTimerView>()
                .AsSingle<CountdownTimerView>(_view);
            
            container.Bind<ICountdownTimerController>()
                .AsSingle<CountdownTimerController>()
                .NonLazy();
        }
    }
}
