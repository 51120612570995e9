/*
 * Binds the robot model's services in its container. RobotAnimator is bound through the generic
 * base installer, IPawnWeapon is bound to a single RobotWeapon, and the scene's bones and the base
 * installer's animator are bound as instances.
 */
using SBM.DependencyInjection;
using SBM.DependencyInjection.Containers;
using Source.Game.Objects.Pawns.View;
using UnityEngine;

namespace Source.Game.Objects.Robots.View
{
    /// <summary>
    /// Specifies the bindings for all scene-specific services.
    /// </summary>
    public class RobotViewInstaller : ActorVisualInstaller<RobotAnimator>
    {
        /// <summary>
        /// Assigned in the inspector, and bound as the IPawnBones instance.
        /// </summary>
        [SerializeField]
        private RobotBones _actorbones;

        public override void InstallBindings(IContainer container)
        {
            base.InstallBindings(container);

            container.Bind<IPawnWeapon>().AsSingle<RobotWeapon>();
            container.Bind<IPawnBones>().AsSingle(_actorbones);
            container.Bind<Animator>().AsSingle(_animator);
        }
    }
}
