/*
 * Armory page that lists the perks as PerkEntry rows in a SelectionList and sends equip requests
 * to the client API. Initialize copies the data service's perks once and sorts them by ascending
 * LevelID. Each transition in spawns a fresh entry from PerkEntryFactory for every non-null perk,
 * marks the one matching the profile's PerkID as equipped and remembers the one matching
 * ArmoryContext.PerkID, which OnMenuActive centres on. Transition out and OnDestroy unhook and
 * despawn every entry, so rows last only for one visit. An equip press calls EditPerk, and its
 * callback either refreshes the equipped marks or shows a message box.
 */
using SBM.DependencyInjection;
using Source.Core;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.Overlays;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Source.Game.UI.Menus.Armory
{
    public sealed class PerkSelection : MenuView
    {
        private const string PerksText = "PERKS";

        [SerializeField]
        private SelectionList _selectionListPrefab;
        [SerializeField]
        private AudioEvent _equipAudioEvent;

        [Inject]
        public IAudioService AudioService { get; set; }

        [Inject]
        private ArmoryContext Context { set { _context = value; } }
        [Inject]
        private IDataService DataService { set { _dataService = value; } }
        [Inject]
        public PerkEntryFactory WeaponEntryFactory { set { _perkFactory = value; } }
        [Inject]
        public IClientAPIService APIService { set { _apiService = value; } }
        [Inject]
        public IPlayerCache PlayerCache { set { _playerCache = value; } }
        [Inject]
        public GameSettings GameSettings { set { _gameSettings = value; } }
        [Inject]
        public IMessageBox MessageBox { set { _messageBox = value; } }

        private static readonly string EquipFailedTitle = "EQUIP FAILED";

        private ArmoryContext _context;
        private IDataService _dataService;
        private IClientAPIService _apiService;
        /// <summary>
        /// Entries spawned during the current visit; DestroyAllEntries uses this list to unhook and
        /// despawn them.
        /// </summary>
        private List<PerkEntry> _entries;
        private PerkEntryFactory _perkFactory;
        private IPlayerCache _playerCache;
        /// <summary>
        /// Filled once in Initialize and reused on every visit.
        /// </summary>
        private Perk[] _sortedPerks;

        private SelectionList _selectionList;
        /// <summary>
        /// The entry to centre on when the menu becomes active.
        /// </summary>
        private ISelectionEntry _scrollToSelection;
        private GameSettings _gameSettings;
        private IMessageBox _messageBox;

        /// <summary>
        /// The list is created here, so OnDestroy can run DestroyAllEntries safely even if the menu
        /// was never shown.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _entries = new List<PerkEntry>();

            if (_selectionListPrefab != null)
            {
                _selectionList = Instantiate(_selectionListPrefab, Transform);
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
                _sortedPerks = _dataService.Perks.ToArray();
                // Ascending by LevelID; e.g. levels 5, 2, 8 become 2, 5, 8. Array.Sort is not
                // stable, so perks sharing a level have no fixed order.
                Array.Sort(_sortedPerks, (a, b) =>
                {
                    return a.LevelID - b.LevelID;
                });
            }
            else
            {
                _logger.LogError("_dataService is null!");
            }

            if (_apiService == null)
            {
                _logger.LogError("_apiService is null!");
            }

            if (_perkFactory == null)
            {
                _logger.LogError("_perkFactory is null!");
            }

            if (_playerCache == null)
            {
                _logger.LogError("_playerCache is null!");
            }

            if (_gameSettings == null)
            {
                _logger.LogError("Game settings is null!");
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
            _perkFactory = null;
            _playerCache = null;
            _gameSettings = null;
            _messageBox = null;
        }

        protected override void OnMenuTransitionIn(object menuContext)
        {
            // Without context or data the page is left empty.
            if (_context == null || _dataService == null)
            {
                return;
            }

            int equippedPerk = _playerCache.UserData.Profile.PerkID;

            _selectionList.SetLoadoutText(PerksText);
            // The collapse size of the rows comes from the armory settings.
            _selectionList.UpdateChildCollpaseSize(_gameSettings.MenuSettings.ArmorySettings.PerkEntryCollapseSize);

            if (_perkFactory != null && _sortedPerks != null)
            {
                for (int i = 0; i < _sortedPerks.Length; ++i)
                {
                    Perk currentPerk = _sortedPerks[i];
                    if (currentPerk != null)
                    {
                        // Each perk gets its own pooled entry, added to the list before SetPerk
                        // fills it.
                        PerkEntry currentEntry = _perkFactory.Spawn();

                        if (_entries != null)
                        {
                            _entries.Add(currentEntry);
                        }

                        _selectionList.Add(currentEntry);

                        currentEntry.SetPerk(currentPerk);
                        currentEntry.EntrySelected += OnEntrySelected;
                        currentEntry.EquipSelected += OnEntryEquipped;
                        // Compares against the profile's equipped PerkID read once above, so
                        // exactly the matching perk shows as equipped.
                        currentEntry.SetEquipped(equippedPerk == currentPerk.ID);

                        // If several perks matched, the last one would win; if none match, the
                        // field keeps its earlier value.
                        if (currentPerk.ID == _context.PerkID)
                        {
                            _scrollToSelection = currentEntry;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Centring waits until the menu is active, after the entries were added on transition in.
        /// </summary>
        protected override void OnMenuActive()
        {
            _selectionList.CenterTo(_scrollToSelection, false);
        }

        protected override void OnMenuTransitionOut()
        {
            _selectionList.Hide();

            DestroyAllEntries();
        }

        /// <summary>
        /// Unhooks both events before despawning, so a pooled entry reused elsewhere no longer
        /// calls back into this menu.
        /// </summary>
        private void DestroyAllEntries()
        {
            if (_entries == null || _perkFactory == null)
            {
                return;
            }

            _selectionList.Clear();

            for (int i = 0; i < _entries.Count; ++i)
            {
                _entries[i].EntrySelected -= OnEntrySelected;
                _entries[i].EquipSelected -= OnEntryEquipped;
                _perkFactory.Despawn(_entries[i]);
            }

            _entries.Clear();
        }

        /// <summary>
        /// Selecting a row only changes the list's selection; equipping is a separate event.
        /// </summary>
        private void OnEntrySelected(PerkEntry selectedEntry)
        {
            if (selectedEntry == null)
            {
                return;
            }

            _selectionList.SetSelected(selectedEntry);
        }

        /// <summary>
        /// Sends only the perk ID; the equipped state is updated in OnPerkComplete, not here.
        /// </summary>
        private void OnEntryEquipped(PerkEntry selectedEntry)
        {
            if (selectedEntry == null)
            {
                return;
            }

            if (_apiService != null && _context != null)
            {
                _apiService.EditPerk(selectedEntry.PerkID, OnPerkComplete);
            }
        }

        /// <summary>
        /// On success, the equipped perk is read from the player cache profile rather than from the
        /// response, and every entry's mark is refreshed against it.
        /// </summary>
        private void OnPerkComplete(Core.WebServices.Responses.User.EditPerkResponse response)
        {
            if (response.Success)
            {
                for (int i = 0; i < _entries.Count; ++i)
                {
                    int equippedPerk = _playerCache.UserData.Profile.PerkID;
                    _entries[i].SetEquipped(equippedPerk == _entries[i].PerkID);
                    AudioService.Play(_equipAudioEvent);
                }
            }
            else
            {
                // A generic message is used unless the response carries an error message.
                string body = "Unable to equip perk!";
                if (response != null && response.Error != null)
                {
                    body = response.Error.Message;
                }

                _messageBox.Show(EquipFailedTitle, body, MessageBoxType.Confirm, "CONFIRM", "CANCEL");
            }
        }
    }
}
