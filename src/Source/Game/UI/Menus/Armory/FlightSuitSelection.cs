/*
 * Builds the armory's flight suit list. Initialize copies the data service's avatars sorted by ID.
 * Each transition in spawns one pooled entry per suit, sets ownership and equip button state from
 * the player cache, and remembers the entry matching the context's suit so OnMenuActive can center
 * on it. Leaving or destroying the menu unhooks and despawns every entry. Pressing equip sends an
 * edit request to the client API. On success, owned entries are re-marked from the player cache
 * and a signal reports the new avatar ID; on failure, a message box shows the error.
 */
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using System.Collections.Generic;
using UnityEngine;
using Source.Core.Overlays;
using Source.Core.Caches;
using Source.Game.Settings;
using SBM.DependencyInjection;
using Source.Core.ZalbenexClientService;
using Source.Core.Audio;
using Avatar = Source.Core.WebServices.Data.Avatar;

namespace Source.Game.UI.Menus.Armory
{
	public sealed class FlightSuitSelection : MenuView
	{
        /// <summary>
        /// Header text written into the selection list on each transition in.
        /// </summary>
        private const string FlightSuitText = "FLIGHT SUITS";
		#region Inspector

		[SerializeField]
		private SelectionList _selectionListPrefab;

        [SerializeField]
        private AudioEvent _equipAudioEvent;

        #endregion Inspector

        #region Injections

        [Inject]
        private ArmoryContext Context { get; set; }

        [Inject]
        private IDataService DataService { get; set; }

        [Inject]
        private FlightSuitEntryFactory WeaponEntryFactory { get; set; }

        [Inject]
        private IClientAPIService APIService { get; set; }

        [Inject]
        private IPlayerCache PlayerCache { get; set; }

        [Inject]
        private GameSettings GameSettings { get; set; }

        [Inject]
        private IMessageBox MessageBox { get; set; }

        [Inject]
        private AvatarChangeConfirmedSignal AvatarChangeConfirmedSignal { get; set; }

        [Inject]
        public IAudioService AudioService { get; set; }

        #endregion Injections
        #region Data

        /// <summary>
        /// Tracks spawned entries so DestroyAllEntries can unhook and despawn each one; the
        /// selection list itself is cleared separately.
        /// </summary>
        private List<FlightSuitEntry> _entries;
        /// <summary>
        /// Array built once in Initialize and reused on every visit.
        /// </summary>
        private Avatar[] _sortedFlightSuits;

        private SelectionList _selectionList;
        /// <summary>
        /// Entry to center on when the menu becomes active, chosen when a suit's ID equals the
        /// context's FlightSuitID.
        /// </summary>
        private ISelectionEntry _scrollToSelection;

        #endregion Data

        #region Initialization

        protected override void Awake()
		{
			base.Awake();

            _entries = new List<FlightSuitEntry>();

            if (_selectionListPrefab != null)
            {
                // Created once per view under this view's Transform; each visit adds entries to
                // this same instance and clears them again.
                _selectionList = Instantiate(_selectionListPrefab, Transform);
            }
        }

        public override void Initialize()
		{
            base.Initialize();

            if (DataService != null)
            {
                _sortedFlightSuits = DataService.Avatars.ToArray();
                // Sorts ascending by ID through subtraction, so IDs 7, 3, 5 become 3, 5, 7 and the
                // list order does not depend on the service's order.
                System.Array.Sort(_sortedFlightSuits,
                    (Avatar a, Avatar b) => 
                    {
                        return a.ID - b.ID;
                    }
                );
            }
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

            DestroyAllEntries();

            Context = null;
            DataService = null;
            APIService = null;
            WeaponEntryFactory = null;
            PlayerCache = null;
            GameSettings = null;
            MessageBox = null;
        }
		#endregion Initialization

		#region MenuView

		/// <summary>
		/// Runs on each visit. The previous visit's entries were despawned in OnMenuTransitionOut,
		/// so the list is rebuilt from scratch.
		/// </summary>
		protected override void OnMenuTransitionIn(object menuContext)
		{
			if (Context == null || DataService == null)
			{
				return;
			}

            _selectionList.SetLoadoutText(FlightSuitText);

            _selectionList.UpdateChildCollpaseSize(GameSettings.MenuSettings.ArmorySettings.AvatarEntryCollapseSize);

            // Read once per visit and compared against each owned suit to decide which entry shows
            // as equipped.
            int equippedFlightSuitID = PlayerCache.UserData.Profile.AvatarID;

            if (WeaponEntryFactory != null && _sortedFlightSuits != null)
            {
                for (int i = 0; i < _sortedFlightSuits.Length; i++)
                {
                    Avatar flightSuit = _sortedFlightSuits[i];
                    if (flightSuit != null)
                    {
                        // Spawned from the factory pool. The handlers added below are removed in
                        // DestroyAllEntries before despawn; otherwise a reused entry would raise
                        // each event into this menu more than once.
                        FlightSuitEntry entry = WeaponEntryFactory.Spawn();
                        if (_entries != null)
                        {
                            _entries.Add(entry);
                        }
                        _selectionList.Add(entry);
                        bool isOwned = PlayerCache.IsAvatarOwned(flightSuit.ID);
                        entry.SetAvatar(flightSuit, isOwned);
                        entry.BuySelected += OnBuySelected;
                        entry.EquipSelected += OnEntryEquipped;

                        AvatarData playerAvatarData = PlayerCache.GetAvatarData(flightSuit.ID);

                        // Three cases: a suit not owned gets a disabled equip button, an owned
                        // suit other than the current one gets an enabled button with Equip text,
                        // and the current suit is marked equipped.
                        if (!isOwned)
                        {
                            entry.ToggleEquipButton(false);
                        }
                        else 
                        {
                            // Only enable equip and update button state if owned
                            if (playerAvatarData.ID != equippedFlightSuitID)
                            {
                                entry.ToggleEquipButton(true);
                                entry.SetEquipButtonText(EquipButtonTextState.Equip);
                            }
                            else
                            {
                                // Set equipped disables equip button.
                                entry.SetEquipped(true);
                            }
                        }

                        // Did we navigate from another menu, and try to enetr back into this one. If so, center onto that element.
                        if (flightSuit.ID == Context.FlightSuitID)
                        {
                            _scrollToSelection = entry;
                        }
                    }
                }
            }
		}

        protected override void OnMenuActive()
        {
            // Centering waits until the menu is active; the target was picked during the
            // transition in.
            _selectionList.CenterTo(_scrollToSelection);
        }

        protected override void OnMenuTransitionOut()
		{
            _selectionList.Hide();
            // Entries are despawned on every exit, so their pooled instances are free while this
            // menu is hidden.
            DestroyAllEntries();
		}

        #endregion MenuView

        #region Logic

        /// <summary>
        /// Returns early without the list or factory, since despawning needs the factory.
        /// </summary>
        private void DestroyAllEntries()
        {
            if (_entries == null || WeaponEntryFactory == null)
            {
                return;
            }

            // The selection list is cleared before the entries are despawned, so it holds no
            // references to pooled objects.
            _selectionList.Clear();
            for (int i = 0; i < _entries.Count; i++)
            {
                _entries[i].BuySelected -= OnBuySelected;
                _entries[i].EquipSelected -= OnEntryEquipped;
                WeaponEntryFactory.Despawn(_entries[i]);
            }
            _entries.Clear();
        } 

        #endregion Logic

        #region Event Handlers

        private void OnBuySelected(FlightSuitEntry selectedEntry)
        {
            if (selectedEntry == null)
            {
                return;
            }
        }
        /// <summary>
        /// Sends the request with this suit's ID. No entry changes until the reply reaches
        /// OnFlightSuitComplete.
        /// </summary>
        private void OnEntryEquipped(FlightSuitEntry selectedEntry)
        {
            if (selectedEntry == null)
            {
                return;
            }

            if (APIService != null && Context != null)
            {
                APIService.EditAvatar(selectedEntry.SuitID, OnFlightSuitComplete);
            }
        }

        private readonly static string EquipFailedTitle = "EQUIP FAILED";
        private void OnFlightSuitComplete(Source.Core.WebServices.Responses.User.EditAvatarResponse response)
        {
            if (response.Success)
            {
                // The equipped ID is read back from the player cache rather than taken from the
                // request, and the signal fires with that value.
                int id = PlayerCache.UserData.Profile.AvatarID;

                AvatarChangeConfirmedSignal.Fire(id);

                // Each owned entry is marked equipped only if its ID matches, which also unmarks
                // the previous suit; entries not owned keep a disabled equip button.
                for (int i = 0; i <_entries.Count; i++)
                {
                    FlightSuitEntry entry = _entries[i];
                    if (PlayerCache.IsAvatarOwned(entry.SuitID))
                    {
                        entry.SetEquipped(id == entry.SuitID);
                        AudioService.Play(_equipAudioEvent, null, false);
                    }
                    else 
                    {
                        entry.ToggleEquipButton(false);
                    }
                }
            }
            else
            {
                // Default text, replaced by the server's error message when the response carries
                // one.
                string msg = "Unable to equip avatar!";
                if (response != null && response.Error != null)
                {
                    msg = response.Error.Message;
                }

                MessageBox.Show(EquipFailedTitle, msg,
                MessageBoxType.Confirm, "CONFIRM", "CANCEL");
            }
        }

        #endregion Event Handlers
    }
}
