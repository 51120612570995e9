/*
 * Registers the gameplay UI signals with the container, each bound to its own type, so components
 * can inject them. It also binds GameplayUIStateService, the ILocalization implementation and the
 * scene's LoadoutView.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.UI.Signals
{
    /// <summary>
    /// Helper class used to install our signals for the gameplay UI.
    /// </summary>
    public sealed class GameplayUISignalInstaller : MonoInstaller
    {
        /// <summary>
        /// The scene's LoadoutView instance, bound as is so components can inject it.
        /// </summary>
        [SerializeField] private Gameplay.Loadout.LoadoutView _loadoutView;

        /// <summary>
        /// Install all gameplay UI signals.
        /// </summary>
        public override void InstallBindings(IContainer container)
        {
            container.BindSelf<UI.Gameplay.GameplayInputSignal>();
            container.BindSelf<SetModeDetailsSignal>();
            container.BindSelf<SetRoundClockSignal>();
            container.BindSelf<SetScoreDisplaySignal>();
            container.BindSelf<ShowPlayerCardSignal>();
            container.BindSelf<HidePlayerCardSignal>();
            container.BindSelf<ShowPlayerIndicatorArrowSignal>();
            container.BindSelf<UI.Gameplay.Trajectory.ToggleFireTrajectorySignal>();
            container.BindSelf<UI.Gameplay.Trajectory.UpdateFireTrajectorySignal>();
            container.BindSelf<Objects.Pawns.View.ShowAliasSignal>();
            container.BindSelf<Objects.ShowGoreSignal>();
            container.BindSelf<UI.Gameplay.HUD.SetPerkIconSignal>();
            container.BindSelf<ResetHealthHUDSignal>();
            container.BindSelf<UI.Gameplay.HUD.SetWeaponSelectionSignal>();
            container.BindSelf<UI.Gameplay.HUD.WeaponCooldownChangedSignal>();
            container.BindSelf<UpdateHealthHUDSignal>();
            container.BindSelf<UI.Gameplay.HUD.UpdatePerkFillSignal>();
            container.BindSelf<UI.Gameplay.HUD.UpdateWeaponFillSignal>();
            container.BindSelf<UI.Gameplay.HUD.UpdateWeaponImageSignal>();
            container.BindSelf<UI.Gameplay.PlayerHealthChangedSignal>();
            container.BindSelf<UI.Gameplay.HUD.UpdatePerkDataSignal>();
            container.BindSelf<UI.Gameplay.DamageNumbers.ShowDamageNumberSignal>();
            container.BindSelf<UI.Gameplay.HUD.ShowHUDSignal>();
            container.BindSelf<UI.Gameplay.GameplayUIStateChangeSignal>();
            container.BindSelf<UpdateSpawnStateViewSignal>();
            container.BindSelf<UI.Gameplay.GameplayShowLoadoutSignal>();

            // NonLazy creates the service at install time instead of on first request.
            container.Bind<Gameplay.GameplayUIStateService>().AsSingle<Gameplay.GameplayUIStateService>().NonLazy();

            // Requests for ILocalization resolve to a single Localization.
            container.Bind<Localization.ILocalization>().AsSingle<Localization.Localization>();

            // Binds the serialized instance instead of constructing one, so the binding uses
            // whatever is assigned in the scene.
            container.Bind<Gameplay.Loadout.LoadoutView>().AsSingle(_loadoutView).NonLazy();

            // GameEnd fires this signal when it completes, and EventProcessor listens to
            // ShowImmersionModeSignal.
            container.BindSelf<Gameplay.GameEndCompletedSignal>();
            container.BindSelf<Menus.Settings.ShowImmersionModeSignal>();
        }
    }
}
