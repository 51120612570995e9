/*
 * Makes the container supply IMessageBox from the MessageBox prefab set in the inspector, so
 * consumers reach the overlay only through the interface.
 */
using UnityEngine;

using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection;

namespace Source.Core.Overlays
{
    public sealed class MessageBoxInstaller : MonoInstaller 
    {
        [SerializeField] MessageBox _messageBoxPrefab;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<IMessageBox>().AsPrefab(_messageBoxPrefab, true);
        }
    }
}
