using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using Source.Game.Data;
using UnityEngine;

namespace Source.Game.Objects.Pawns.View
{
    /// <summary>
    /// Provides custom bindings for the player view.
    /// </summary>
    public sealed class PawnViewInstaller : ActorVisualInstaller<PawnAnimator>
    {
        /// <summary>
        /// Bones which represents an player character.
        /// </summary>
        [SerializeField] private PawnBones _actorbones;

        /// <inheritdoc />
        public override void InstallBindings(IContainer container)
        {
            base.InstallBindings(container);

            container.Bind<IPawnWeapon>().AsTransient<PawnWeapon>();
            container.Bind<IPawnBones>().AsSingle(_actorbones);
        }
    }
}
