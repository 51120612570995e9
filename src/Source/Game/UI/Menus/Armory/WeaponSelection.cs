/*
 * Builds the armory list of weapon cards for one loadout slot, primary or secondary as the shared
 * ArmoryContext says, and handles selecting, stat display, mod editing and equipping. On each
 * transition in, it walks the weapon types in LevelID order and resolves one weapon per matching
 * type through GetWeaponSelectionMod. It spawns a pooled entry for each weapon and subscribes to
 * that entry's four events. Transition out and destruction undo those subscriptions and despawn
 * every entry. Equipping sends an EditLoadout request, changes the local loadout and equipped
 * marks at once, and refreshes them again when the reply arrives. Injected services arrive through
 * setter-only properties and Initialize only logs the ones that are missing.
 */
using SBM;
using SBM.DependencyInjection;
using SBM.Logging;
using Source.Core;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.Overlays;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;
using Source.Game.Settings;
using Source.Game.UI.Signals;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.UI.Menus.Armory
{
    public sealed class WeaponSelection : MenuView
    {
#pragma warning disable
        [SerializeField]
        private SelectionList _selectionListPrefab;

        [SerializeField]
        private AudioEvent _equipAudioEvent;
#pragma warning restore

        private ArmoryContext _context = null;
        private IDataService _dataService = null;
        private IClientAPIService _apiService = null;
        private List<WeaponEntry> _entries = null;
        private RequestActiveMenuSignal _setActiveMenuSignal = null;
        private WeaponEntryFactory _weaponEntryFactory = null;
        private IPlayerCache _playerCache = null;
        /// <summary>
        /// Weapon types ordered by ascending LevelID, built once in Initialize; the order of cards
        /// in the list follows this array.
        /// </summary>
        private WeaponType[] _sortedWeaponTypes = null;
        /// <summary>
        /// One flag shared by all entries rather than one per entry; it decides whether a newly
        /// selected entry opens its stats, and transition out resets it.
        /// </summary>
        private bool _statsToggled = false;
        private SelectionList _selectionList = null;
        /// <summary>
        /// Set during transition in to the entry of the currently equipped weapon, then passed to
        /// CenterTo; it stays null if no entry was equipped.
        /// </summary>
        private ISelectionEntry _scrollToSelection = null;
        private ISelectionEntry _selectedEntry = null;
        private GameSettings _gameSettings = null;
        private IMessageBox _messageBox = null;

        /// <summary>
        /// Title of the message box shown when the server reports a failed equip.
        /// </summary>
        private static readonly string EquipFailedTitle = "EQUIP FAILED";

        [Inject]
        private ArmoryContext Context
        {
            set { _context = value; }
        }

        [Inject]
        private IDataService DataService
        {
            set { _dataService = value; }
        }

        [Inject]
        public RequestActiveMenuSignal SetActiveMenuSignal
        {
            set { _setActiveMenuSignal = value; }
        }

        [Inject]
        public WeaponEntryFactory WeaponEntryFactory
        {
            set { _weaponEntryFactory = value; }
        }

        [Inject]
        public IClientAPIService APIService
        {
            set { _apiService = value; }
        }

        [Inject]
        public IPlayerCache PlayerCache
        {
            set { _playerCache = value; }
        }

        [Inject]
        public GameSettings GameSettings
        {
            set { _gameSettings = value; }
        }

        [Inject]
        public IMessageBox MessageBox
        {
            set { _messageBox = value; }
        }

        [Inject]
        public IAudioService AudioService
        {
            get;
            set;
        }

        protected override void Awake()
        {
            base.Awake();

            _entries = new List<WeaponEntry>();

            if (_selectionListPrefab != null)
            {
                // The list is created as a child of this view's Transform; without a prefab
                // _selectionList stays null.
                _selectionList = GameObject.Instantiate(_selectionListPrefab, Transform);
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            if (_context == null)
            {
                _logger.LogError("_context is null!");
            }

            if (_dataService != null)
            {
                // Sorted in place with a subtraction comparer, so types with LevelID 5, 1, 3 end
                // up in the order 1, 3, 5.
                _sortedWeaponTypes = _dataService.WeaponTypes.ToArray();

                Array.Sort<WeaponType>(_sortedWeaponTypes, (a, b) =>
                {
                    return a.LevelID - b.LevelID;
                });
            }
            else
            {
                _logger.LogError("_dataService is null!");
            }

            if (_setActiveMenuSignal == null)
            {
                _logger.LogError("_setActiveMenuSignal is null");
            }

            if (_apiService == null)
            {
                _logger.LogError("_apiService is null!");
            }

            if (_weaponEntryFactory == null)
            {
                _logger.LogError("_weaponEntryFactory is null!");
            }

            if (_playerCache == null)
            {
                _logger.LogError("_playerCache is null!");
            }

            if (_messageBox == null)
            {
                _logger.LogError("Message box is not injected!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            DestroyAllEntries();

            _context = null;
            _dataService = null;
            _apiService = null;
            _weaponEntryFactory = null;
            _playerCache = null;
            _messageBox = null;
        }

        protected override void OnMenuTransitionIn(object menuContext)
        {
            // The label is built from the loadout ID, so loadout 2 shows "LOADOUT 2".
            _selectionList.SetLoadoutText("LOADOUT " + _context.Loadout.ID);
            _selectionList.UpdateChildCollpaseSize(_gameSettings.MenuSettings.ArmorySettings.WeaponEntryCollapseSize);

            // This is the weapon now in the slot being edited; when it is null no entries are
            // built, but CenterTo still runs.
            Weapon playerWeapon = _dataService.GetWeapon(_context.WeaponID);
            if (_weaponEntryFactory != null && playerWeapon != null && _sortedWeaponTypes != null)
            {
                for (int i = 0; i < _sortedWeaponTypes.Length; ++i)
                {
                    WeaponType weaponType = _sortedWeaponTypes[i];

                    // Only types belonging to the slot being edited are listed, primary types for
                    // the primary slot and the rest for the secondary.
                    if (weaponType.IsPrimary == _context.IsPrimary)
                    {
                        Weapon weapon = GetWeaponSelectionMod(weaponType.ID, playerWeapon);
                        // Reference equality holds only for the type of the loadout weapon,
                        // because GetWeaponSelectionMod returns that same object for its own type.
                        bool equipped = (weapon == playerWeapon);

                        if (weapon != null)
                        {
                            // Entries come from a pool, so every handler added below must be
                            // removed in DestroyAllEntries before despawning. Otherwise a reused
                            // entry would raise each event into two sets of handlers.
                            WeaponEntry entry = _weaponEntryFactory.Spawn();

                            if (_entries != null)
                            {
                                _entries.Add(entry);
                            }

                            _selectionList.Add(entry);
                            entry.SetWeapon(weapon);
                            entry.EntrySelected += OnEntrySelected;
                            entry.EditModSelected += OnEditModSelected;
                            entry.EquipSelected += OnEquipSelected;
                            entry.StatsToggleSelected += OnStatsToggleSelected;
                            entry.SetEquipped(equipped);

                            if (equipped)
                            {
                                _scrollToSelection = entry;
                                _selectionList.SetSelected(entry);
                            }
                        }
                    }
                }
            }

            // The list is centered on the equipped entry, or on null when nothing was equipped.
            _selectionList.CenterTo(_scrollToSelection);
        }

        protected override void OnMenuTransitionOut()
        {
            _selectionList.Hide();

            // Entries are despawned on every exit, so each transition in rebuilds the list from
            // the current data.
            DestroyAllEntries();

            // Resetting the flag means the next visit starts with stats closed for newly selected
            // entries.
            _statsToggled = false;
        }

        /// <summary>
        /// Picks the weapon to show for one type, in this order: the loadout weapon if it belongs
        /// to this type, then the mod saved in the player cache, then the type's base weapon, and
        /// for a type not in the cache the first weapon with original rarity. Example: for family
        /// 4, if the cache holds WeaponSelected 12, the result is weapon 12; if it holds 0, the
        /// result is the base weapon of family 4; if no weapon matches, the result is null and the
        /// type gets no card.
        /// </summary>
        private Weapon GetWeaponSelectionMod(int familyID, Weapon loadoutWeapon)
        {
            Weapon weapon = null;

            if (familyID == loadoutWeapon.WeaponTypeID)
            {
                weapon = loadoutWeapon;
            }
            else if (_playerCache != null)
            {
                PlayerWeaponType playerWeaponType = _playerCache.GetWeaponType(familyID);

                if (playerWeaponType != null)
                {
                    // player has unlocked this weapon
                    if (playerWeaponType.WeaponSelected > 0)
                    {
                        // player has selected a weapon mod for this weapon
                        weapon = _dataService.GetWeapon(playerWeaponType.WeaponSelected);
                    }
                    else
                    {
                        // player has not selected a mod, so use the base weapon
                        weapon = _dataService.GetBaseWeapon(familyID);
                    }
                }
                else
                {
                    // player has not unlocked this weapon, grab it explicitly
                    List<Weapon> weapons = _dataService.Weapons;
                    // This is a linear scan in which the first match in data order wins.
                    int count = weapons.Count;

                    for (int i = 0; i < count; ++i)
                    {
                        Weapon currWeapon = _dataService.Weapons[i];

                        if (currWeapon != null && currWeapon.WeaponTypeID == familyID && currWeapon.RarityID == DataServiceConstants.Weapon_Rarity_OriginalID)
                        {
                            weapon = currWeapon;
                            break;
                        }
                    }
                }
            }

            return weapon;
        }

        private void DestroyAllEntries()
        {
            if (_entries == null || _weaponEntryFactory == null)
            {
                return;
            }

            // The list is cleared before the entries go back to the pool, so it holds no despawned
            // entries.
            _selectionList.Clear();

            for (int i = 0; i < _entries.Count; ++i)
            {
                _entries[i].EntrySelected -= OnEntrySelected;
                _entries[i].EditModSelected -= OnEditModSelected;
                _entries[i].EquipSelected -= OnEquipSelected;
                _entries[i].StatsToggleSelected -= OnStatsToggleSelected;
                _weaponEntryFactory.Despawn(_entries[i]);
            }

            _entries.Clear();
        }

        private void OnEntrySelected(WeaponEntry selectedEntry)
        {
            if (selectedEntry == null)
            {
                return;
            }

            _selectionList.SetSelected(selectedEntry);
            if (_statsToggled)
            {
                // This only turns stats on for the entry being selected; SetStats is not called on
                // any other entry here.
                selectedEntry.SetStats(true);
            }
        }

        private void OnEditModSelected(WeaponEntry selectedEntry)
        {
            if (selectedEntry == null)
            {
                return;
            }

            if (_context != null)
            {
                // The chosen weapon is stored in the shared context before the mod selection
                // screen is pushed on top of this one.
                _context.ModID = selectedEntry.WeaponID;
            }

            if (_setActiveMenuSignal != null)
            {
                _setActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.ModSelection, true);
            }
        }

        private void OnEquipSelected(WeaponEntry selectedEntry)
        {
            if (selectedEntry == null)
            {
                return;
            }

            if (_apiService != null && _context != null)
            {
                LoadoutData loadout = _context.Loadout;

                if (loadout != null)
                {
                    // Only the slot being edited gets the weapon ID and the other is sent as 0:
                    // weapon 15 in the primary slot sends (15, 0), and in the secondary slot it
                    // sends (0, 15).
                    int primaryID = _context.IsPrimary ? selectedEntry.WeaponID : 0;
                    int secondaryID = !_context.IsPrimary ? selectedEntry.WeaponID : 0;

                    _apiService.EditLoadout(loadout.ID, primaryID, secondaryID, OnLoadoutConfirmed);

                    // The local loadout is changed right after the request is sent, without
                    // waiting for the reply, so the equipped marks and sound update at once.
                    if (_context.IsPrimary)
                    {
                        loadout.PrimaryID = primaryID;
                    }
                    else
                    {
                        loadout.SecondaryID = secondaryID;
                    }

                    UpdateLoadoutSelection();

                    AudioService.Play(_equipAudioEvent);
                }
            }
        }

        private void OnStatsToggleSelected(WeaponEntry selectedEntry)
        {
            if (selectedEntry == null)
            {
                return;
            }

            // Because the flag is shared, toggling on one entry and then on another flips it twice
            // and closes the stats on the second entry.
            _statsToggled = !_statsToggled;

            selectedEntry.SetStats(_statsToggled);
        }

        private void OnLoadoutConfirmed(EditLoadoutResponse response)
        {
            if (response.Success)
            {
                // On success the context's loadout is replaced by the player cache's copy for the
                // loadout ID returned by the server.
                _context.Loadout = _playerCache.GetLoadout(response.Data.LoadoutID);
                UpdateLoadoutSelection();
            }
            else
            {
                // This default text is shown when the response carries no error message.
                string message = "Unable to equip weapon!";

                if (response != null && response.Error != null)
                {
                    message = response.Error.Message;
                }

                // The box is shown with confirm and cancel labels and is given no callback.
                _messageBox.Show(EquipFailedTitle, message, MessageBoxType.Confirm, "CONFIRM", "CANCEL");
            }
        }

        /// <summary>
        /// Marks as equipped each entry whose weapon ID equals the context's WeaponID and clears
        /// the mark on all others. For the equipped weapon it also writes that ID into the player
        /// cache's WeaponSelected for its type. GetWeaponSelectionMod reads that value on the next
        /// visit, so the choice persists in the list.
        /// </summary>
        private void UpdateLoadoutSelection()
        {
            for (int i = 0; i < _entries.Count; ++i)
            {
                bool equipped = _context.WeaponID == _entries[i].WeaponID;
                _entries[i].SetEquipped(equipped);

                // if this entry is selected, update the selected weapon in our player cache
                if (equipped)
                {
                    _playerCache.GetWeaponType(_dataService.GetWeapon(_context.WeaponID).WeaponTypeID).WeaponSelected = _context.WeaponID;
                }
            }
        }
    }
}
