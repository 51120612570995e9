/*
 * Shows tiered damage overlays and a timed death skull on the player's HUD. Health values from the
 * health signal pick a tier: displays 0 to 3 fade in as health drops, and zero health also starts
 * a coroutine that shows the skull at index Center for about two seconds. A local pawn spawning,
 * the game state moving to Starting or GameOver, and the UI switching to Spectating all hide every
 * display. Initialize subscribes the handlers, Reset stops the skull and resets the displays, and
 * Dispose stops the routine, unsubscribes and drops its references.
 */
using System;
using System.Collections;
using SBM;
using SBM.DependencyInjection;
using Source.Game.UI.Gameplay;
using Source.Game.UI.PlayerHealth;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Source.Game.UI.Overlay
{
    public sealed class HealthHudView : SBMBehaviour, IInitialize, IDisposable
    {
        /// <summary>
        /// Index of the death-skull display. Initialize expects at least Center + 1 = 5 entries:
        /// four health tiers at 0 to 3, then the skull.
        /// </summary>
        private const int Center           = 4;

        /// <summary>
        /// Seconds the skull stays visible, counted in scaled frame time by
        /// PresentDeathSkullRoutine.
        /// </summary>
        private const float DeathSkullDuration = 2;

        [Inject] private ICoroutine                                  CoroutineService { get; set; }
        [Inject] private PlayerHealthChangedSignal                   HealthChangedSignal { get; set; }
        [Inject] private global::Source.Core.ZalbenexClientService.LocalPawnCreatedSignal LocalPlayerCreated { get; set; }
        [Inject] private global::Source.Core.ZalbenexClientService.GameStateChangedSignal GameStateChangedSignal { get; set; }
        [Inject] private GameplayUIStateChangeSignal                 GameplayUIStateChangeSignal { get; set; }
        
        /// <summary>
        /// Indices 0 to 3 are the health-tier overlays and index Center is the skull, as the health
        /// handler and the routine use them.
        /// </summary>
        [SerializeField] private PlayerHealthDisplay[] _healthDisplays;

        private int                                            _currentTier;
        private bool                                           _presentingDeath;
        private global::Source.Game.Objects.Pawns.Client.PawnFacade    _localPlayer;
        private SBMCoroutine                                   _currentRoutine;

        public void Initialize()
        {
            // This check only logs an error, and the handlers are registered anyway.
            if (_healthDisplays == null || _healthDisplays.Length < (Center + 1))
                LogError("Not enough player heath displays set in inspector! Count: {0}", _healthDisplays != null ? _healthDisplays.Length : -1);

            HealthChangedSignal.Register(OnUpdateHealthHUDSignal);
            LocalPlayerCreated.Event += OnLocalPlayerCreated;
            GameStateChangedSignal.Event += OnGameStateChanged;
            GameplayUIStateChangeSignal.Register(OnGameplayUIStateChanged);
        }

        public void Dispose()
        {
            // Stop the skull coroutine before the references are cleared so it does not keep
            // running after disposal.
            if (_currentRoutine != null && _currentRoutine.IsRunning)
            {
                _currentRoutine.Stop();
            }
            LocalPlayerCreated.Event -= OnLocalPlayerCreated;
            HealthChangedSignal.UnRegister(OnUpdateHealthHUDSignal);
            // _localPlayer is set only once a local pawn has been created, so PawnSpawned needs
            // unsubscribing only in that case.
            if (_localPlayer != null)
            {
                _localPlayer.PawnSpawned -= OnLocalPlayerSpawned;
            }

            GameStateChangedSignal.Event -= OnGameStateChanged;
            GameplayUIStateChangeSignal?.UnRegister(OnGameplayUIStateChanged);

            CoroutineService = null;
            HealthChangedSignal = null;
            LocalPlayerCreated = null;
            GameStateChangedSignal = null;
            GameplayUIStateChangeSignal = null;

            _currentRoutine = null;
            _healthDisplays = null;
            _localPlayer = null;
        }

        public void HideAllDisplays(bool tween)
        {
            if (_healthDisplays == null || _healthDisplays.Length <= 0)
                return;

            for (var i = 0; i < _healthDisplays.Length; ++i)
            {
                var display = _healthDisplays[i];
                if (display != null)
                    display.Hide(tween);
            }
        }

        /// <summary>
        /// Clearing _presentingDeath lets the next death start a new skull routine. Displays are
        /// then reset individually, skipping entries that are null by reference.
        /// </summary>
        public void Reset()
        {
            if (_currentRoutine != null)
                _currentRoutine.Stop();
            _presentingDeath = false;
            
            if (_healthDisplays == null || _healthDisplays.Length <= 0)
                return;

            for (var i = 0; i < _healthDisplays.Length; ++i)
            {
                if (!ReferenceEquals(_healthDisplays[i], null))
                    _healthDisplays[i].Reset();
            }
        }

        private IEnumerator PresentDeathSkullRoutine()
        {
            // Without a skull entry at index Center there is nothing to present, and the flag
            // stays false.
            if (_healthDisplays == null || _healthDisplays.Length <= Center || ReferenceEquals(_healthDisplays[Center], null)) yield break;
            
            // While this is true, the death branch of the health handler will not start a second
            // routine.
            _presentingDeath = true;
            var display = _healthDisplays[Center];
            display.Show(true);

            // wait
            var timer = 0f;
            // Yields one frame at a time and adds each frame's delta. At a steady 60 fps the loop
            // ends after about 121 frames, once the timer passes 2.
            while (timer <= DeathSkullDuration)
            {
                timer += Time.deltaTime;
                yield return null;
            }

            // Unity's null check, because the display may have been destroyed during the wait.
            if (display != null) 
                display.Hide(true);

            _presentingDeath = false;
        }

        /// <summary>
        /// Example tiers: health 85 gives display 0 an alpha of 1 - 15/30 = 0.5. Health 55 makes
        /// display 0 opaque and gives display 1 an alpha of 0.5. Health 10 gives display 2 an alpha
        /// of 1 - 10/40 = 0.75. Values above 100 or below 0 match no branch and leave the displays
        /// as they are.
        /// </summary>
        private void OnUpdateHealthHUDSignal(int health)
        {
            // full health. disable (hide) all displays
            if (health == 100)
            {
                HideAllDisplays(false);
            }
            // medium
            else if (health > 70 && health < 100)
            {
                // Alpha ramps from 0 just below 100 up to 1 at 70. For example, 71 gives 1 - 1/30
                // ≈ 0.97.
                var alpha = 1f - (health - 70) / 30f;
                _healthDisplays[0].SetAlpha(alpha);
                _healthDisplays[1].Hide(false);
                _healthDisplays[2].Hide(false);
                _healthDisplays[3].Hide(false);
            }
            // low
            else if (health > 40 && health <= 70)
            {
                var alpha = 1f - (health - 40f) / 30f;
                _healthDisplays[0].SetAlpha(1f);
                _healthDisplays[1].SetAlpha(alpha);
                _healthDisplays[2].Hide(false);
                _healthDisplays[3].Hide(false);
            }
            // critical
            else if (health > 0 && health <= 40)
            {
                var alpha = 1f - health / 40f;
                _healthDisplays[0].SetAlpha(1f);
                _healthDisplays[1].SetAlpha(1f);
                _healthDisplays[2].SetAlpha(alpha);
                _healthDisplays[3].Hide(false);
            }

            // dead
            if (health == 0)
            {
                // Separate from the chain above: zero health leaves only display 3 opaque and then
                // handles the skull.
                _healthDisplays[0].Hide(false);
                _healthDisplays[1].Hide(false);
                _healthDisplays[2].Hide(false);
                _healthDisplays[3].SetAlpha(1f);

                // A new death restarts the skull. The running routine is stopped and the flag
                // cleared so the check below starts a fresh one.
                if (_currentRoutine != null && _currentRoutine.IsRunning)
                {
                    _currentRoutine.Stop();
                    _presentingDeath = false;
                }

                if (!_presentingDeath)
                {
                    // The handle is kept so Reset, Dispose or a later death can stop the routine.
                    _currentRoutine = CoroutineService.SBMStartCoroutine(PresentDeathSkullRoutine());
                }
            }
        }

        /// <summary>
        /// The pawn is stored so Dispose can unsubscribe its PawnSpawned event.
        /// </summary>
        private void OnLocalPlayerCreated(global::Source.Game.Objects.Pawns.Client.PawnFacade localPlayer)
        {
            _localPlayer = localPlayer;
            _localPlayer.PawnSpawned += OnLocalPlayerSpawned;
        }

        private void OnLocalPlayerSpawned(bool isGhosted)
        {
            HideAllDisplays(false);
        }

        private void OnGameStateChanged(NorviRio.Core.GameState state)
        {
            // Only these two states clear the overlays. Other state changes leave them as they
            // are.
            if (state == NorviRio.Core.GameState.Starting ||
                state == NorviRio.Core.GameState.GameOver)
            {
                HideAllDisplays(false);
            }
        }

        private void OnGameplayUIStateChanged(GameplayUIState uiState)
        {
            if(uiState == GameplayUIState.Spectating)
            {
                HideAllDisplays(false);
            }
        }
    }
}
