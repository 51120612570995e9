/*
 * Binds the NetworkMonitorGraph component assigned in the inspector as the container's single
 * instance, so injection targets that existing scene object.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using UnityEngine;

namespace NorviRio.Unity.Debugging
{
    public sealed class NetworkMonitorGraphInstaller : MonoInstaller
    {
        [SerializeField]
        private NetworkMonitorGraph _graphComponent;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<NetworkMonitorGraph>().AsSingle<NetworkMonitorGraph>(_graphComponent);
        }
    }
}
