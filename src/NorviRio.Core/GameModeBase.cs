/*
 * Drives a match through phases on the server. Idle waits for clients, Skirmish waits for enough
 * players, Starting counts down, and Progress runs until time or a goal ends it. A tie then leads
 * to Overtime or SuddenDeath, and GameOver waits before the next match. Each Begin method sets an
 * absolute end time in _gameTimer and switches state through NotifyGameStateChange; each tick,
 * OnServerUpdate compares the remaining GameTimer to choose the next phase. The class also keeps
 * one item spawner per item anchor to respawn pickups on timers, and scores player spawn anchors.
 * GetEntityState and SetEntityState carry phase, timer, map and scores to clients.
 */
using System;
using System.Collections.Generic;
using NorviRio.Data;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Server;
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
    /// <summary>
    /// Receives the phase being left and the phase being entered.
    /// </summary>
    public delegate void GameStateHandler(GameState oldState, GameState newState);

    public abstract class GameModeBase<T, U> : LogicalEntity<T, U>, IGameMode 
        where T : GameModeBase<T, U>, new()  
        where U : GameModeNetState, new()
    {
        /// <summary>
        /// Spawn scoring compares squared distances, so no square root is needed. Each radius pairs
        /// with a penalty that is largest at zero distance and falls linearly to nothing at the
        /// radius.
        /// </summary>
        private const float SPAWN_DIED_DISTANCE_SQR = (5f * 5f);
        private const float SPAWN_DIED_DISTANCE_COST = 50f;
        private const float SPAWN_TEAM_DISTANCE_SQR = (1f);
        private const float SPAWN_TEAM_DISTANCE_COST = 100f;
        private const float SPAWN_ENEMY_DISTANCE_SQR = (30f * 30f);
        private const float SPAWN_ENEMY_DISTANCE_COST = 300f;

        /// <summary>
        /// Phase lengths, added to the current network time to get each phase's end time.
        /// </summary>
        public const float OVERTIME_DURATION = 30f;
        public const float STARTING_DURATION = 10f;
        public const float GAME_OVER_DURATION = 50f;

        public event GameStateHandler GameStateChanged;
        
        private GameState _gameState;
        private GameMode _modeInfo;
        /// <summary>
        /// The absolute network time at which the current phase's countdown ends, not the time
        /// left.
        /// </summary>
        private double _gameTimer;
        /// <summary>
        /// Network time when the current phase began. BeginSuddenDeath leaves it unchanged, so
        /// TimeElapsed keeps counting from Progress.
        /// </summary>
        private double _timePhaseStarted;
        
        private int _mapID;

        private int _team1Score;
        private int _team2Score;

        /// <summary>
        /// Initialize fills these lists from the arena. _itemSpawners is built in the same order as
        /// _itemSpawnAnchors, so index i in one matches index i in the other.
        /// </summary>
        private List<PlayerSpawnAnchor> _spawnAnchors = new List<PlayerSpawnAnchor>();
        private List<ItemSpawnAnchor> _itemSpawnAnchors = new List<ItemSpawnAnchor>();
        private List<ItemSpawner> _itemSpawners = new List<ItemSpawner>();
        /// <summary>
        /// A reused buffer for sentry lookups in GetSpawnWeight, cleared before each fill.
        /// </summary>
        private List<SentryRobotBase> _tempSentry = new List<SentryRobotBase>();

        [Newtonsoft.Json.JsonIgnore]
        public GameState State
        {
            get
            {
                return this._gameState;
            }
        }
        
        [Newtonsoft.Json.JsonIgnore]
        public double GameTimer
        {
            get
            {
                // Without an engine there is no clock, so no time is reported as left.
                if (this.Engine == null)
                    return 0;
                
                // Remaining time, clamped at 0. For example, an end time of 110 at network time
                // 104 reads 6, and it reads 0 once the end time passes.
                return Math.Max(this._gameTimer - this.Engine.NetworkTime, 0);
            }
        }
        
        [Newtonsoft.Json.JsonIgnore]
        public double TimeElapsed
        {
            get
            {
                if (this.Engine == null)
                    return 0;

                return this.Engine.NetworkTime - this._timePhaseStarted;
            }
        }
        
        [Newtonsoft.Json.JsonIgnore]
        public double TimePhaseStarted
        {
            get
            {
                return this._timePhaseStarted;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public int MapID
        {
            get
            {
                return this._mapID;
            }
            set
            {
                this._mapID = value;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public GameMode ModeInfo
        {
            get
            {
                return this._modeInfo;
            }
            set
            {
                this._modeInfo = value;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public virtual bool IsTeamBased
        {
            get
            {
                return false;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public virtual bool OvertimeIsSuddenDeath
        {
            get
            {
                return false;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public int Team1Score
        {
            get
            {
                return this._team1Score;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public int Team2Score
        {
            get
            {
                return this._team2Score;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public List<ItemSpawner> ItemSpawners
        {
            get
            {
                return this._itemSpawners;
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            
            // Registers this mode on the game instance, then builds its anchors and spawners.
            GameInstance.GameMode = this;
            
            this.Initialize();
        }

        public void Initialize()
        {
            // The lists are cleared before refilling, so calling Initialize again does not
            // duplicate anchors.
            this._spawnAnchors.Clear();
            this.GameInstance.GameArena.FindAnchorsOfType<PlayerSpawnAnchor>(this._spawnAnchors);
            
            this._itemSpawnAnchors.Clear();
            this.GameInstance.GameArena.FindAnchorsOfType<ItemSpawnAnchor>(this._itemSpawnAnchors);

            this._itemSpawners.Clear();
            for (int i = this._itemSpawnAnchors.Count, j = 0; j < i; ++j)
            {
                ItemSpawnAnchor anchor = this._itemSpawnAnchors[j];
                // The first spawn falls at a random point between the anchor's min and max initial
                // times. With 10 and 30 and a roll of 0.25, it is scheduled 15 after now.
                double scheduledTime = this.Engine.NetworkTime + MathUtils.Lerp(anchor.MinInitialSpawnTime, anchor.MaxInitialSpawnTime, (float)this.GameInstance.RNG.NextDouble());
                this._itemSpawners.Add(new ItemSpawner
                {
	                ItemRef = null,
	                TimerStarted = this.Engine.NetworkTime,
	                ScheduledSpawnTime = scheduledTime,
	                SourceAnchor = anchor
                });
            }

            // Only the server runs the phase machine; clients take the phase from SetEntityState.
            if (this.Context == GameContext.Server)
            {
	            this.BeginIdle();
            }
        }

        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);

            // Nothing runs until ModeInfo is assigned, since BeginProgress and GetEntityState read
            // it.
            if (this._modeInfo == null)
                return;
            
            bool custom = this.GameInstance.IsCustom;
            // Custom games respawn pickups in any in-progress phase, and other games only in
            // gameplay phases. Outside those phases, each player's ShiftInputIdle receives the
            // frame time instead.
            if ((custom && this._gameState.IsInProgress()) ||
                (!custom && this._gameState.IsGameplay()))
            {
	            this.RespawnPickups(dt);
            }
            else
            {
	            for (int i = 0; i < this.GameInstance.Players.Count; ++i)
                {
		            this.GameInstance.Players[i].ShiftInputIdle(dt);
	            }
            }

            switch (this._gameState)
            {
                case GameState.Idle:
                {
                    // Under load testing a skirmish starts with no clients; otherwise one
                    // connected client is enough.
                    if (GameInstance.EnableLoadTesting)
                    {
	                    this.BeginSkirmish();
                    }
                    else if (this.Engine.ServerContext.Clients.Count > 0)
                    {
	                    this.BeginSkirmish();
                    }

	                break;
                }
                case GameState.Skirmish:
                {
                    // Only non-custom games leave Skirmish here, once the player count reaches the
                    // playlist's MinPlayers. Custom games stay in Skirmish in this branch.
                    if (!this.GameInstance.IsCustom)
                    {
	                    if (this.GameInstance.Players.Count >= this.GameInstance.Playlist.MinPlayers)
	                    {
		                    this.BeginStarting();
	                    }
                    }
                    
                    this.CoreUpdate(dt);
                    break;
                }
                case GameState.Starting:
                {
                    // Losing every client during the countdown drops back to Idle.
                    if (this.Engine.ServerContext.Clients.Count == 0)
                    {
	                    this.BeginIdle();
                    }
                    else
                    {
	                    // When the countdown ends the match begins, and CoreUpdate still runs
	                    // afterwards in the same tick.
	                    if (GameTimer <= 0)
	                    {
		                    this.BeginProgress();
	                    }
	                    
	                    this.CoreUpdate(dt);
                    }

	                break;
                }
                case GameState.Progress:
                {
                    this.CoreUpdate(dt);
                    this.GameTick(dt);
                    
                    // && binds tighter than ||, so a reached goal ends the phase regardless of
                    // time. Timing out also needs the phase not to have just fallen to Idle in
                    // CoreUpdate, because BeginIdle sets the end time to now and GameTimer then
                    // reads 0.
                    if (this._gameState != GameState.Idle && GameTimer <= 0 || this.IsGoalReached())
                    {
                        // A tie at the end goes to SuddenDeath or Overtime, as
                        // OvertimeIsSuddenDeath selects; otherwise the game ends.
                        if (this.IsTied())
                        {
	                        if (this.OvertimeIsSuddenDeath)
	                        {
		                        this.BeginSuddenDeath();
	                        }
	                        else
	                        {
		                        this.BeginOvertime();
	                        }
                        }
                        else
                        {
	                        this.EndGame();
                        }
                    }

                    break;
                }
                case GameState.Overtime:
                {
                    this.CoreUpdate(dt);
                    this.GameTick(dt);

                    if (this._gameState != GameState.Idle && GameTimer <= 0)
                    {
	                    this.EndGame();
                    }
                    break;
                }
                case GameState.SuddenDeath:
                {
                    this.CoreUpdate(dt);
                    this.GameTick(dt);

                    // Sudden death ends when time runs out or as soon as the tie is broken.
                    if ((this._gameState != GameState.Idle && GameTimer <= 0) || !this.IsTied())
                    {
	                    this.EndGame();
                    }
                    break;
                }
                case GameState.GameOver:
                {
                    // Losing every client returns to Idle. After the wait, teams are cleared and a
                    // new countdown starts if enough players remain, or always under load testing;
                    // otherwise the mode returns to Skirmish.
                    if (this.Engine.ServerContext.Clients.Count == 0)
                    {
	                    this.BeginIdle();
                    }
                    else if (GameTimer <= 0)
                    {
	                    if (GameInstance.EnableLoadTesting)
	                    {
		                    ShuffleTeams();
		                    BeginStarting();
	                    }
	                    else if (this.GameInstance.Players.Count >= this.GameInstance.Playlist.MinPlayers)
	                    {
		                    ShuffleTeams();
		                    this.BeginStarting();
	                    }
	                    else
	                    {
		                    this.BeginSkirmish();
	                    }
                    }
	                
                    break;
                }
            }
        }

        public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
        {
            StateType state = base.GetEntityState<StateType>(targetClient, isInitialState);
            
            state.CustomGameHostUserID = this.GameInstance.CustomGameHostUserID;
            state.GameModeID = this._modeInfo.ID;
            state.GamePhase = (uint)this._gameState;
            state.GameTime = this._gameTimer;
            state.MapID = this._mapID;
            state.IsTeamBased = this.IsTeamBased;
            // Scores are sent as short, so they arrive intact only within -32768 to 32767.
            state.Team1Score = (short)this._team1Score;
            state.Team2Score = (short)this._team2Score;
            
            return state;
        }

        public override void SetEntityState(U state, double timestamp)
        {
            base.SetEntityState(state, timestamp);
            
            this.GameInstance.CustomGameHostUserID = state.CustomGameHostUserID;

            // The mode definition is looked up again only when the received ID differs from the
            // current one.
            if (this._modeInfo == null || this._modeInfo.ID != state.GameModeID)
            {
	            this._modeInfo = this.GameInstance.GameData.GetGameMode(state.GameModeID);
            }
            
            this._gameState = (GameState)state.GamePhase;
            this._gameTimer = state.GameTime;
            this._mapID = state.MapID;

            // Scores are applied only for team-based modes, so other modes keep their local
            // values.
            if (state.IsTeamBased)
            {
	            this._team1Score = state.Team1Score;
	            this._team2Score = state.Team2Score;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Drops every subscriber, so the destroyed mode no longer holds references to them.
            this.GameStateChanged = null;
        }
        
        /// <summary>
        /// Hook run each tick in Progress, Overtime and SuddenDeath, after CoreUpdate.
        /// </summary>
        public virtual void GameTick(float dt) {}

        /// <summary>
        /// Checked each Progress tick; true ends the phase before time runs out.
        /// </summary>
        public virtual bool IsGoalReached()
        {
	        return false;
        }

        /// <summary>
        /// Checked when Progress ends and during SuddenDeath. The base never reports a tie, so the
        /// base flow always ends the game directly.
        /// </summary>
        public virtual bool IsTied()
        {
	        return false;
        }

        public virtual void OnPlayerAdded(BasePlayerController player)
        {
        }

        public virtual void OnPlayerRemoved(BasePlayerController player)
        {
        }

        public virtual void EnableAITasks(BotPlayerController bot)
        {
        }

        public virtual void OnPlayerDied(PlayerDeathInfo info)
        {
        }

        /// <summary>
        /// GetSpawnPoint skips any anchor for which this returns false.
        /// </summary>
        public virtual bool FilterSpawnPoint(BasePlayerController player, PlayerSpawnAnchor spawnAnchor)
        {
	        return true;
        }

        /// <summary>
        /// Lower weight is better. A random base between 0 and 1 separates otherwise equal anchors.
        /// Penalties then grow as the player's own pawn, living teammates, living enemies or enemy
        /// sentries come closer. For example, an enemy 15 away gives distSq 225 and adds (1 -
        /// 225/900) * 300 = 225.
        /// </summary>
        public virtual float GetSpawnWeight(BasePlayerController player, PlayerSpawnAnchor spawnAnchor)
        {
            float weight = (float)this.GameInstance.RNG.NextDouble();
            float distSq;
            // Penalises anchors within 5 of the player's current pawn; a pawn 2.5 away adds (1 -
            // 6.25/25) * 50 = 37.5.
            if (player.ControlledEntity != null)
            {
	            distSq = (player.ControlledEntity.Position - spawnAnchor.Position).SquareMagnitude;
	            if (distSq < SPAWN_DIED_DISTANCE_SQR)
		            weight += (1f - (distSq / SPAWN_DIED_DISTANCE_SQR)) * SPAWN_DIED_DISTANCE_COST;
            }

            for (int i = 0; i < this.GameInstance.Players.Count; ++i)
            {
	            if (this.GameInstance.Players[i] == player)
		            continue;
	            
	            if (this.GameInstance.Players[i].ControlledEntity == null)
		            continue;
	            
	            IDamageable damageable = this.GameInstance.Players[i].ControlledEntity as IDamageable; 
	            // A damageable pawn that is dead adds no penalty, while pawns that are not
	            // IDamageable always count.
	            if (damageable != null && !damageable.IsAlive)
		            continue;
	            
	            if (this.GameInstance.Players[i].CompareTeam(player))
	            {
		            distSq = (this.GameInstance.Players[i].ControlledEntity.Position - spawnAnchor.Position).SquareMagnitude;
		            if (distSq < SPAWN_TEAM_DISTANCE_SQR)
			            weight += (1f - (distSq / SPAWN_TEAM_DISTANCE_SQR)) * SPAWN_TEAM_DISTANCE_COST;
	            }
	            else
	            {
		            distSq = (this.GameInstance.Players[i].ControlledEntity.Position - spawnAnchor.Position).SquareMagnitude;
		            if (distSq < SPAWN_ENEMY_DISTANCE_SQR)
			            weight += (1f - (distSq / SPAWN_ENEMY_DISTANCE_SQR)) * SPAWN_ENEMY_DISTANCE_COST;
	            }
            }

            this._tempSentry.Clear();
            this.GameInstance.GetEntitiesOfType<SentryRobotBase>(this._tempSentry);
            for (int i = 0; i < this._tempSentry.Count; ++i)
            {
	            SentryRobotBase sentry = this._tempSentry[i];
	            // Sentries whose owner is on the player's team are ignored; all others count as
	            // enemies.
	            if (sentry.Owner.CompareTeam(player))
		            continue;

	            distSq = (sentry.Position - spawnAnchor.Position).SquareMagnitude;
	            if (distSq < SPAWN_ENEMY_DISTANCE_SQR)
		            weight += (1f - (distSq / SPAWN_ENEMY_DISTANCE_SQR)) * SPAWN_ENEMY_DISTANCE_COST;
            }

            return weight;
        }

        public virtual float GetRespawnTime(BasePlayerController player)
        {
            // Humans wait 15 and all other players wait 5.
            return player.IsHuman ? 15 : 5;
        }

        public virtual void ShuffleTeams()
        {
            // Clears every player's team to None.
            for (int i = 0; i < this.GameInstance.Players.Count; ++i)
                this.GameInstance.Players[i].SwitchTeam(GameTeam.None);
        }

        public virtual GameTeam GetWinningTeam()
        {
            // Logs an error and returns None outside team modes.
            if (!IsTeamBased)
            {
	            this.Engine.Logger.LogError($"{typeof(NorviRioCore)}.{nameof(GetWinningTeam)} called while in a non-TeamBased game mode!");

                return GameTeam.None;
            }

            int team1Score = this.Team1Score;
            int team2Score = this.Team2Score;

            GameTeam winTeam = GameTeam.None;
            // Equal scores leave None, so None means either a tie or a mode that is not
            // team-based.
            if (team1Score > team2Score)
                winTeam = GameTeam.Team1;
            else if (team2Score > team1Score)
                winTeam = GameTeam.Team2;

            return winTeam;
        }

        public virtual BasePlayerController GetWinningPlayer(out bool isTie)
        {
            // Returns null with isTie set to true in a team mode or when there are no players.
            if (IsTeamBased)
            {
	            this.Engine.Logger.LogError($"{typeof(NorviRioCore)}.{nameof(GetWinningPlayer)} called while in a TeamBased game mode!");

                isTie = true;
                return null;
            }

            List<BasePlayerController> players = this.GameInstance.Players;
            if (players.Count == 0)
            {
                isTie = true;
                return null;
            }

            BasePlayerController winner = players[0];
            // Counts how many players share the current best score, and a higher score resets the
            // count to 1. For scores 5, 5, 7 the count reaches 2 and then 7 resets it, so the
            // player with 7 wins. For 7, 5, 7 the count ends at 2, which gives a tie with a null
            // winner.
            int maxScore = 1;
            for (int i = 1; i < players.Count; i++)
            {
                BasePlayerController player = players[i];

                if (player.Score > winner.Score)
                {
                    winner = player;
                    maxScore = 1;
                }
                else if (player.Score == winner.Score)
                {
                    maxScore++;
                }
            }

            isTie = maxScore > 1;
            if (isTie)
                winner = null;

            return winner;
        }

        public void AddGameTime(float seconds)
        {
            // _gameTimer is an absolute time, so the change is applied only while the sum stays
            // above 0. A negative value can still move the end time before now, and GameTimer then
            // reads 0.
            if (this._gameTimer + seconds > 0)
                this._gameTimer += seconds;
        }

        private List<PickupBase> _tempPickups = new List<PickupBase>();

        public PickupBase SpawnPickup(ItemSpawnAnchor spawnAnchor)
        {
            string bpName = null;
            // Maps each anchor's item type to a blueprint name; any unlisted type throws before
            // anything is created.
            switch (spawnAnchor.ItemType)
            {
	            case SpawnItemType.Health:
		            bpName = "HealthPickup";
		            break;
            case SpawnItemType.Shields:
                bpName = "ShieldPickup";
                break;
            case SpawnItemType.DoubleDamage:
                bpName = "DoubleDamagePickup";
                break;
            case SpawnItemType.Invisibility:
                bpName = "InvisibilityPickup";
                break;
            case SpawnItemType.PerkCharge:
                bpName = "PerkChargePickup";
                break;
            default:
	            throw new NotImplementedException();
            }
            
            var type = this.Engine.EntityTable.FindByName<PickupBase>(bpName);
            var item = this.GameInstance.Instantiate<PickupBase>(type);
            item.Position = spawnAnchor.Position;
            item.SourceAnchor = spawnAnchor;
            
            this.Engine.ServerContext.Spawn(item);
            return item;
        }

        public PlayerSpawnAnchor GetSpawnPoint(BasePlayerController player)
        {
            // Starting at positive infinity makes the first anchor that passes the filter the
            // first best. If none pass, or there are no anchors, the result is null.
            float bestWeight = float.PositiveInfinity;
            PlayerSpawnAnchor bestAnchor = null;

            for (int i = 0; i < this._spawnAnchors.Count; ++i)
            {
                PlayerSpawnAnchor anchor = this._spawnAnchors[i];
                if (!this.FilterSpawnPoint(player, anchor))
                    continue;
                
                float weight = this.GetSpawnWeight(player, anchor);
                
                if (weight < bestWeight)
                {
                    bestWeight = weight;
                    bestAnchor = anchor;
                }
            }

            return bestAnchor;
        }

        public void Teardown()
        {
            this.DespawnPickups();
        }

        protected virtual void OnStateChanged(GameState newState)
        {
        }

        private void NotifyGameStateChange(GameState newState)
        {
            // The hook and the event both run while State still reports the old phase. The field
            // changes last, so handlers receive (old, new), and a handler reading State sees the
            // old value.
            this.OnStateChanged(newState);
            var onStateChanged = this.GameStateChanged;
            if (onStateChanged != null)
                onStateChanged(this._gameState, newState);

            this._gameState = newState;
        }


        public void BeginSkirmish()
        {
	        // Skirmish resets stats and scores and calls SelectLoadout(-1) for humans. It sets the
	        // end time to now, so there is no countdown, and it respawns everyone after the state
	        // change.
	        DespawnPickups();
	        
            for (int i = 0; i < this.GameInstance.Players.Count; ++i)
            {
	            this.GameInstance.Players[i].ResetStats();
	            
	            if (this.GameInstance.Players[i].IsHuman)
					this.GameInstance.Players[i].SelectLoadout(-1);
            }
	        
	        this._team1Score = 0;
	        this._team2Score = 0;
	        
	        this._gameTimer = this.Engine.NetworkTime;
            this._timePhaseStarted = this.Engine.NetworkTime;
            this.NotifyGameStateChange(GameState.Skirmish);
            this.GameInstance.RespawnAll();
	        
			this.Logger.Log("[GAME MODE] Waiting for more players to join");
        }

        public void BeginStarting()
        {
            for (int i = 0; i < this.GameInstance.Players.Count; ++i)
            {
	            this.GameInstance.Players[i].ResetStats();
	            
	            if (this.GameInstance.Players[i].IsHuman)
		            this.GameInstance.Players[i].SelectLoadout(-1);
            }
            // Starting also resets medals and opens a STARTING_DURATION countdown. Pawns, ownables
            // and pickups are cleared only after the state change, so state hooks still see them.
            this.GameInstance.GameMedals.Reset();
            
	        this._team1Score = 0;
	        this._team2Score = 0;

            this._gameTimer = this.Engine.NetworkTime + STARTING_DURATION;
            this._timePhaseStarted = this.Engine.NetworkTime;
            this.NotifyGameStateChange(GameState.Starting);
	        this.GameInstance.ClearAllPawns();
	        this.GameInstance.ClearAllOwnables();
	        this.DespawnPickups();
            
            this.Logger.Log("[GAME MODE] Game is about to start");
        }

        public void BeginProgress()
        {
	        this.DespawnPickups();
	        
            // TimeLimit is multiplied by 60, so a TimeLimit of 5 puts the end time 300 past now.
            this._gameTimer = this.Engine.NetworkTime + (this._modeInfo.TimeLimit * 60);
            this._timePhaseStarted = this.Engine.NetworkTime;
            this.NotifyGameStateChange(GameState.Progress);
	        this.GameInstance.RespawnAll();
            
            this.Logger.Log("[GAME MODE] Game started");
        }

        public void BeginSuddenDeath()
        {
            // Sudden death reuses OVERTIME_DURATION but keeps _timePhaseStarted from Progress.
            this._gameTimer = this.Engine.NetworkTime + OVERTIME_DURATION;
            this.NotifyGameStateChange(GameState.SuddenDeath);
            
            this.Logger.Log("[GAME MODE] Entering Sudden Death");
        }

        public void BeginOvertime()
        {
            this._gameTimer = this.Engine.NetworkTime + OVERTIME_DURATION;
            this._timePhaseStarted = this.Engine.NetworkTime;
            this.NotifyGameStateChange(GameState.Overtime);
            
            this.Logger.Log("[GAME MODE] Entering Overtime");
        }

        public void EndGame()
        {
            // GAME_OVER_DURATION is the wait before OnServerUpdate picks the next phase.
            this._gameTimer = this.Engine.NetworkTime + GAME_OVER_DURATION;
            this._timePhaseStarted = this.Engine.NetworkTime;
            this.NotifyGameStateChange(GameState.GameOver);
	        this.GameInstance.ClearAllPawns();
	        this.GameInstance.ClearAllOwnables();
            this.DespawnPickups();
            
            this.Logger.Log("[GAME MODE] Game over");
        }

        public void BeginIdle()
        {
            for (int i = 0; i < this.GameInstance.Players.Count; ++i)
            {
	            this.GameInstance.Players[i].ResetStats();
            }
	        
			this._team1Score = 0;
			this._team2Score = 0;

            this._gameTimer = this.Engine.NetworkTime;
            this._timePhaseStarted = this.Engine.NetworkTime;
            // The state changes before pawns, ownables and pickups are cleared, so state hooks run
            // while those entities still exist.
            this.NotifyGameStateChange(GameState.Idle);
			this.GameInstance.ClearAllPawns();
			this.GameInstance.ClearAllOwnables();
			this.DespawnPickups();
			
			this.Logger.Log("[GAME MODE] Waiting for players... Num objects: " + this.Engine.Entities.Count);
        }

        public void AddScore(GameTeam team)
        {
            // None throws InvalidOperationException, and any team other than Team1 or Team2
            // reaches the default and throws NotImplementedException.
            if (team == GameTeam.None)
                throw new InvalidOperationException("Cannot give score to None team");
            
            switch (team)
            {
                case GameTeam.Team1:
                    this._team1Score++;

                    break;
                case GameTeam.Team2:
                    this._team2Score++;

                    break;
                default:
	                throw new NotImplementedException();
            }
        }

        public void RemoveScore(GameTeam team)
        {
            if (team == GameTeam.None)
                throw new InvalidOperationException("Cannot remove score from None team");
            
            switch (team)
            {
                case GameTeam.Team1:
                    // Nothing stops a score from going below zero.
                    this._team1Score--;

                    break;
                case GameTeam.Team2:
                    this._team2Score--;

                    break;
                default:
	                throw new NotImplementedException();
            }
        }

        private void CoreUpdate(float dt)
        {
            // Falls back to Idle once no client is connected, unless load testing keeps the match
            // running.
            if (this.Engine.ServerContext.Clients.Count == 0 && !GameInstance.EnableLoadTesting)
            {
	            this.BeginIdle();
	            return;
            }
        }

        private void RespawnPickups(float dt)
        {
            for (int i = 0; i < this._itemSpawners.Count; i++)
            {
	            ItemSpawner spawner = this._itemSpawners[i];
	            ItemSpawnAnchor anchor = this._itemSpawnAnchors[i];
	            PickupBase spawned = spawner.ItemRef.Get();
	            
	            // Comparing last tick's presence with this tick's shows when a pickup has just
	            // disappeared.
	            bool hadPickup = spawner.HadPickup;
	            bool hasPickup = spawned != null;
	            spawner.HadPickup = hasPickup;
	            
	            if (hadPickup && !hasPickup)
	            {
		            // A pickup that was present last tick and is gone now starts the anchor's
		            // RespawnTime delay; with RespawnTime 20 at time 300, the next spawn is due at
		            // 320.
		            spawner.TimerStarted = this.Engine.NetworkTime;
		            spawner.ScheduledSpawnTime = this.Engine.NetworkTime + anchor.RespawnTime;
	            }
	            
	            // Spawns only when the slot is empty and the scheduled time has come.
	            if (spawned == null && this.Engine.NetworkTime >= spawner.ScheduledSpawnTime)
	            {
		            PickupBase pickup = SpawnPickup(anchor);
		            spawner.ItemRef = pickup;
	            }

	            // Stores the updated spawner back, so its changed fields carry over to the next
	            // tick.
	            this._itemSpawners[i] = spawner;
            }
        }

        private void DespawnPickups()
        {
            this._tempPickups.Clear();
            // Removes every pickup entity in the game, not only those made by spawners.
            this.GameInstance.GetEntitiesOfType<PickupBase>(this._tempPickups);
            
            int count = this._tempPickups.Count;
            for (int c = 0; c < count; ++c)
            {
	            // Each pickup is despawned from the network before it is destroyed.
	            this.Engine.ServerContext.Despawn(this._tempPickups[c]);
	            this._tempPickups[c].Destroy();
            }

            count = this._itemSpawners.Count;
            for (int i = 0; i < count; i++)
            {
	            ItemSpawner spawner = this._itemSpawners[i];
	            ItemSpawnAnchor anchor = this._itemSpawnAnchors[i];
	            // Every spawner gets a fresh random initial delay, as in Initialize.
	            spawner.TimerStarted = this.Engine.NetworkTime;
	            spawner.ScheduledSpawnTime = this.Engine.NetworkTime + MathUtils.Lerp(anchor.MinInitialSpawnTime, anchor.MaxInitialSpawnTime, (float)this.GameInstance.RNG.NextDouble());
	            this._itemSpawners[i] = spawner;
            }
        }
    }
}
