/*
 * Registers the serialized CameraController prefab as the single ICameraController binding, marked
 * NonLazy, whenever the container asks this installer for its bindings.
 */
using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;
using UnityEngine;

namespace Source.Game.Cameras
{
    public class CameraInstaller : MonoInstaller
    {
        [SerializeField]
        private CameraController _cameraControllerPrefab;

        public override void InstallBindings( IContainer container )
        {
            container.Bind<ICameraController>().AsSingle( _cameraControllerPrefab ).NonLazy();
        }
    }
}
