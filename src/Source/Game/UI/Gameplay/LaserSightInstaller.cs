/*
 * Binds LaserSight to the serialized prefab, so the container builds LaserSight instances from
 * that prefab with AsPrefab's second argument set to false.
 */
using SBM.DependencyInjection.Installers;
using Source.Game.UI.Gameplay.Player;
using UnityEngine;

namespace Source.Game.UI.Gameplay
{
    public sealed class LaserSightInstaller : MonoInstaller
    {
        [SerializeField] private LaserSight _laserSightPrefab;
        
        /// <inheritdoc cref="MonoInstaller.InstallBindings" />
        public override void InstallBindings(SBM.DependencyInjection.Containers.IContainer container)
        {
            container.Bind<LaserSight>().AsPrefab(_laserSightPrefab, false);
        }
    }
}
