/*
 * Builds the custom game creation menu: a set of cycling list views for region, public or private,
 * game mode, player count and map, plus a spectator toggle and a friend invite list. Awake
 * prepares the fixed option lists and hooks the create button, and Initialize then registers for
 * request and connection signals and fills the views from the data service. Changing the game mode
 * refills the player count and map views through a callback. Pressing create turns the selected
 * indices into a request to the Neon service, and a successful response stores the invited
 * friends' IDs in the shared custom game context. Request signals lock all controls, and failure
 * signals unlock them.
 */
namespace Source.Game.UI.Menus.CustomGames
{
    using Neon.Core.Client;
    using Source.Core.Caches;
    using Source.Core.NeonService;
    using Source.Core.WebServices;
    using Source.Core.WebServices.Data;
    using Source.Core.WebServices.Responses.Game;
    using Source.Game.UI.InviteFriends;
    using SBM;
    using SBM.DependencyInjection;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;


    public sealed class CreateCustomGameController : SBMBehaviour, IInitialize
    {
        /// <summary>
        /// Region values 0 through 3 are shown in enum order, so a region view index is cast
        /// straight back to a Region when the game is created.
        /// </summary>
        private const int RegionCount = 4;
        /// <summary>
        /// The mode with this ID is offered only the single "1 VS 1" player count, whether or not
        /// it is marked team based.
        /// </summary>
        private const int DuelGameModeID = 5;

        /// <summary>
        /// The map name and map ID lists are kept parallel, so entry i in each describes the same
        /// map and the map view's index picks the ID that is sent.
        /// </summary>
        private List<string> _cachedGameMapStrings;
        private List<int> _cachedGameMapIDs;
        private List<string> _gameTypeStrings;
        private List<string> _teamBasedPlayerCountStrings;
        private List<string> _nonTeamBasedPlayerCountStrings;
        private List<string> _duelPlayerCountStrings;

        [SerializeField] private IteratingListView _regionView;
        [SerializeField] private IteratingListView _gameTypeView;
        [SerializeField] private IteratingListView _gameModeView;
        [SerializeField] private IteratingListView _playerCountView;
        [SerializeField] private IteratingListView _gameMapView;
        [SerializeField] private ToggleButton _allowSpectatorsButton;

        [SerializeField] private Button _createGameButton;

        /// <summary>
        /// Displays the list of friends we can invite to this game.
        /// </summary>
        [SerializeField] private FriendInviteList _inviteList;

        [Inject] private INeonService NeonService { get; set; }
        [Inject] private IDataService DataService { get; set; }
        [Inject] private RequestingGameSignal RequestingGameSignal { get; set; }
        [Inject] private ConnectionFailedSignal ConnectionFailedSignal { get; set; }
        [Inject] private RequestingGameFailedSignal RequestingGameFailedSignal { get; set; }
        [Inject] private IPlayerCache PlayerCache { get; set; }
        [Inject] private CustomGameContext CustomGameContext { get; set; }

        protected override void Awake()
        {
            base.Awake();

            _cachedGameMapStrings = new List<string>();
            _cachedGameMapIDs = new List<int>();
            // Order matters: OnCreateGameClicked treats index 1 as private and any other index as
            // public.
            _gameTypeStrings = new List<string> { "PUBLIC", "PRIVATE" };
            // Index i in each player count list means (i + 1) * 2 players. For example, "2 VS 2"
            // and "4" are both at index 1, which gives 4.
            _teamBasedPlayerCountStrings = new List<string> { "1 VS 1", "2 VS 2", "3 VS 3", "4 VS 4" };
            _nonTeamBasedPlayerCountStrings = new List<string> { "2", "4", "6", "8" };
            _duelPlayerCountStrings = new List<string> { "1 VS 1" };

            if (_createGameButton != null)
            {
                _createGameButton.onClick.AddListener(OnCreateGameClicked);
            }
            else
            {
                LogError($"{nameof(_createGameButton)} is null!");
            }
        }

        public void Initialize()
        {
            // Without a data service, no signals are registered and the views are never filled.
            if (DataService == null)
            {
                LogError($"{nameof(DataService)} is null!");
                return;
            }

            RequestingGameSignal?.Register(OnRequestingGame);
            ConnectionFailedSignal?.Register(OnConnectionFailed);
            RequestingGameFailedSignal?.Register(OnRequestingGameFailed);

            PopulateIteratingLists();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_createGameButton != null)
            {
                _createGameButton.onClick.RemoveListener(OnCreateGameClicked);
            }

            RequestingGameSignal?.UnRegister(OnRequestingGame);
            ConnectionFailedSignal?.UnRegister(OnConnectionFailed);
            RequestingGameFailedSignal?.UnRegister(OnRequestingGameFailed);

            // Clears the injected references after the callbacks are unregistered, so this
            // destroyed component holds no services.
            NeonService = null;
            DataService = null;
            RequestingGameSignal = null;
            ConnectionFailedSignal = null;
            RequestingGameFailedSignal = null;
        }

        private void PopulateIteratingLists()
        {
            var regionStrings = new List<string>(RegionCount);
            for (int i = 0; i < RegionCount; ++i)
            {
                regionStrings.Add(((Region)i).GetName());
            }

            _regionView.Init(regionStrings);
            // Starts the region view on the player's profile region, using its enum value as the
            // index.
            _regionView.SetIterator((int)PlayerCache.UserData.Profile.Region);
            _gameTypeView.Init(_gameTypeStrings);

            List<GameMode> gameModes = DataService.GameModes;
            int gameModeCount = gameModes.Count;
            var gameModeStrings = new List<string>(gameModeCount);
            for (int i = 0; i < gameModeCount; ++i)
            {
                GameMode gameMode = gameModes[i];
                gameModeStrings.Add(gameMode.Name);
            }

            // The view calls PopulateGameModeDependentIteratingList with the new index whenever
            // the mode changes. The direct call fills the player count and map views for the first
            // mode.
            _gameModeView.Init(gameModeStrings, PopulateGameModeDependentIteratingList);
            PopulateGameModeDependentIteratingList(0);
        }

        private void PopulateGameModeDependentIteratingList(int newGameModeIndex)
        {
            List<GameMode> gameModes = DataService.GameModes;
            // If GameModes is empty, even index 0 fails this check, so the player count and map
            // views are left untouched.
            if (newGameModeIndex < 0 || newGameModeIndex >= gameModes.Count)
            {
                LogError($"{nameof(newGameModeIndex)} is out of bounds!");
                return;
            }

            GameMode gameMode = gameModes[newGameModeIndex];

            bool IsTeamBased = gameMode.IsTeamBased;
            if (gameMode.ID == DuelGameModeID)
            {
                _playerCountView.Init(_duelPlayerCountStrings);
            }
            else
            {
                _playerCountView.Init(IsTeamBased ? _teamBasedPlayerCountStrings : _nonTeamBasedPlayerCountStrings);
            }

            // Both lists are cleared before refilling so that maps from the previous mode cannot
            // stay mapped to view indices.
            _cachedGameMapStrings.Clear();
            _cachedGameMapIDs.Clear();
            foreach (int mapID in gameMode.ParsedMapIDs)
            {
                Map map = DataService.GetMap(mapID);
                // Maps that are missing or not visible are skipped, and both cases log the same
                // error.
                if (map != null && map.IsVisible)
                {
                    _cachedGameMapStrings.Add(map.Name);
                    _cachedGameMapIDs.Add(mapID);
                }
                else
                {
                    _logger.LogError($"Could not find map with id {mapID}");
                }
            }

            _gameMapView.Init(_cachedGameMapStrings);
        }

        private void SetControlsInteractable(bool isInteractable)
        {
            _regionView.SetInteractable(isInteractable);
            _gameTypeView.SetInteractable(isInteractable);
            _gameModeView.SetInteractable(isInteractable);
            _playerCountView.SetInteractable(isInteractable);
            _gameMapView.SetInteractable(isInteractable);
            _allowSpectatorsButton.SetInteractable(isInteractable);

            _createGameButton.interactable = isInteractable;
        }

        private void OnCreateGameClicked()
        {
            // Every field is read from the current view indices. For example, player count index 2
            // gives a MaxPlayerCount of 6, which matches both "3 VS 3" and "6". The duel's only
            // entry, index 0, gives 2.
            GameMode gameMode = DataService.GameModes[_gameModeView.Iterator];
            var parameters = new CustomGameParameters
            {
                GameModeID = (byte)gameMode.ID,
                MapID = (byte)_cachedGameMapIDs[_gameMapView.Iterator],
                MaxPlayerCount = (byte)((_playerCountView.Iterator + 1) * 2),
                IsPrivate = _gameTypeView.Iterator == 1, // The list's index determines if the game type is Public or Private
                AllowSpectators = _allowSpectatorsButton.IsToggled,
            };

            // The region view index is cast to Region, which is valid because the region list was
            // built from Region values 0 through 3.
            NeonService.CreateCustomGame((Region)_regionView.Iterator, parameters, OnCreateCustomGameResponse);
        }

        private void OnCreateCustomGameResponse(CreateGameResponse response)
        {
            // A failed response does nothing here. The controls are unlocked again by the failure
            // signals.
            if (response.Success)
            {
                // Copies the invite list's selected friend IDs into the shared context as an
                // array.
                List<int> idsOfFriendsToInvite = _inviteList.GetInvitedFriends();
                CustomGameContext.FriendsToInvite = idsOfFriendsToInvite.ToArray();
            }
        }

        private void OnRequestingGame()
        {
            // Locks every control while a game request is in flight, so the selection cannot
            // change until a failure signal unlocks them.
            SetControlsInteractable(false);
        }

        private void OnConnectionFailed(ConnectionStatus connectionStatus, string message)
        {
            SetControlsInteractable(true);
        }

        private void OnRequestingGameFailed()
        {
            SetControlsInteractable(true);
        }
    }
}
