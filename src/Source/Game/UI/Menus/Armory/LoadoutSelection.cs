/*
 * Armory hub menu showing the player's loadout slots and two cards for the current perk and flight
 * suit. Awake instantiates the collection and both cards, Initialize subscribes to their selection
 * events, and every transition in refreshes slots and cards from the player cache. Selecting a
 * slot, the perk or the flight suit first writes the choice into the injected armory context, then
 * fires a signal that pushes the matching selection screen, so that screen opens with the context
 * already set.
 */
using Source.Game.Settings;
using System.Collections.Generic;
using UnityEngine;
using SBM.DependencyInjection;
using Source.Core.Caches;
using Source.Core.WebServices.Data;
using Source.Game.UI.Gameplay.Loadout;
using Source.Game.UI.Signals;

namespace Source.Game.UI.Menus.Armory
{
    public sealed class LoadoutSelection : MenuView
    {
        /// <summary>
        /// Scale applied to the loadout collection's elements during Initialize.
        /// </summary>
        private const float LoadoutScale = 1.25f;
        #region Inspector

        [SerializeField]
        private LoadoutCollection _loadoutCollectionPrefab;

        /// <summary>
        /// One prefab serves both cards: Awake creates a copy under each parent, and only the data
        /// set later makes one a perk card and the other a flight suit card.
        /// </summary>
        [SerializeField]
        private SimpleSelectableCardView _perkFlightSuitPrefab;

        [SerializeField]
        private Transform _loadoutParent;

        [SerializeField]
        private Transform _flightSuitParent;

        [SerializeField]
        private Transform _perkParent;

        #endregion Inspector

        #region Instantiated depenencies

        LoadoutCollection _loadoutCollection;

        private IPlayerCache _playerCache;
        private RequestActiveMenuSignal _setActiveMenuSignal;
        private ArmoryContext _armoryContext;

        SimpleSelectableCardView _flightSuit;
        SimpleSelectableCardView _perk;
        #endregion Instantiated depenencies

        #region Injections

        [Inject]
        public IPlayerCache PlayerCache { get { return _playerCache; } set { _playerCache = value; } }

        [Inject]
        public RequestActiveMenuSignal SetActiveMenuSignal { set { _setActiveMenuSignal = value; } }

        [Inject]
        public ArmoryContext ArmoryContext { set { _armoryContext = value; } }

        #endregion Injections


        protected override void Awake()
        {
            base.Awake();

            if (_loadoutCollectionPrefab != null)
            {
                _loadoutCollection = Instantiate(_loadoutCollectionPrefab, _loadoutParent);
            }

            if (_perkFlightSuitPrefab != null)
            {
                _flightSuit = Instantiate(_perkFlightSuitPrefab, _flightSuitParent);
                _perk = Instantiate(_perkFlightSuitPrefab, _perkParent);
            }
        }

        /// <summary>
        /// Subscriptions happen here, after injection, because the number of hooked slots depends
        /// on the player cache's loadouts.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (_playerCache == null)
            {
                _logger.LogError("_playerCache was not injected!");
            }

            if (_setActiveMenuSignal == null)
            {
                _logger.LogError("_setActiveMenuSignal is null");
            }

            
            if (_loadoutCollection != null)
            {
                _loadoutCollection.SetElementScale(LoadoutScale);
                List<LoadoutSlotView> loadoutSlots = _loadoutCollection.Slots;
                LoadoutData[] loadouts = _playerCache.UserData.Loadouts;
                // Only slots with matching loadout data are hooked. For example, 4 slots and 3
                // loadouts hook slots 0 to 2 and leave the fourth without handlers.
                int count = Mathf.Min(loadoutSlots.Count, loadouts.Length);
                if (loadoutSlots != null && count > 0)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        loadoutSlots[i].PrimarySelected += OnPrimarySelected;
                        loadoutSlots[i].SecondarySelected += OnSecondarySelected;
                    }
                }
            }

            if (_perk != null)
            {
                _perk.CardSelected += OnPerkSelected;
            }

            if (_flightSuit != null)
            {
                _flightSuit.CardSelected += OnFlightSuitSelected;

            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_loadoutCollection != null)
            {
                List<LoadoutSlotView> loadoutSlots = _loadoutCollection.Slots;
                // Unhooks every slot, not just the hooked count; removing a handler that was never
                // added does nothing in C#.
                if (loadoutSlots != null && loadoutSlots.Count > 0)
                {
                    // Cannot use LINQ here, he always produces lambdas tied to loadoutView instance.
                    for (int i = 0; i < loadoutSlots.Count; ++i)
                    {
                        loadoutSlots[i].PrimarySelected -= OnPrimarySelected;
                        loadoutSlots[i].SecondarySelected -= OnSecondarySelected;
                    }
                }
            }

            if (_perk != null)
            {
                _perk.Card.ClearSprite();
                _perk.CardSelected -= OnPerkSelected;
            }

            if (_flightSuit != null)
            {
                _flightSuit.CardSelected -= OnFlightSuitSelected;
            }

            _playerCache = null;
        }

        /// <summary>
        /// The slot ID indexes Loadouts directly, so it must be below the array length. The context
        /// stays unchanged when the cache, its user data or its loadouts are null.
        /// </summary>
        private void SetArmoryContext(int slot, bool primary)
        {
            if (_playerCache != null && _playerCache.UserData != null && _playerCache.UserData.Loadouts != null)
            {
                _armoryContext.Loadout = _playerCache.UserData.Loadouts[slot];
                _armoryContext.IsPrimary = primary;
            }
        }

        /// <summary>
        /// Runs on every visit, so choices made in the submenus show on return. Slot i gets loadout
        /// i's primary and secondary IDs, up to the smaller of the slot and loadout counts.
        /// </summary>
        protected override void OnMenuTransitionIn(object menuContext)
        {
            if (_loadoutCollection != null)
            {
                List<LoadoutSlotView> loadoutSlots = _loadoutCollection.Slots;
                LoadoutData[] loadouts = _playerCache.UserData.Loadouts;

                int count = Mathf.Min(loadoutSlots.Count, loadouts.Length);
                if (loadoutSlots != null && count > 0)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        int primaryID = loadouts[i].PrimaryID;
                        int secondaryID = loadouts[i].SecondaryID;

                        loadoutSlots[i].ConfigureArmorySlot(i, primaryID, secondaryID);
                    }
                }
            }

            if (_perk != null)
            {
                _perk.Card.SetPerk(_playerCache.UserData.Profile.PerkID);
            }

            if (_flightSuit != null)
            {
                _flightSuit.Card.SetAvatar(_playerCache.UserData.Profile.AvatarID);
            }
        }

        #region Event Handlers

        /// <summary>
        /// The context is written before the signal so the pushed weapon screen finds the loadout
        /// and primary flag already set. The secondary handler differs only in passing false.
        /// </summary>
        private void OnPrimarySelected(LoadoutSlotView slot)
        {
            if (slot != null)
            {
                SetArmoryContext(slot.ID, true);

                if (_setActiveMenuSignal != null)
                {
                    _setActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.WeaponSelection, animate: true);
                }
            }
        }

        private void OnSecondarySelected(LoadoutSlotView slot)
        {
            if (slot != null)
            {
                SetArmoryContext(slot.ID, false);
                if (_setActiveMenuSignal != null)
                {
                    _setActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.WeaponSelection, animate: true);
                }
            }
        }

        /// <summary>
        /// Stores the current perk ID so the perk screen opens knowing which perk is equipped.
        /// </summary>
        private void OnPerkSelected()
        {
            if (_armoryContext != null && _playerCache != null)
            {
                _armoryContext.PerkID = _playerCache.UserData.Profile.PerkID;

                if (_setActiveMenuSignal != null)
                {
                    _setActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.PerkSelection, animate: true);
                }
            }
        }

        /// <summary>
        /// FlightSuitSelection centers on the suit whose ID equals its context's FlightSuitID. If
        /// both menus share one context, storing the equipped ID here makes that screen open on the
        /// current suit.
        /// </summary>
        private void OnFlightSuitSelected()
        {
            if (_armoryContext != null && _playerCache != null)
            {
                _armoryContext.FlightSuitID = _playerCache.UserData.Profile.AvatarID;

                if (_setActiveMenuSignal != null)
                {
                    _setActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.FlightSuitSelection, animate: true);
                }
            }
        }

        #endregion Event Handlers
    }
}
