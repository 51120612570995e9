/*
 * Registers, while the container runs this installer, the reachability verifier component from a
 * serialized field as a single shared instance, three signal types bound to themselves, and a
 * single mouse cursor.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using Source.Game.Signals;
using Source.Game.UI;
using UnityEngine;

namespace Source.Core.Connectivity
{
    public sealed class ApplicationStateInstaller : MonoInstaller
    {
        [SerializeField]
        private InternetReachabilityVerifier _verifier;

        public ApplicationStateInstaller()
        {
        }

        public override void InstallBindings(IContainer container)
        {
            // Binds the component assigned to the serialized field rather than a type the
            // container provides.
            container.Bind<InternetReachabilityVerifier>().AsSingle(_verifier);
            container.BindSelf<ApplicationReloadSignal>();
            container.BindSelf<ApplicationPausedSignal>();
            container.BindSelf<InGameMenusSignal>();
            // No instance is passed here, unlike the verifier, only the type argument.
            container.Bind<MouseCursor>().AsSingle<MouseCursor>();
        }
    }
}
