/*
 * Binds the serialized LightController instance as the single ILightController in the dependency
 * container.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.Graphics {
    public sealed class LightInstaller : DelayInstaller {
        [SerializeField]
        private LightController _lightController;
        public override void InstallBindings(IContainer container) {
            container.Bind<ILightController>().AsSingle(_lightController);
        }
    }
}
