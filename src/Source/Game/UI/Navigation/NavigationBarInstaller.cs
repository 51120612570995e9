/*
 * Binds the serialized NavigationBar as the single INavigationBar and binds NavigationBarSignal to
 * itself, so both can be injected.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.UI.Navigation
{
    public sealed class NavigationBarInstaller : MonoInstaller
    {
        [SerializeField] private NavigationBar _navigationBar = null;
        public override void InstallBindings(IContainer container)
        {
            //// Bind the Navigation Bar view to its interface
            container.Bind<INavigationBar>().AsSingle(_navigationBar);
            container.BindSelf<NavigationBarSignal>();
        }
    }
}
