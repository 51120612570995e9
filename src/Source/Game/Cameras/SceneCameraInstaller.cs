/*
 * Binds the serialized SceneCameras as the single ISceneCameras, then in Start calls the
 * DelayInstaller base's DelayInject with ISceneCameras and ILightController.
 */
using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;
using UnityEngine;
using Source.Game.Graphics;

namespace Source.Game.Cameras
{
    public sealed class SceneCameraInstaller : DelayInstaller
    {
        [SerializeField]
        private SceneCameras _sceneCameras;

        public override void InstallBindings( IContainer container )
        {
            container.Bind<ISceneCameras>().AsSingle( _sceneCameras );
        }

        private void Start()
        {
            DelayInject<ISceneCameras, ILightController>();
        }
    }
}
