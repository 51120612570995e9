/*
 * Mirrors one networked player entity for client-side listeners. SetEntity attaches a
 * BasePlayerController, and SupportsEntityType tells the caller which entities fit. On each
 * snapshot, the state saved by OnPreSnapshotReceived is compared with the entity's current values.
 * Score, kill, assist, death, team and ready events are raised only for values that changed, or
 * for all of them on the first snapshot. Dependencies arrive through setter-only injected
 * properties. Initialize checks them and subscribes to host changes, and OnDestroy undoes that
 * subscription. Spawn, despawn and readiness changes fire the shared readiness signal.
 */
using System;
using NorviRio.Core;
using NorviRio.Data;
using JetBrains.Annotations;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using NeonUnityClient;
using SBM;
using SBM.DependencyInjection;
using Source.Core.ZalbenexClientService;
using Source.Core.NeonService;

namespace Source.Game.Objects.Players.Client
{
    /// <summary>
    /// Client-side player.
    /// Called by Neon when snapshot data is received about a player.
    /// 
    /// Only used for remote players
    /// For local player, see: NorviRioCore.LocalPlayerProxy()
    /// </summary>
    public sealed class PlayerFacade : SBMBehaviour, IInitialize, IEntityFacade
    {
        #region Variables
        /// <summary>
        /// The entity is null before SetEntity and after despawn or destroy. The public stat
        /// properties dereference it without a check.
        /// </summary>
        private BasePlayerController _entity;
        /// <summary>
        /// The previous net state saved before each snapshot. Null marks the first snapshot, which
        /// makes every event fire.
        /// </summary>
        private ISerializable _prevState;
        private INeonService _neonService;
        private PlayerReadinessesChangedSignal _playerReadinessesChangedSignal;
        private CustomGameHostChangedSignal _customGameHostChangedSignal;
        private IZalbenexClientService _zalbenexClientService;
        #endregion

        #region Properties

        /// <summary>
        /// These setter-only properties let the injector fill the private fields. Initialize
        /// expects them to be set already.
        /// </summary>
        [Inject]
        private INeonService NeonService { set => _neonService = value; }
        
        [Inject]
        private PlayerReadinessesChangedSignal PlayerReadinessesChangedSignal { set => _playerReadinessesChangedSignal = value; }

        [Inject]
        private CustomGameHostChangedSignal CustomGameHostChangedSignal { set => _customGameHostChangedSignal = value; }

        [Inject]
        private IZalbenexClientService ZalbenexClientService { set => _zalbenexClientService = value; }

        #endregion Properties

        #region Events

        public event PlayerScoreChangedHandler PlayerScoreChanged;
        public event PlayerKillsChangedHandler PlayerKillsChanged;
        public event PlayerDeathsChangedHandler PlayerDeathsChanged;
        public event PlayerAssistsChangedHandler PlayerAssistsChanged;
        public event TeamChangedHandler TeamChanged;
        public event PlayerIsReadyChangedHandler IsReadyChanged;
        public event PlayerIsHostChangedHandler IsHostChanged;

        #endregion Events

        #region Public Variables

        public bool IsOwner => _entity.IsOwner;
        public string Name => _entity.Name;
        public int Rank => _entity.LevelID;
        public int BadgeID => _entity.BadgeID;
        public int Kills => _entity.Kills;
        public int KillScore => _entity.KillScore;
        public int Score => _entity.Score;
        public int Deaths => _entity.Deaths;
        public int Assists => _entity.Assists;
        public GameTeam Team => _entity.Team;
        public bool IsReady => _entity.IsReady;
        public string ClanTag => _entity.ClanTag;
        public int ClanSymbol => _entity.ClanSymbol;
        public int ClanColor1 => _entity.ClanColor1;
        public int ClanColor2 => _entity.ClanColor2;

        public BasePlayerController Entity => _entity;

        #endregion Public Variables

        #region Inherits

        public void Initialize()
        {
            if (_neonService == null)
            {
                LogError("Neon Service not injected!");
            }

            if (_playerReadinessesChangedSignal == null)
            {
                LogError("PlayerReadinessesChangedSignal not injected!");
            }

            // This is the only dependency Initialize subscribes to. The others are just checked
            // for null.
            if (_customGameHostChangedSignal != null)
            {
                _customGameHostChangedSignal.Register(OnCustomGameHostChanged);
            }
            else
            {
                LogError("{0} not injected!", nameof(_customGameHostChangedSignal));
            }

            if (_zalbenexClientService == null)
            {
                LogError("{0} not injected!", nameof(_zalbenexClientService));
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_entity != null)
            {
                // The facade is unregistered only if it still holds an entity. A despawn clears
                // the entity first, so this call is skipped in that case.
                _neonService.UnregisterFacade(_entity);
            }

            if (_customGameHostChangedSignal != null)
            {
                _customGameHostChangedSignal.UnRegister(OnCustomGameHostChanged);
            }

            _entity = null;
            _neonService = null;
            _playerReadinessesChangedSignal = null;
            _customGameHostChangedSignal = null;
            _zalbenexClientService = null;
        }

        #endregion

        #region Methods

        public void OnEntityDespawned()
        {
            // Unity defers Destroy until after the current update, so the readiness signal below
            // still fires from this object.
            _entity = null;
            Destroy(gameObject);

            if (_playerReadinessesChangedSignal != null)
            {
                _playerReadinessesChangedSignal.Fire();
            }
        }

        public void OnEntitySpawned()
        {
            if (_playerReadinessesChangedSignal != null)
            {
                _playerReadinessesChangedSignal.Fire();
            }
        }

        public void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState)
        {
            // Only the old state is kept. The new values are read from the entity itself in
            // OnSnapshotReceived.
            _prevState = prevState;
        }

        public void OnSnapshotReceived()
        {
            var oldState = _prevState as PlayerControllerNetState;
            bool initialState = _prevState == null;

            // The kill score is checked against the old kills minus suicides. For example, old
            // Kills 5 and Suicides 1 give 4, so a current KillScore of 5 raises PlayerScoreChanged
            // even when Score is unchanged.
            if (initialState || oldState.Score != _entity.Score || oldState.Kills - oldState.Suicides != _entity.KillScore)
            {
                PlayerScoreChanged?.Invoke(_entity.Score);
            }

            if (initialState || oldState.Kills != _entity.Kills)
            {
                PlayerKillsChanged?.Invoke(_entity.Kills);
            }

            if (initialState || oldState.Assists != _entity.Assists)
            {
                PlayerAssistsChanged?.Invoke(_entity.Assists);
            }

            if (initialState || oldState.Deaths != _entity.Deaths)
            {
                PlayerDeathsChanged?.Invoke(_entity.Deaths);
            }

            // The old state stores the team as a byte, so the entity's team is cast before
            // comparing.
            if (initialState || oldState.Team != (byte)_entity.Team)
            {
                TeamChanged?.Invoke(_entity.Team);
            }

            if (initialState || oldState.IsReady != _entity.IsReady)
            {
                // Listeners receive the display flag from GetShouldDisplayReady, not the raw
                // IsReady value.
                IsReadyChanged?.Invoke(GetShouldDisplayReady());

                if (_playerReadinessesChangedSignal != null)
                {
                    _playerReadinessesChangedSignal.Fire();
                }
            }
        }

        public void SetEntity(INetworkedEntity entity)
        {
            // The cast throws if the entity is not a BasePlayerController, and SupportsEntityType
            // is the matching check.
            _entity = (BasePlayerController)entity;
        }

        public bool SupportsEntityType(Type entityType)
        {
            return typeof(BasePlayerController).IsAssignableFrom(entityType);
        }

        public bool GetIsHost()
        {
            var gameState = _zalbenexClientService?.GameInstance;
            int? hostUserID = gameState?.CustomGameHostUserID;
            // Returns false when there is no game instance or no host user id. Otherwise it
            // compares the entity's user id with the host's.
            return _entity != null && hostUserID.HasValue && _entity.UserID == hostUserID && hostUserID.HasValue;
        }

        public bool GetShouldDisplayReady()
        {
            NorviRioCore gameState = _zalbenexClientService?.GameInstance;

            if (gameState?.GameMode == null || _entity == null)
            {
                return false;
            }

            bool isCustom = gameState.IsCustom;
            bool isReady = _entity.IsReady;
            bool isInProgress = gameState.GameMode.State.IsInProgress();

            // For example, a ready player in a custom game whose mode has not started shows as
            // ready. Once the mode is in progress, this returns false.
            return isCustom && isReady && !isInProgress;
        }

        #endregion

        #region Private Methods

        private void OnCustomGameHostChanged(int newHostUserID)
        {
            if (_entity == null)
            {
                return;
            }

            // Listeners receive whether this player is now the host, so a player who stops being
            // host also gets an event with false.
            IsHostChanged?.Invoke(newHostUserID == _entity.UserID);
        }

        #endregion
    }
}
