/*
 * Shows the local player's timed power-ups and bounty as a row of HUD elements, and reports how
 * much horizontal space the row takes. The constructor creates one element per power-up type under
 * the layout group and registers handlers on the injected signals. Dispose reports zero width and
 * unregisters those handlers. Pickup, bounty and UI-state signals become AddPowerUp and
 * RemovePowerUp calls, which start each element's own activate or deactivate animation. Elements
 * report back through ElementDeactivated, and the active count shared by AddPowerUp and that
 * handler sets both the sibling order and the width fired on the occupied-space signal.
 */
using System;
using System.Collections.Generic;
using Source.Core.ZalbenexClientService;
using Source.Core.NeonService;
using Source.Game.UI.Gameplay;
using Source.Game.Objects.Pawns.Client;
using UnityEngine;

namespace Source.Game.UI.PowerUpHUD
{
    public class PowerUpHUD : IDisposable
    {
        /// <summary>
        /// Values 0 up to Num are the dictionary keys and are looped over by index in
        /// OnSpectateRequestGranted; Num equals the number of real types, 3.
        /// </summary>
        private enum PowerUpType
        {
            Invalid = -1,
            DoubleDamage = 0,
            Invisibility,
            Bounty,
            Num
        }
        
        /// <summary>
        /// Compares and hashes keys by their integer value, so the dictionary works on the enum
        /// directly.
        /// </summary>
        private class PowerUpTypeComparer : IEqualityComparer<PowerUpType>
        {
            public bool Equals(PowerUpType x, PowerUpType y)
            {
                return x == y;
            }

            public int GetHashCode(PowerUpType obj)
            {
                return (int)obj;
            }
        }
        
        private const int HorizontalSpaceOccupiedPerElement = 85; // Horizontal space in pixels current prefabs occupied including the padding.
        
        /// <summary>
        /// Last state received from the UI-state signal; pickups are shown only while it is
        /// Spawned, so any pickup before the first state change is ignored.
        /// </summary>
        private GameplayUIState _currentUIState = GameplayUIState.Invalid;
        private Dictionary<PowerUpType, PowerUpHUDElement> _powerUpHUDElementObjs;
        /// <summary>
        /// Raised in AddPowerUp when an element was not already active, lowered when an element
        /// reports it has finished deactivating; it sets both the sibling index of new non-bounty
        /// elements and the reported width.
        /// </summary>
        private int _activePowerUpCount = 0;

        private PickupDespawnedSignal _pickupDespawnedSignal;
        private GameplayUIStateChangeSignal _gameplayUIStateChangeSignal;
        private BountyAvailableSignal _bountyAvailableSignal;
        private BountyCompletedSignal _bountyCompletedSignal;
        private BountyLostSignal _bountyLostSignal;
        private PowerUpHUDOccupiedSpaceChangedSignal _occupiedWidthChangedSignal;
        private SpectateRequestGrantedSignal _spectateRequestGrantedSignal;
        
        private SBM.Logging.ISBMLog _logger = null;
        private INeonService _neonService = null;

        public PowerUpHUD(RectTransform layoutGroupTransform,
                          PowerUpHUDElement doubleDamagePrefab,
                          PowerUpHUDElement invisibilityPrefab,
                          PowerUpHUDElement bountyPrefab,
                          SBM.Logging.ISBMLog logger,
                          INeonService neonService,
                          PickupDespawnedSignal pickupDespawnedSignal,
                          GameplayUIStateChangeSignal gameplayUIStateChangeSignal,
                          BountyAvailableSignal bountyAvailableSignal,
                          BountyCompletedSignal bountyCompletedSignal,
                          BountyLostSignal bountyLostSignal,
                          PowerUpHUDOccupiedSpaceChangedSignal occupiedWidthChangedSignal,
                          SpectateRequestGrantedSignal spectateRequestGrantedSignal)
        {
            _logger = logger;
            _neonService = neonService;
            _pickupDespawnedSignal = pickupDespawnedSignal;
            _gameplayUIStateChangeSignal = gameplayUIStateChangeSignal;
            _bountyAvailableSignal = bountyAvailableSignal;
            _bountyCompletedSignal = bountyCompletedSignal;
            _bountyLostSignal = bountyLostSignal;
            _occupiedWidthChangedSignal = occupiedWidthChangedSignal;
            _spectateRequestGrantedSignal = spectateRequestGrantedSignal;
            
            // One element per type from DoubleDamage to Bounty, so this is 3; it serves as the
            // dictionary capacity and for the check after instantiation.
            const int expectedNumPrefabPassed = (int)PowerUpType.Num;
            
            _powerUpHUDElementObjs = new Dictionary<PowerUpType, PowerUpHUDElement>(expectedNumPrefabPassed, new PowerUpTypeComparer());
            
            InstantiatePowerUpHUDElement(layoutGroupTransform, PowerUpType.DoubleDamage, doubleDamagePrefab);
            InstantiatePowerUpHUDElement(layoutGroupTransform, PowerUpType.Invisibility, invisibilityPrefab);
            InstantiatePowerUpHUDElement(layoutGroupTransform, PowerUpType.Bounty, bountyPrefab);

            // A mismatch is only logged, so the HUD still works for the types that were added.
            if (_powerUpHUDElementObjs.Count != expectedNumPrefabPassed)
            {
                _logger.LogError("PowerUpType and instantiated prefab count mismatch.");
            }

            // Each missing signal is logged and skipped, so construction finishes and only that
            // signal's handler never runs.
            if (_pickupDespawnedSignal != null)
            {
                _pickupDespawnedSignal.Register(OnPickupDespawned);
            }
            else
            {
                _logger.LogError("Pickup Despawned Signal Failed to be injected");
            }
            
            if (_gameplayUIStateChangeSignal != null)
            {
                _gameplayUIStateChangeSignal.Register(OnGameplayUIStateChange);
            }
            else
            {
                _logger.LogError("Gameplay UI State Change Signal Failed to be injected");
            }
            
            if (_bountyAvailableSignal != null)
            {
                _bountyAvailableSignal.Register(OnBountyAvailable);
            }
            else
            {
                _logger.LogError("Bounty Available Signal Failed to be injected");
            }
            
            if (_bountyCompletedSignal != null)
            {
                _bountyCompletedSignal.Register(OnBountyCompleted);
            }
            else
            {
                _logger.LogError("Bounty Completed Signal Failed to be injected");
            }

            if (_bountyLostSignal != null)
            {
                _bountyLostSignal.Register(OnBountyLost);
            }
            else
            {
                _logger.LogError("Bounty Lost Signal Failed to be injected");
            }
            
            if (_spectateRequestGrantedSignal != null)
            {
                _spectateRequestGrantedSignal.Register(OnSpectateRequestGranted);
            }
            else
            {
                _logger.LogError($"{nameof(_spectateRequestGrantedSignal)} Failed to be injected");
            }
        }

        public void Dispose()
        {
            // Reporting zero width lets whatever listens for the occupied space shrink back even
            // if elements were still active.
            if (_occupiedWidthChangedSignal != null)
            {
                _occupiedWidthChangedSignal.Fire(0f);
            }
            else
            {
                _logger.LogWarning($"{nameof(_occupiedWidthChangedSignal)} was null when {nameof(PowerUpHUD)}.{nameof(Dispose)}() was called. This might lead to the ChatEntries not resizing properly for the lobby");
            }
            
            if (_pickupDespawnedSignal != null)
            {
                _pickupDespawnedSignal.UnRegister(OnPickupDespawned);
            }
            
            if (_gameplayUIStateChangeSignal != null)
            {
                _gameplayUIStateChangeSignal.UnRegister(OnGameplayUIStateChange);
            }

            if (_bountyAvailableSignal != null)
            {
                _bountyAvailableSignal.UnRegister(OnBountyAvailable);
            }

            if (_bountyCompletedSignal != null)
            {
                _bountyCompletedSignal.UnRegister(OnBountyCompleted);
            }

            if (_bountyLostSignal != null)
            {
                _bountyLostSignal.UnRegister(OnBountyLost);
            }
            
            if (_spectateRequestGrantedSignal != null)
            {
                _spectateRequestGrantedSignal.UnRegister(OnSpectateRequestGranted);
            }

            // Clearing these five references makes a second Dispose skip their unregister calls.
            _pickupDespawnedSignal = null;
            _gameplayUIStateChangeSignal = null;
            _bountyAvailableSignal = null;
            _bountyCompletedSignal = null;
            _bountyLostSignal = null;
        }

        /// <summary>
        /// The element is parented without keeping its world position and at unit scale, so it
        /// takes its place under the layout group. Subscribing here is what lets the active count
        /// be lowered later. Dictionary.Add throws if a type is added twice.
        /// </summary>
        private void InstantiatePowerUpHUDElement(Transform parent, PowerUpType type, PowerUpHUDElement powerUpHUDElementPrefab)
        {
            var obj = UnityEngine.Object.Instantiate(powerUpHUDElementPrefab);
            obj.ElementDeactivated += OnPowerUpHUDElementDeactivated;

            var objTransform = obj.Transform;
            objTransform.SetParent(parent, false);
            objTransform.localScale = Vector3.one;
            _powerUpHUDElementObjs.Add(type, obj);
        }

        private void AddPowerUp(PowerUpType powerUpType, float duration)
        {
            if (!_powerUpHUDElementObjs.TryGetValue(powerUpType, out PowerUpHUDElement element))
            {
                _logger.LogError($"{nameof(PowerUpHUD)}.{nameof(AddPowerUp)} was called with type {powerUpType} which was not found in the HUDElementObjs dictionary!");
                return;
            }
            
            if (powerUpType == PowerUpType.Bounty)
            {
                // Bounties are always displayed on the right-most of the HUD.
                // bounties are not automatically started/expired, so index has to be manually set upon start.
                element.Transform.SetAsLastSibling();
            }
            else
            {
                // Non-bounty elements go just before those already shown: with none active the
                // index is 2, with one active it is 1.
                element.Transform.SetSiblingIndex(2 - _activePowerUpCount);
            }

            // A repeat pickup of a type that is already active changes neither the count nor the
            // width, and StartActivate then ignores it, so its timer is not refreshed.
            if (element.CurrentState != PowerUpHUDElement.State.ActiveOrActivating)
            {
                // Bounties should still result in layout re-sorting
                _activePowerUpCount++;
                // Width grows by 85 pixels per active element; for example, two active elements
                // report 170.
                _occupiedWidthChangedSignal?.Fire(_activePowerUpCount * HorizontalSpaceOccupiedPerElement);
            }

            element.StartActivate(duration);
        }
        
        private void RemovePowerUp(PowerUpType powerUpType, PowerUpDeactivationReason deactivationReason)
        {
            if (!_powerUpHUDElementObjs.TryGetValue(powerUpType, out PowerUpHUDElement element))
            {
                _logger.LogError($"{nameof(PowerUpHUD)}.{nameof(RemovePowerUp)} was called with type {powerUpType} which was not found in the HUDElementObjs dictionary!");
                return;
            }
            
            // The element ignores this if it is inactive or already deactivating, so callers may
            // remove types that are not shown.
            element.StartDeactivate(deactivationReason);
        }

        private void OnPickupDespawned(PickupDespawnInfo info)
        {
            // Only pickups by the local player while spawned are shown, and spawn item types other
            // than these two are ignored.
            if (info._isLocalPlayer && _currentUIState == GameplayUIState.Spawned)
            {
                if (info._spawnItemType == NorviRio.Core.SpawnItemType.DoubleDamage)
                {
                    AddPowerUp(PowerUpType.DoubleDamage, info._duration);
                }
                else if (info._spawnItemType == NorviRio.Core.SpawnItemType.Invisibility)
                {
                    AddPowerUp(PowerUpType.Invisibility, info._duration);
                }
            }
        }
        
        private void OnGameplayUIStateChange(GameplayUIState uiState)
        {
            _currentUIState = uiState;
            // On death, both timed power-ups end with the negative animation, while the bounty
            // element is left as it is.
            if (uiState == GameplayUIState.Dead)
            {
                RemovePowerUp(PowerUpType.DoubleDamage, PowerUpDeactivationReason.Death);
                RemovePowerUp(PowerUpType.Invisibility, PowerUpDeactivationReason.Death);
            }
        }
        
        /// <summary>
        /// Turns the absolute expiration time into seconds left; for example, an expiration of
        /// 130.5 against a network time of 100.0 gives a 30.5-second countdown. The target and
        /// rarity are not used, and unlike pickups this runs in any UI state.
        /// </summary>
        private void OnBountyAvailable(PawnFacade targetPlayer, int rarity, double expirationTime)
        {
            // Using NetworkTime here is better than using LocalTime, since ping is taken out of the equation.
            AddPowerUp(PowerUpType.Bounty, (float)(expirationTime - _neonService.NetworkTime));
        }

        private void OnBountyCompleted(PawnFacade bountyTarget)
        {
            // Success selects the positive exit animation.
            RemovePowerUp(PowerUpType.Bounty, PowerUpDeactivationReason.Success);
        }

        private void OnBountyLost(NorviRio.Core.BountyLostStatus bountyLostStatus)
        {
            // Fail selects the negative exit animation.
            RemovePowerUp(PowerUpType.Bounty, PowerUpDeactivationReason.Fail);
        }
        
        private void OnSpectateRequestGranted()
        {
            // Covers DoubleDamage, Invisibility and Bounty, and any of them that are inactive
            // ignore the call.
            for (var i = 0; i < (int)PowerUpType.Num; i++)
            {
                RemovePowerUp((PowerUpType)i, PowerUpDeactivationReason.Fail);
            }
        }

        private void OnPowerUpHUDElementDeactivated(PowerUpHUDElement deactivatedElement)
        {
            // Moving the finished element to the front keeps the remaining active ones at the end
            // of the row, which the indices in AddPowerUp rely on.
            deactivatedElement.Transform.SetAsFirstSibling();
            _activePowerUpCount--;

            _occupiedWidthChangedSignal?.Fire(_activePowerUpCount * HorizontalSpaceOccupiedPerElement);
        }
    }
}
