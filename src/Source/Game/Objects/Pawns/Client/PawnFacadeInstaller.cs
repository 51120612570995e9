/*
 * Adds the pawn's signal types to a dependency-injection container on top of the actor installer's
 * bindings, so pawn components can resolve each signal by its own type.
 */
using SBM.DependencyInjection.Containers;
using Source.Core.ZalbenexClientService;
using Source.Game.Gameplay;
using Source.Game.Objects.Pawns.View;
using Source.Game.Weapons;

namespace Source.Game.Objects.Pawns.Client
{
    public sealed class PawnFacadeInstaller : ActorFacadeInstaller
    {
        public PawnFacadeInstaller()
        {
        }

        public override void InstallBindings(IContainer container)
        {
            // The base call keeps the actor bindings; without it only the six pawn signals would
            // be installed.
            base.InstallBindings(container);

            container.BindSelf<PawnFlagChangedSignal>();
            container.BindSelf<PawnWeaponChangedSignal>();
            container.BindSelf<PawnAmmoChangedSignal>();
            container.BindSelf<PawnShieldChangedSignal>();
            container.BindSelf<PawnKillStreakChangedSignal>();
            container.BindSelf<PawnAnimatorEnabledSignal>();
        }
    }
}
