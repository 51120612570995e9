/*
 * Bundles six gameplay signals so one injected object can hand them all to an input device.
 * Construction only stores the references, and each signal is exposed through a read-only
 * property.
 */
using System;
using Source.Core.ZalbenexClientService;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Gameplay.HUD;

namespace Source.Game.InputDevices
{
    /// <summary>
    /// Collection of Gameplay specific signals.
    /// </summary>
    public sealed class InputDeviceSignals : IDisposable
    {
        /// <summary>
        /// The field names do not all match the properties that expose them:
        /// _updateSecondaryFillSignal backs UpdateWeaponFillSignal, _localPlayerCreatedSignal backs
        /// LocalPlayerCreatedSignal, and _gameplayStateChangedSignal backs
        /// GetGameplayUIStateChange.
        /// </summary>
        private GameplayInputSignal _gameplayInputSignal;
        private LocalPawnCreatedSignal _localPlayerCreatedSignal;
        private SetWeaponSelectionSignal _setWeaponSelectionSignal;
        private UpdateWeaponFillSignal _updateSecondaryFillSignal;
        private WeaponCooldownChangedSignal _weaponCooldownChangedSignal;
        private GameplayUIStateChangeSignal _gameplayStateChangedSignal;

        /// <summary>
        /// The constructor parameters are resolved by the container; InputDeviceInstaller binds
        /// this class as a single instance. Values are stored as given, with no null checks.
        /// </summary>
        public InputDeviceSignals(
            GameplayInputSignal gameplayInputSignal,
            LocalPawnCreatedSignal localPlayerCreatedSignal,
            SetWeaponSelectionSignal setPrimarySelectedSignal,
            UpdateWeaponFillSignal updateWeaponFillSignal,
            WeaponCooldownChangedSignal weaponCooldownChangedSignal,
            GameplayUIStateChangeSignal gameplayUIStateChange
        )
        {
            _gameplayInputSignal = gameplayInputSignal;
            _localPlayerCreatedSignal = localPlayerCreatedSignal;
            _setWeaponSelectionSignal = setPrimarySelectedSignal;
            _updateSecondaryFillSignal = updateWeaponFillSignal;
            _weaponCooldownChangedSignal = weaponCooldownChangedSignal;
            _gameplayStateChangedSignal = gameplayUIStateChange;
        }

        public GameplayInputSignal GameplayInputSignal
        {
            get { return _gameplayInputSignal; }
        }

        public LocalPawnCreatedSignal LocalPlayerCreatedSignal
        {
            get { return _localPlayerCreatedSignal; }
        }

        public SetWeaponSelectionSignal SetWeaponSelectionSignal
        {
            get { return _setWeaponSelectionSignal; }
        }

        public UpdateWeaponFillSignal UpdateWeaponFillSignal
        {
            get { return _updateSecondaryFillSignal; }
        }

        public WeaponCooldownChangedSignal WeaponCooldownChangedSignal
        {
            get { return _weaponCooldownChangedSignal; }
        }
        /// <summary>
        /// Despite its Get prefix, this is a property; it returns the gameplay UI state change
        /// signal.
        /// </summary>
        public GameplayUIStateChangeSignal GetGameplayUIStateChange
        {
            get { return _gameplayStateChangedSignal; }
        }

        /// <summary>
        /// Dispose only clears this object's references; it does not dispose or unsubscribe the
        /// signals themselves. After it runs, every property returns null.
        /// </summary>
        public void Dispose()
        {
            _gameplayInputSignal = null;
            _localPlayerCreatedSignal = null;
            _setWeaponSelectionSignal = null;
            _updateSecondaryFillSignal = null;
            _weaponCooldownChangedSignal = null;
            _gameplayStateChangedSignal = null;
        }
    }
}
