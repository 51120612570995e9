/*
 * Shows a card about the killer when a pawn whose IsOwner flag is set is killed, but only during
 * the Skirmish, Progress, Overtime and SuddenDeath game states. Initialize seeds the allowed flag
 * from the current game mode and registers three signals. A game-state change outside those states
 * hides the card, and so does a UI state other than Dead. The card's content comes from the
 * instigator: badge sprite, level text, name, clan data and the weapon record from DataService.
 * Dispose unregisters the signals and clears the injected references.
 */
using System;
using NorviRio.Core;
using SBM;
using SBM.DependencyInjection;
using SBM.Logging;
using SBM.Utility;
using Source.Core.ZalbenexClientService;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Game.UI.Gameplay;
using Source.Game.Data;
using UnityEngine;

namespace Source.Game.UI.Overlay
{
    public sealed class PlayerCardController : IInitialize, IDisposable
    {
        /// <summary>
        /// Supplied by the constructor rather than injected, and used for every show, hide and
        /// populate call.
        /// </summary>
        private PlayerCardView View { get; set; }
        
        [Inject] private ClanAtlas              ClanAtlas { get; set; }
        [Inject] private IBadgeAtlas            BadgeAtlas { get; set; }
        [Inject] private IDataService           DataService { get; set; }
        [Inject] private CustomColors           CustomColors { get; set; }
        [Inject] private IVisualDataService     VisualDataService { get; set; }
        [Inject] private PawnKilledSignal       PawnKilledSignal { get; set; }
        [Inject] private GameplayUIStateChangeSignal GameplayUIStateChangeSignal { get; set; }
        [Inject] private GameStateChangedSignal GameStateChangedSignal { get; set; }
        [Inject] private ISBMLog                Logger { get; set; }
        [Inject] private IZalbenexClientService  ZalbenexClientService { get; set; }
        [Inject] private ICoroutine             Coroutine { get; set; }
        
        private ICoroutine      _coroutineService;
        /// <summary>
        /// True only in Skirmish, Progress, Overtime and SuddenDeath. OnPawnKilled checks it.
        /// </summary>
        private bool            _showPlayerCard;

        public PlayerCardController(PlayerCardView view)
        {
            View = view;
        }

        public void Initialize()
        {
            // Seeds _showPlayerCard from the current state, because the match may already be under
            // way before the first state signal.
            if (ZalbenexClientService != null && ZalbenexClientService.GameInstance != null && ZalbenexClientService.GameInstance.GameMode != null)
            {
                IGameMode gameMode = ZalbenexClientService.GameInstance.GameMode;
                OnGameStateChanged(gameMode.State);
            }


            if (PawnKilledSignal != null)
            {
                PawnKilledSignal.Register(OnPawnKilled);
            }
            if (GameplayUIStateChangeSignal != null)
            {
                GameplayUIStateChangeSignal.Register(OnGameplayUIStateChanged);
            }

            if (GameStateChangedSignal != null)
            {
                GameStateChangedSignal.Register(OnGameStateChanged);
            }
        }

        public void Dispose()
        {
            if (PawnKilledSignal != null)
            {
                PawnKilledSignal.UnRegister(OnPawnKilled);
            }
            if (GameplayUIStateChangeSignal != null)
            {
                GameplayUIStateChangeSignal.UnRegister(OnGameplayUIStateChanged);
            }
            if (GameStateChangedSignal != null)
            {
                GameStateChangedSignal.UnRegister(OnGameStateChanged);
            }
            
            ClanAtlas = null;
            BadgeAtlas = null;
            DataService = null;
            CustomColors = null;
            VisualDataService = null;
            PawnKilledSignal = null;
            GameplayUIStateChangeSignal = null;
            GameStateChangedSignal = null;
            Logger = null;
            ZalbenexClientService = null;
            Coroutine = null;
        }

        /// <summary>
        /// Returns null when the player, DataService or badge record is missing. The view then
        /// keeps whatever sprite it had.
        /// </summary>
        private Sprite GetBadge(BasePlayerController player)
        {
            Sprite badge = null;

            if (player != null && DataService != null)
            {
                Badge badgeData = DataService.GetBadge(player.BadgeID);

                if (badgeData != null)
                {
                    badge = BadgeAtlas.GetSprite(badgeData.Asset);
                }
            }

            return badge;
        }

        private void OnPawnKilled(BasePlayerController victim, BasePlayerController instigator, KillInfo killInfo)
        {
            // Only kills with both parties known, a view to show, and a victim whose IsOwner flag
            // is set produce a card.
            if (victim == null ||
                instigator == null ||
                View == null ||
                victim.IsOwner == false)
            {
                return;
            }
            
            if(!_showPlayerCard)
                return;

            int weaponId = killInfo.Weapon.ID;
            // Kills by weapon ID 1001 show no card.
            if (weaponId == 1001)
                return;
            // The weapon record is looked up with the kill's own weapon ID.
            Weapon weaponData = DataService.GetWeapon(weaponId);
            if (killInfo.Weapon.ParentWeaponID > 0)
                weaponId = killInfo.Weapon.ParentWeaponID;

            Sprite badge = GetBadge(instigator);
            string name = instigator.Name;
            string level = LUTUtility.GetIntStringFromLUT(instigator.LevelID);

            // Display reactivates the card's canvas object and starts the fade-in, and SetCard
            // then fills in the contents.
            View.Display(true);
            View.SetCard(ClanAtlas, CustomColors, badge, level, name, weaponData, instigator.ClanTag, instigator.ClanSymbol, instigator.ClanColor1, instigator.ClanColor2);
        }

        private void OnGameplayUIStateChanged(GameplayUIState state)
        {
            // Hides the card on any UI state except Dead, so it stays up only while the UI is in
            // the Dead state.
            if (View != null &&
                View.Visible &&
                state != GameplayUIState.Dead)
            {
                View.Display(false);
            }
        }

        private void OnGameStateChanged(NorviRio.Core.GameState state)
        {
            _showPlayerCard = state == NorviRio.Core.GameState.Skirmish ||
                              state == NorviRio.Core.GameState.Progress ||
                              state == NorviRio.Core.GameState.Overtime || 
                              state == NorviRio.Core.GameState.SuddenDeath;
            
            // If the new state no longer allows the card, a card that is already showing is hidden
            // at once.
            if (View != null &&
                View.Visible &&
                _showPlayerCard == false)
            {
                View.Display(false);
            }
        }
    }
}
