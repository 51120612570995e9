/*
 * Base installer for actor facades that registers the five per-actor signal types under their own
 * types. A subclass that overrides InstallBindings without calling base leaves them unbound.
 */
using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;
using UnityEngine;

namespace Source.Game.Objects
{
    public abstract class ActorFacadeInstaller : MonoInstaller
    {
        protected ActorFacadeInstaller() {}

        public override void InstallBindings(IContainer container)
        {
            container.BindSelf<ActorAngleChangedSignal>();
            container.BindSelf<ActorInclineChangedSignal>();
            container.BindSelf<ActorSpawnedSignal>();
            container.BindSelf<ActorDiedSignal>();
            container.BindSelf<ActorCurrentVelocitySignal>();
        }
    }
}
