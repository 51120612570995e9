/*
 * Binds one shared PickupService. NonLazy builds it eagerly, so its constructor subscribes to the
 * pickup signals even though nothing requests it.
 */
using SBM.DependencyInjection.Installers;
using Source.Game.Data;
using Source.Game.Factories;
using Source.Game.Gameplay;

namespace Source.Game.Gameplay
{
    public sealed class GameplayInstaller : MonoInstaller
    {
        public override void InstallBindings(SBM.DependencyInjection.Containers.IContainer container)
        {
            container.Bind<PickupService>().AsSingle().NonLazy();
        }
    }
}
