/*
 * Runs the lobby menu. It places a 3D avatar in a team slot for each connected player, shows the
 * team scores and the join button, and starts the additive gameplay scene load once the game state
 * enters the arena-loading range. Player spawns, despawns and avatar changes arrive through
 * injected signals. While the menu is visible, each of these is placed one frame later by a
 * coroutine. While it is hidden after the first transition in, they are queued in _joinQueue and
 * handled on the next transition into the Lobby tab. _reservedSlots keeps two avatar loads that
 * run at the same time from taking the same slot.
 */
using System.Collections;
using System.Collections.Generic;
using NorviRio.Core;
using Neon.Core.Entities;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Signals;
using SBM.Utility;
using Source.Core;
using Source.Core.ZalbenexClientService;
using Source.Core.AssetBundleServices;
using Source.Core.Connectivity;
using Source.Core.NeonService;
using Source.Core.Overlays;
using Source.Core.ResourceServices;
using Source.Core.Scenes;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Gameplay;
using Source.Game.Objects.GameMode;
using Source.Game.UI.Menus.Lobby;
using Source.Game.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Lobby
{
    public sealed class LobbyView : MenuView
    {
        /// <summary>
        /// Wraps each team's score text from LUTUtility in square brackets; for example, "5"
        /// becomes "[5]".
        /// </summary>
        private const string ScoreFormat = "[{0}]";
        private const string QuitTitle = "Quit Game";
        private const string QuitDescription = "Are you sure you want to exit to menu?";

        /// <summary>
        /// Seeded from GameModeFacade in Initialize, then replaced on every GameStateChangedSignal;
        /// LoadGameplay checks this value.
        /// </summary>
        private GameState _currentState;
        /// <summary>
        /// Set when the gameplay scene load starts and never cleared here, so later in-range state
        /// changes do not load the scene a second time.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// False until the first OnMenuTransitionIn after Initialize. Spawns and avatar changes
        /// that arrive while the menu is hidden before then are not queued; the first transition's
        /// GenerateAvatars pass reads the full player list instead.
        /// </summary>
        private bool _init;
        /// <summary>
        /// Lobby tab currently selected, set by OnLobbyButtonSelected. Avatar generation and queue
        /// flushing happen only while it equals Lobby.
        /// </summary>
        private LobbyButtonType _state;
        /// <summary>
        /// Players who spawned or changed avatar while the menu was hidden. OnMenuTransitionIn
        /// starts a join coroutine for each one, then empties the list.
        /// </summary>
        private List<BasePlayerController> _joinQueue;
        /// <summary>
        /// Slots whose avatar prefab is still loading. CreateAvatar adds a slot here and
        /// LoadLobbyAvatar removes it once the slot displays its player, so InvokePlayerJoin skips
        /// loading slots as well as occupied ones.
        /// </summary>
        private readonly HashSet<LobbyPlayer> _reservedSlots = new HashSet<LobbyPlayer>();
        
        [SerializeField] 
        private LobbyScrollView _lobbyNavigation;

        [SerializeField] 
        private LobbySummary _lobbySummary;

        /// <summary>
        /// Team slot arrays. GenerateAvatars fills them in player-list order, keeping a separate
        /// running index for each team.
        /// </summary>
        [SerializeField]
        private LobbyPlayer[] _teamAlpha;

        [SerializeField]
        private LobbyPlayer[] _teamBravo;

        [SerializeField]
        private TextMeshProUGUI _alphaScore;

        [SerializeField]
        private TextMeshProUGUI _bravoScore;

        [SerializeField]
        private Button _joinButton;
        
        [SerializeField]
        private GameObject[] _gameObjectsToHideIfNoMatch;

        [SerializeField] 
        private GameSettings _gameSettings;

        [SerializeField]
        private Button _quitToMenu;

        [Inject]
        private GameStateChangedSignal GameStateChangedSignal { get; set; }

        [Inject]
        private ISceneLoader SceneLoader { get; set; }

        [Inject]
        private INeonService NeonService { get; set; }
        
        [Inject]
        private GameModeFacade GameModeFacade { get; set; }

        [Inject]
        private IZalbenexClientService ZalbenexClientService { get; set; }

        [Inject]
        private PostEntitySpawnedSignal PostEntitySpawnedSignal { get; set; }

        [Inject]
        private EntityDespawnedSignal EntityDespawnedSignal { get; set; }

        [Inject]
        private IVisualDataService VisualDataService { get; set; }

        [Inject]
        private IDataService DataService { get; set; }

        [Inject]
        private RequestJoinSignal RequestJoinSignal { get; set; }

        [Inject]
        private MatchStats MatchStats { get; set; }

        [Inject]
        private ArenaLoader ArenaLoader { get; set; }

        [Inject]
        private MapVoteView MapVoteView { get; set; }
        
        [Inject]
        private IResourceService ResourceService { get; set; }

        [Inject]
        private IMessageBox MessageBox { get; set; }

        [Inject]
        private ApplicationReloadSignal ApplicationReloadSignal { get; set; }

        [Inject]
        private ICoroutine CoroutineService { get; set; }

        [Inject]
        private AvatarChangedMessageReceivedSignal AvatarChangedMessageReceivedSignal { get; set; }

        /// <summary>
        /// Hooks up scene-referenced UI components. Missing references are only logged, so the view
        /// still starts with whatever is set. The join queue is created here because OnDestroy
        /// clears it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _joinQueue = new List<BasePlayerController>();
            if (_lobbyNavigation != null)
            {
                _lobbyNavigation.Selected += OnLobbyButtonSelected;
            }
            else
            {
                LogError("Lobby scroll view reference not set! GameObject: {0}", name);
            }

            if (_lobbySummary != null)
            {
                _lobbySummary.SummaryDone += OnLobbySummaryFinished;
            }
            else
            {
                LogError("Lobby summary reference not set! GameObject: {0}", name);
            }

            if(_alphaScore == null)
            {
                LogError("Alpha score reference not set! GameObject: {0}", name);
            }

            if(_bravoScore == null)
            {
                LogError("Bravo score reference not set! GameObject: {0}", name);
            }

            if(_joinButton != null)
            {
                _joinButton.onClick.AddListener(OnJoinButton);
            }
            else
            {
                LogError("join button reference not set! GameObject: {0}", name);
            }

            if (_gameSettings == null)
            {
                LogError("Game settings is missing! GameObject: {0}", name);
            }

            if(_quitToMenu != null)
            {
                _quitToMenu.onClick.AddListener(OnQuitToMenu);
            }
        }

        /// <summary>
        /// Takes the current game state and subscribes to the injected signals. Resetting _init
        /// means the next transition in rebuilds the scores and avatars.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            _currentState = GameModeFacade.CurrentState;
            _init = false;

            if(GameStateChangedSignal != null)
            {
                GameStateChangedSignal.Event += OnGameStateChanged;
            }
            else
            {
                LogError("Game mode state changed not found!");
            }

            if (SceneLoader == null)
            {
                LogError("Scene loader not found!");
            }

            if (NeonService != null)
            {
                // Hot fix for players not spawning after the connection issue
                NeonService.SpawnFacades = false;
            }
            else
            {
                LogError("Neon service not found!");
            }

            if(PostEntitySpawnedSignal != null)
            {
                PostEntitySpawnedSignal.Event += OnEntitySpawned;
            }
            else
            {
                LogError("Player created signal not found!");
            }

            if(EntityDespawnedSignal != null)
            {
                EntityDespawnedSignal.Event += OnEntityDestroyed;
            }
            else
            {
                LogError("Player destroyed signal not found!");
            }

            if (ZalbenexClientService == null)
            {
                LogError("Zalbenex client service not found!");
            }

            if (DataService == null)
            {
                LogError("Data service reference not found!");
            }

            if (GameModeFacade == null)
            {
                LogError("Game mode facade reference not found!");
            }

            if(RequestJoinSignal == null)
            {
                LogError("join room signal reference not found!");
            }

            if (MatchStats != null)
            {
                if (!MatchStats.IsInitialized)
                {
                    // Hide the timerPanel and podium if there is no match
                    for (int i = 0; i < _gameObjectsToHideIfNoMatch.Length; i++)
                    {
                        _gameObjectsToHideIfNoMatch[i].SetActive(false);
                    }
                }
            }
            else
            {
                LogError("_matchStats not found!");
            }
            
            // This signal uses Register/UnRegister rather than the Event field that the other
            // signals expose.
            AvatarChangedMessageReceivedSignal?.Register(OnAvatarChanged);
        }

        /// <summary>
        /// Undoes the subscriptions made in Awake and Initialize, closes any visible message box so
        /// the quit dialog does not outlive the view, then drops all injected references.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            _joinQueue.Clear();
            
            if(_lobbySummary != null)
            {
                _lobbySummary.SummaryDone -= OnLobbySummaryFinished;
            }

            if (GameStateChangedSignal != null)
            {
                GameStateChangedSignal.Event -= OnGameStateChanged;
            }

            if (_lobbyNavigation != null)
            {
                _lobbyNavigation.Selected -= OnLobbyButtonSelected;
            }

            if(_joinButton != null)
            {
                _joinButton.onClick.RemoveListener(OnJoinButton);
            }

            if (PostEntitySpawnedSignal != null)
            {
                PostEntitySpawnedSignal.Event -= OnEntitySpawned;
            }

            if (EntityDespawnedSignal != null)
            {
                EntityDespawnedSignal.Event -= OnEntityDestroyed;
            }

            if (_quitToMenu != null)
            {
                _quitToMenu.onClick.RemoveListener(OnQuitToMenu);
            }
            
            AvatarChangedMessageReceivedSignal?.UnRegister(OnAvatarChanged);
            
            if(MessageBox is { Visible: true })
            {
                MessageBox.Close();
            }

            GameStateChangedSignal = null;
            SceneLoader = null;
            NeonService = null;
            ZalbenexClientService = null;
            DataService = null;
            RequestJoinSignal = null;
            EntityDespawnedSignal = null;
            PostEntitySpawnedSignal = null;
            MatchStats = null;
            ResourceService = null;
            MessageBox = null;
            ApplicationReloadSignal = null;
            CoroutineService = null;
            VisualDataService = null;
            ArenaLoader = null;
            MapVoteView = null;
            GameModeFacade = null;
            AvatarChangedMessageReceivedSignal = null;
        }

        private void LoadGameplay()
        {
            // Proceeds only for states from LoadArena up to, but not including, Ended, and only
            // once. For example, the first change to LoadArena starts the load, and any later
            // state in the range returns here because _loading is already true. The range check
            // depends on the enum order of GameState.
            if (_loading || _currentState < GameState.LoadArena || _currentState >= GameState.Ended)
            {
                return;
            }

            _loading = true;
            
            // The map is verified against the facade's MapID before the gameplay scene is loaded
            // additively on top of the lobby.
            ArenaLoader.VerifyMap(GameModeFacade.MapID);
            SceneLoader.LoadScene(SceneNames.Gameplay, LoadSceneMode.Additive);
        }

        /// <summary>
        /// On the first transition after Initialize, it writes both scores and, if the Lobby tab is
        /// selected, generates avatars and requests map vote candidates. On every transition while
        /// the Lobby tab is selected, it also drains the join queue. On the first transition the
        /// queue is empty, because nothing is queued while _init is false.
        /// </summary>
        protected override void OnMenuTransitionIn(object menuContext)
        {
            if(!_init)
            {
                _init = true;

                _alphaScore.text = string.Format(ScoreFormat, LUTUtility.GetIntStringFromLUT(GameModeFacade.TeamOneScore));
                _bravoScore.text = string.Format(ScoreFormat, LUTUtility.GetIntStringFromLUT(GameModeFacade.TeamTwoScore));

                if (_state == LobbyButtonType.Lobby)
                {
                    CoroutineService.StartCoroutine(GenerateAvatars());

                    if (MapVoteView != null)
                    {
                        MapVoteView.GetMaps();
                    }
                }
            }

            if (_state == LobbyButtonType.Lobby)
            {
                // Insuring that we don't over write avatars 
                int size = _joinQueue.Count;
                for (int i = 0; i < size; i++)
                {
                    BasePlayerController player = _joinQueue[i];
                    CoroutineService.StartCoroutine(InvokePlayerJoin(player));
                }
                
                // Each coroutine already holds its own player, so clearing the list right after
                // starting them is fine.
                _joinQueue.Clear();
            }
        }

        /// <summary>
        /// Waits one frame, then, if connected, walks the service's player list. Alpha players go
        /// into _teamAlpha and every other team goes into _teamBravo. For example, players [A
        /// alpha, B bravo, C alpha] end up in _teamAlpha[0], _teamBravo[0] and _teamAlpha[1]. When
        /// disconnected it does nothing, including the join button update.
        /// </summary>
        private IEnumerator GenerateAvatars()
        {
            // Wait a frame to ensure that everyone has joined
            yield return null;

            if (ZalbenexClientService.Connected)
            {
                // Get all players
                var players = ZalbenexClientService.Players;
                int nextAlphaIndex = 0;
                int nextBravoIndex = 0;

                for (int i = 0; i < players.Count; i++)
                {
                    // Separate them all into teams
                    var player = players[i];
                    if (player.CompareTeam(GameTeam.Alpha))
                    {
                        var alphaPlayer = _teamAlpha[nextAlphaIndex];

                        CreateAvatar(player, alphaPlayer);

                        nextAlphaIndex++;
                    }
                    else
                    {
                        var bravoPlayer = _teamBravo[nextBravoIndex];

                        CreateAvatar(player, bravoPlayer);

                        nextBravoIndex++;
                    }
                }

                UpdateJoinButtonVisibility();
            }
        }

        /// <summary>
        /// Shows the button only when the game is not full and no listed player is owned locally.
        /// "Full" needs both counts to be present and HumanPlayerCount &gt;= MaxPlayers. If either
        /// count is null, the game counts as not full. For example, 8 of 8 hides the button, and 7
        /// of 8 with no owned player shows it.
        /// </summary>
        private void UpdateJoinButtonVisibility()
        {
            int? playerCount = ZalbenexClientService?.GameInstance?.HumanPlayerCount;
            int? maxPlayers = ZalbenexClientService?.MaxPlayers;
            bool isGameFull = playerCount.HasValue && maxPlayers.HasValue && playerCount >= maxPlayers;

            bool localPlayerHasColor = false;
            // The ownership scan is skipped when the game is full, because the button is hidden
            // either way.
            if (ZalbenexClientService != null && !isGameFull)
            {
                foreach (var player in ZalbenexClientService.Players)
                {
                    if (player.IsOwner)
                    {
                        localPlayerHasColor = true;
                        break;
                    }
                }
            }

            if (_joinButton != null)
            { 
                _joinButton.gameObject.SetActive(!isGameFull && !localPlayerHasColor); 
            }
            else
            {
                LogError($"{nameof(_joinButton)} is null!");
            }
        }

        /// <summary>
        /// Looks up avatar and weapon data by ID right away, reserves the slot, then passes the
        /// asset loading to a coroutine.
        /// </summary>
        private void CreateAvatar(BasePlayerController basePlayer, LobbyPlayer lobbyPlayer)
        {
            int avatarID = basePlayer.AvatarID;
            var avatarVisualData = VisualDataService.GetAvatar(avatarID);

            int weaponID = basePlayer.PrimaryWeaponID;
            var weaponData = DataService.GetWeapon(weaponID);
            var weaponVisualData = VisualDataService.GetWeapon(weaponID);
            
            _reservedSlots.Add(lobbyPlayer);
            CoroutineService.StartCoroutine(
                LoadLobbyAvatar(basePlayer, lobbyPlayer, avatarVisualData, weaponData, weaponVisualData)
            );
        }

        /// <summary>
        /// Waits for the avatar menu prefab from its asset bundle, instantiates it, places it at
        /// the slot's position using the lobby placement settings, and binds the slot to the
        /// player. The weapon is loaded after the slot is bound, and the warp-in effect plays only
        /// once the weapon has loaded.
        /// </summary>
        private IEnumerator LoadLobbyAvatar(
            BasePlayerController basePlayer, LobbyPlayer lobbyPlayer,
            AvatarVisualData avatarVisualData, Weapon weaponData, WeaponVisualData weaponVisualData)
        {
            var avatarPrefabOperation = ResourceService.GetAsset<GameObject>(
                avatarVisualData.AssetBundleName, avatarVisualData.MenuPrefab);

            yield return avatarPrefabOperation;

            GameObject avatarPrefab = Instantiate(avatarPrefabOperation.Asset);
            MenuAvatarView menuAvatarView = avatarPrefab.GetComponent<MenuAvatarView>();
        
            var lobbyPlayerLocator = lobbyPlayer.Position;
            var placement = _gameSettings.MenuSettings.LobbySettings.Placement;
            
            menuAvatarView.ShowInLobby(lobbyPlayerLocator, placement);
            lobbyPlayer.Display(basePlayer, menuAvatarView, avatarVisualData);
            // The reservation is released as soon as the slot displays the player, before the
            // weapon finishes loading.
            _reservedSlots.Remove(lobbyPlayer);
        
            yield return menuAvatarView.LoadWeapon(weaponData, weaponVisualData);
            
            menuAvatarView.WarpIn();
        }

        private IEnumerator InvokePlayerJoin(BasePlayerController newPlayer)
        {
            //This has to be ran day one tick later just for network desync
            yield return null;

            // Players on any team other than Bravo use the Alpha slots.
            LobbyPlayer[] lobbyPlayers = _teamAlpha;
            
            if(newPlayer.CompareTeam(GameTeam.Bravo))
            {
                lobbyPlayers = _teamBravo;
            }

            int lobbyPlayersCount = lobbyPlayers.Length;
            // Takes the first slot that is neither occupied nor reserved. If every slot on the
            // team is taken, no avatar is created, but the join button is still refreshed.
            for (int i = 0; i < lobbyPlayersCount; i++)
            {
                LobbyPlayer lobbyPlayer = lobbyPlayers[i];
                if (lobbyPlayer.Player != null || _reservedSlots.Contains(lobbyPlayer))
                {
                    continue;
                }

                CreateAvatar(newPlayer, lobbyPlayer);
                break;
            }
                
            UpdateJoinButtonVisibility();
        }

        private void OnLobbySummaryFinished()
        {
        }

        /// <summary>
        /// Records every state but calls LoadGameplay only within the range that LoadGameplay
        /// itself accepts.
        /// </summary>
        private void OnGameStateChanged(GameState state)
        {
            _currentState = state;

            if (_currentState >= GameState.LoadArena && _currentState < GameState.Ended)
            {
                LoadGameplay();
            }
        }

        /// <summary>
        /// Clears the slot holding this player on their team and refreshes the join button.
        /// Entities that are not players are ignored.
        /// </summary>
        private void OnEntityDestroyed(INetworkedEntity entity)
        {
            // If it's a player remove it from the lobby
            BasePlayerController player = entity as BasePlayerController;
            if(player != null)
            {
                var team = _teamAlpha;

                if(player.CompareTeam(GameTeam.Bravo))
                {
                    team = _teamBravo;
                }

                int teamLength = team.Length;
                for (int i = 0; i < teamLength; i++)
                {
                    LobbyPlayer lobbyPlayer = team[i];
                    if (lobbyPlayer.Player == player)
                    {
                        lobbyPlayer.ClearPlayer();
                        break;
                    }
                }

				UpdateJoinButtonVisibility();
			}
        }

        /// <summary>
        /// A spawned player is placed now if the menu is visible, queued if it is hidden after the
        /// first transition, and ignored before that.
        /// </summary>
        private void OnEntitySpawned(INetworkedEntity entity)
        {
            // If it's a player and the menu is visible show the avatar
            BasePlayerController player = entity as BasePlayerController;
            if(player != null)
            {
                if (_isVisible)
                {
                    CoroutineService.StartCoroutine(InvokePlayerJoin(player));
                }
                else if(_init)
                {
                    _joinQueue.Add(player);
                }
            }
        }

        private void OnLobbyButtonSelected(LobbyNavigationButton element)
        {
            _state = element.LobbyButtonType;
            // 3D elements registered with the menu are active only while the Lobby tab is
            // selected.
            SetAllRegistered3DElementsActive(element.LobbyButtonType == LobbyButtonType.Lobby);
        }

        private void OnJoinButton()
        {
            // Passes GameTeam.Invalid rather than naming a specific team.
            RequestJoinSignal.Fire(GameTeam.Invalid);
        }

        private void OnQuitToMenu()
        {
            // Confirming fires the reload signal toward the Home location and then disconnects
            // from Neon. Cancel has no callback.
            MessageBox.Show(QuitTitle, QuitDescription, MessageBoxType.ConfirmCancelX, "CONFIRM", "CANCEL", 
                () =>
                {
                    ApplicationReloadSignal?.Fire(SceneLocation.Home);
                    NeonService.Disconnect();
                }, null);
        }

        /// <summary>
        /// Stores the new AvatarID on the player first, so the rebuilt avatar uses it. The player's
        /// slot is then cleared and refilled through the same visible-or-queued path as a spawn. If
        /// the player is in none of their team's slots, nothing is rebuilt.
        /// </summary>
        private void OnAvatarChanged(int playerID, int newAvatarID)
        {
            BasePlayerController player = ZalbenexClientService.GetPlayer(playerID);
            player.AvatarID = newAvatarID;

            //Find the player in the lobby
            var team = _teamAlpha;
            if (player.CompareTeam(GameTeam.Bravo))
            {
                team = _teamBravo;
            }

            foreach (LobbyPlayer lobbyPlayer in team)
            {
                if (lobbyPlayer.Player == player)
                {
                    //Generate a new avatar
                    lobbyPlayer.ClearPlayer();
                    if(_isVisible)
                    {
                        CoroutineService.StartCoroutine(InvokePlayerJoin(player));
                    }
                    else if (_init)
                    {
                        _joinQueue.Add(player);
                    }

                    break;
                }
            }
        }
    }
}
