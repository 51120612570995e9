/*
 * Unity component that binds nothing itself; on Start it passes its serialized Arena to
 * DelayInstallInject with the IArena and ICameraController types.
 */
using SBM.DependencyInjection.Installers;
using Source.Game.Arenas;
using Source.Game.Cameras;
using UnityEngine;
using SBM.DependencyInjection.Containers;

namespace Source.Game.Installers
{
    public sealed class ArenaInstaller : DelayInstaller
    {
        [SerializeField] private Arena _arena = null;

        /// <inheritdoc />
        public override void InstallBindings(IContainer container)
        {
        }

        private void Start()
        {
            DelayInstallInject<IArena, ICameraController>(_arena);
        }
    }
}
