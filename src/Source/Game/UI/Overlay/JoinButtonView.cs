/*
 * Shows or hides the join button from the last game state and gameplay UI state received, together
 * with the current human player count. Visibility is recomputed when either state changes and when
 * a player-controller entity spawns or despawns, because that changes the count. Initialize wires
 * the injected signals and, if a game mode already exists, does a first pass that treats the UI
 * state as Spectating. Pressing the button plays a sound and fires RequestJoinSignal, and
 * OnDestroy removes every subscription.
 */
using Neon.Core.Entities;
using SBM;
using SBM.DependencyInjection;
using Source.Core.Audio;
using Source.Core.ZalbenexClientService;
using Source.Core.NeonService;
using Source.Game.UI.Gameplay;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.UI.Overlay
{
    public sealed class JoinButtonView : SBMBehaviour, IInitialize
    {
        /// <summary>
        /// These are the last values received. Each handler updates one of them and reuses the
        /// other, so HandleVisibility always gets both inputs.
        /// </summary>
        private NorviRio.Core.GameState _cachedGameState;
        private GameplayUIState         _cachedUIState;
        private GameplayUIStateChangeSignal _gameplayStateChangeSignal;
        private RequestJoinSignal           _requestJoin;
        private GameStateChangedSignal      _gameStateChangedSignal;
        private IZalbenexClientService   _zalbenexClientService;
        private PostEntitySpawnedSignal     _postEntitySpawnedSignal;
        private EntityDespawnedSignal       _entityDespawnedSignal;

        [Header("Scene References")]
        [SerializeField] private PressedButton  _pressedButton;
        [SerializeField] private AudioEvent _joinButtonPressed;

        [Inject] private IAudioService AudioService { get; set; }
        [Inject] private NorviRio.Core.IInputDevice InputDevice { get; set; }

        /// <summary>
        /// Public properties backed by fields, so Initialize and OnDestroy can check and unregister
        /// through the fields.
        /// </summary>
        [Inject] public GameplayUIStateChangeSignal GameplayStateChangeSignal { get => _gameplayStateChangeSignal; set => _gameplayStateChangeSignal = value; }
        [Inject] public RequestJoinSignal RequestJoinSignal { get => _requestJoin; set => _requestJoin = value; }

        /// <summary>
        /// Setter-only injection properties: the container writes the backing fields, and the code
        /// reads only the fields.
        /// </summary>
        [Inject]
        private GameStateChangedSignal GameStateChangedSignal { set => _gameStateChangedSignal = value; }

        [Inject]
        private IZalbenexClientService ZalbenexClientService { set => _zalbenexClientService = value; }

        [Inject]
        private PostEntitySpawnedSignal PostEntitySpawnedSignal { set => _postEntitySpawnedSignal = value; }

        [Inject]
        private EntityDespawnedSignal EntityDespawnedSignal { set => _entityDespawnedSignal = value; }

        public void Initialize()
        {
            // Each dependency is checked on its own. A missing one only logs, and the remaining
            // ones are still wired.
            if (_gameplayStateChangeSignal != null)
                _gameplayStateChangeSignal.Register(OnUIStateChanged);
            else
                LogError($"failed to inject {(nameof(_gameplayStateChangeSignal))}");

            if (_requestJoin is null)
                LogError($"Request Join Signal Failed To Be Injected");

            if (_pressedButton != null)
                _pressedButton.ButtonPressed += OnButtonPressed;
            else
                LogError("Inspector reference to PressedButton not set!");

            if (_gameStateChangedSignal != null)
                _gameStateChangedSignal.Register(OnGameStateChanged);
            else
                LogError($"{(nameof(_gameStateChangedSignal))} not injected!");

            // First pass, so the button is correct before any signal arrives. It runs only when a
            // game mode already exists.
            if (_zalbenexClientService != null)
            {
                NorviRio.Core.NorviRioCore gameInstance = _zalbenexClientService.GameInstance;
                if (gameInstance?.GameMode != null)
                {
                    _cachedGameState = gameInstance.GameMode.State;
                    HandleVisibility(_cachedGameState, GameplayUIState.Spectating);
                }
            }
            else
            {
                LogError($"{(nameof(_zalbenexClientService))} not injected!");
            }

            if (_postEntitySpawnedSignal != null)
                _postEntitySpawnedSignal.Register(OnPostEntitySpawned);
            else
                LogError($"{(nameof(_postEntitySpawnedSignal))} not injected!");

            if (_entityDespawnedSignal != null)
                _entityDespawnedSignal.Register(OnEntityDespawned);
            else
                LogError($"{(nameof(_entityDespawnedSignal))} not injected!");
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_pressedButton != null)
                _pressedButton.ButtonPressed -= OnButtonPressed;

            if (_gameplayStateChangeSignal != null)
                _gameplayStateChangeSignal.UnRegister(OnUIStateChanged);

            if (_gameStateChangedSignal != null)
                _gameStateChangedSignal.UnRegister(OnGameStateChanged);

            if (_postEntitySpawnedSignal != null)
                _postEntitySpawnedSignal.UnRegister(OnPostEntitySpawned);

            if (_entityDespawnedSignal != null)
                _entityDespawnedSignal.UnRegister(OnEntityDespawned);

            _gameplayStateChangeSignal  = null;
            _requestJoin                = null;
            InputDevice                 = null;
            AudioService                = null;
        }

        private void HandleVisibility(NorviRio.Core.GameState gameState, GameplayUIState uiState)
        {
            NorviRio.Core.NorviRioCore gameInstance = _zalbenexClientService.GameInstance;
            
            bool show;
            
            // && binds tighter than ||, so the button is hidden when there is no game instance, or
            // when the game is custom and the state is in progress.
            if (gameInstance is null || gameInstance.IsCustom && NorviRio.Core.GameStateExtensions.IsInProgress(gameState))
            {
                show = false;
            }
            else
            {
                // The game counts as full once human players reach the service's maximum; with a
                // maximum of 8 and 8 humans, the button is hidden. Otherwise it shows only in the
                // Pending or Spectating UI states.
                bool playerCountFull = gameInstance.HumanPlayerCount >= _zalbenexClientService.MaxPlayers;
                show = !playerCountFull && (uiState == GameplayUIState.Pending || uiState == GameplayUIState.Spectating);
            }

            _pressedButton.Display(show);

            // With a controller connected, the shown button gets focus in the current EventSystem
            // so it can be pressed without a pointer.
            if (show && InputDevice.IsControllerConnected)
            {
                EventSystem.current.SetSelectedGameObject(_pressedButton.gameObject);
            }
        }

        private void OnButtonPressed(PressedButton button)
        {
            // The press sound plays even when the join signal is missing.
            AudioService.Play(_joinButtonPressed, null, false);

            if (_requestJoin != null)
                _requestJoin.Fire(NorviRio.Core.GameTeam.NotSet);
            else
                LogError("Request Join Signal Failed To Be Fired By the Join Button View Class.");
        }

        private void OnSetJoinButtonInteractivitySignal(bool enable)
        {
            // XOR is true only when the current interactable value differs from the requested one,
            // so the property is written only on a change.
            if (!ReferenceEquals(_pressedButton, null) && (_pressedButton.interactable ^ enable))
                _pressedButton.interactable = enable;
        }

        private void OnUIStateChanged(GameplayUIState newUIState)
        {
            _cachedUIState = newUIState;
            HandleVisibility(_cachedGameState, _cachedUIState);
        }

        private void OnGameStateChanged(NorviRio.Core.GameState newState)
        {
            _cachedGameState = newState;
            HandleVisibility(_cachedGameState, _cachedUIState);
        }

        private void OnPostEntitySpawned(INetworkedEntity entity)
        {
            // Only player controllers affect the human player count, so other entities are
            // ignored.
            if (entity is NorviRio.Core.BasePlayerController)
                HandleVisibility(_cachedGameState, _cachedUIState);
        }

        private void OnEntityDespawned(INetworkedEntity entity)
        {
            if (entity is NorviRio.Core.BasePlayerController)
                HandleVisibility(_cachedGameState, _cachedUIState);
        }
    }
}
