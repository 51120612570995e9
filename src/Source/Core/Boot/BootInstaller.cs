using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Core.Boot
{
    /// <summary>
    /// The Boot scene's bindings: its view and the controller that logs the player in.
    /// </summary>
    public sealed class BootInstaller : MonoInstaller
    {
        [SerializeField]
        private BootView _bootView;

        public override void InstallBindings(IContainer container)
        {
            // Binds the view serialized on this installer, so BootController receives this scene's
            // instance.
            container.Bind<BootView>().AsSingle(_bootView);
            container.Bind<BootController>().AsSingle().NonLazy();
        }
    }
}
