/*
 * Binds the inspector-assigned trail as the container's single IProjectileTrail instance, so
 * anything resolving that interface receives this one trail.
 */
using UnityEngine;
using Source.Game.Weapons.Trails;

namespace Source.Game.UI.Gameplay.Trajectory
{
    using SBM.DependencyInjection.Containers;
    using SBM.DependencyInjection.Installers;

    public sealed class ProjectileTrailInstaller : MonoInstaller
    {
        [SerializeField]
        private BaseProjectileTrail _projectileTrail;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<IProjectileTrail>().AsSingle(_projectileTrail);
        }
    }
}
