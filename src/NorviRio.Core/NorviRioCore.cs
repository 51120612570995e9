/*
 * Runs one arena match on either a server or a client. It loads the room config, playlist, map
 * scene and game mode through a data service, and keeps the registries of players, pawns,
 * projectiles and colliders. Each tick it advances the engine, airstrikes and bounties under a
 * static lock that it shares with debug drawing. On the server, a kill flows through
 * NotifyPlayerDeath into score awards, medals, the mode, directives and a Death message, and vote
 * and ready messages feed the map vote and match start. On the client, predicted projectiles are
 * matched by shot sequence to the server's copies, and damage messages apply pushes; InitGameMode
 * needs a map loaded first because it reads the current map's ID.
 */
using Neon.Core;
using Neon.Core.Client;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.Server;
using Neon.Core.Server.CommandSystem;
using Neon.Core.IO;
using Newtonsoft.Json;
using SBM.Logging;
using Source.Core.StorageServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using CommandContext = Neon.Core.Server.CommandSystem.CommandContext;

namespace NorviRio.Core
{
    /// <summary>
    /// Built through one of the two public constructors, which choose client or server context for
    /// Engine. Spawning, despawning, awards and bounty messages need the server context.
    /// </summary>
    public sealed class NorviRioCore
    {
        public const int AnyRoomID = -1;
        public const int CreateCustomGameRoomID = -2;
        /// <summary>
        /// Look-back window passed to GetDamagers and GetVictims in NotifyPlayerDeath for assist
        /// and savior awards; the avenger check uses its own literal 3.
        /// </summary>
        public const float AssistTimeThreshold = 2f;
        /// <summary>
        /// Added to Engine.NetworkTime when AssignBounty picks a target; TickBounties loses the
        /// bounty once NetworkTime reaches that expiry.
        /// </summary>
        public const float BountyDuration = 60f;
        /// <summary>
        /// Entity-table name that AddBot looks up; if no template has this name, AddBot returns
        /// null and CmdAddBot stops adding.
        /// </summary>
        public const string BotTemplate = "BotPlayerController";

        /// <summary>
        /// Raised by GiveAward only for players that have an owner client, and by GiveMedal for
        /// every player, including bots; for medals the last argument carries the medal ID instead
        /// of a weapon ID.
        /// </summary>
        public event AwardScoreHandler OnScoreAwarded;
        /// <summary>
        /// Re-raised from the mode's GameStateChanged by GameStateChangedHandler before any
        /// map-vote handling runs, so subscribers see the old map and mode.
        /// </summary>
        public event GameStateHandler OnGameStateChanged;

        // Client
        public event PredictedProjectileCreateHandler OnPredictedProjectileCreated;
        /// <summary>
        /// Raised by RemovePredictedProjectile while the predicted projectile is still alive, just
        /// before it is destroyed and disposed.
        /// </summary>
        public event PredictedProjectileDestroyHandler OnPredictedProjectileDestroyed;
        /// <summary>
        /// Receives the predicted projectile first and the server's real projectile second, after
        /// the real one has copied state from the predicted one.
        /// </summary>
        public event PredictedProjectileReplaceHandler OnPredictedProjectileReplaced;

        /// <summary>
        /// Read by LoadSceneFromFile on each map load, so replacing it changes where later scenes
        /// are read from.
        /// </summary>
        public IStorageService StorageService
        {
            get { return _storageService; }
            set { _storageService = value; }
        }
        public Arena GameArena => _arena;
        public MedalManager GameMedals => _medalManager;
        public IInputDevice InputDevice
        {
            get => _inputDevice;
            set => _inputDevice = value;
        }

        public BasePlayerController LocalPlayer
        {
            // Looked up by ID on every access, so it is null before SetLocalPlayer, after
            // ClearLocalPlayer, or once that player has been unregistered.
            get => _localPlayerID.HasValue ? FindPlayerByID(_localPlayerID.Value) : null;
        }
        /// <summary>
        /// Returns the live list, so adding or removing through it bypasses _playerMap and the
        /// human count that RegisterPlayer and UnregisterPlayer keep in step.
        /// </summary>
        public List<BasePlayerController> Players => _playerList;
        /// <summary>
        /// Counts players whose IsHuman was true at RegisterPlayer, minus those unregistered with
        /// IsHuman true.
        /// </summary>
        public int HumanPlayerCount => _humanPlayerCount;
        public List<IPlayableEntity> Pawns => _pawnList;
        public List<ProjectileEntity> Projectiles => _projectiles;

        public IDataService GameData => _data;
        public RoomConfig Config => _config;
        public Map Map => _currentMap;
        public Playlist Playlist { get => _playlist; set => _playlist = value; }
        public IGameMode GameMode
        {
            get => _mode;
            set => _mode = value;
        }
        public CheatSettings Cheats => _cheatSettings;
        public bool EnableLoadTesting { get; set; }
        /// <summary>
        /// The same generator picks modes, bots, weapons and bounty targets, so a core's draws are
        /// one sequence seeded in the constructor.
        /// </summary>
        public System.Random RNG => _rand;

        /// <summary>
        /// When true, InitGameMode skips the team reset and HandleMsgPlayerIsReadySet accepts ready
        /// flags.
        /// </summary>
        public bool IsCustom { get => _isCustom; set => _isCustom = value; }
        /// <summary>
        /// Compared against the sender's ClientID cast to int, so a host with this ID starts the
        /// match at once.
        /// </summary>
        public int CustomGameHostUserID { get => _customGameHostUserID; set => _customGameHostUserID = value; }
        public bool AllowSpectatorsPastSkirmish { get => _allowSpectatorsPastSkirmish; set => _allowSpectatorsPastSkirmish = value; }

        /// <summary>
        /// Setting the rate also recomputes the timestep, e.g. 60 gives 1/60 ≈ 0.0167; 0 gives an
        /// infinite timestep, since float division does not throw.
        /// </summary>
        public int Tickrate
        {
            get { return _serverTickrate; }
            set { _serverTickrate = value; _serverTimestep = 1f / value; }
        }
        public float Timestep => _serverTimestep;

        /// <summary>
        /// Needs InitDataService or a constructor to have set the data service; an unknown ID
        /// throws KeyNotFoundException, which leaves _config null.
        /// </summary>
        public void LoadConfig(int configID)
        {
            if (_data == null)
                throw new InvalidOperationException();

            _config = _data.GetRoomConfig(configID);
            if (_config == null)
                throw new KeyNotFoundException("Could not find config ID: " + configID);
        }

        /// <summary>
        /// Resolves the playlist and then its room config, so a successful call leaves both
        /// _playlist and _config set; either lookup failing throws.
        /// </summary>
        public void LoadPlaylist(int playlistID)
        {
            if (_data == null)
                throw new InvalidOperationException();

            _playlist = _data.GetPlaylist(playlistID);
            if (_playlist == null)
                throw new KeyNotFoundException("Could not find playlist ID: " + playlistID);

            LoadConfig(_playlist.ConfigID);
        }

        /// <summary>
        /// Takes the playlist as given without a lookup, but LoadConfig still needs the data
        /// service for the config.
        /// </summary>
        public void LoadPlaylist(Playlist playlist)
        {
            _playlist = playlist;
            LoadConfig(_playlist.ConfigID);
        }

        /// <summary>
        /// Sets _currentMap before reading the scene, so even if the scene file fails to load, the
        /// map's ID is what InitGameMode later reads.
        /// </summary>
        public void LoadMap(int mapID)
        {
            if (_data == null)
                throw new InvalidOperationException();

            _currentMap = _data.GetMap(mapID);
            if (_currentMap == null)
                throw new KeyNotFoundException("Could not find map ID: " + mapID);

            // Load serialized map data
            string filename = string.Format("Arena/{0}.dat", _currentMap.Asset);
            // A map whose Asset is "Docks" reads "Arena/Docks.dat" from the application directory;
            // a read failure is logged and the previous scene stays loaded.
            LoadSceneFromFile(filename);

            // Only the running mode is told; a mode built later by InitGameMode copies the ID from
            // _currentMap itself.
            if (_mode != null)
                _mode.MapID = mapID; // tells the game mode what map we are loading
        }

        /// <summary>
        /// Order per call: engine tick, then airstrikes, then bounties on the server only, all
        /// under one lock.
        /// </summary>
        public void Tick(float dt)
        {
            // The lock is static, so ticks and DrawDebugOverlay of every core in the process
            // exclude each other, and drawing never sees a half-applied tick.
            lock(_debugDrawerLock)
            {
                // Run engine tick
                Engine.Tick(dt);

                // Run tick on running airstrikes
                for (int i = _runningAirstrikes.Count - 1; i >= 0; --i)
                {
                    // Walking the list from the end lets a finished strike (Tick returned false)
                    // be removed without skipping the next one.
                    var result = _runningAirstrikes[i].Tick();
                    if (!result)
                    {
                        _runningAirstrikes.RemoveAt(i);
                        continue;
                    }
                }

                // Start the bounties due, end those expired
                if (Engine.ContextType == GameContext.Server)
                    TickBounties();
            }
        }

        /// <summary>
        /// The playlist's GameModeList is comma-separated text wrapped in brackets to parse as a
        /// JSON int array: "3,5,8" becomes [3,5,8] and Next(0,3) picks index 0, 1 or 2. An empty
        /// list gives an empty array, whose index 0 throws.
        /// </summary>
        public void SelectRandomMode()
        {
            if (_data == null)
                throw new InvalidOperationException();

            // Get available modes from playlist
            var playlistModes = JsonConvert.DeserializeObject<int[]>(string.Format("[{0}]", _playlist.GameModeList));

            // Select random mode ID from available modes
            int selectedMode = playlistModes[_rand.Next(0, playlistModes.Length)];

            // Get GameMode meta object from data service
            var newMode = _data.GetGameMode(selectedMode);
            if (newMode == null)
                throw new KeyNotFoundException("Could not find mode ID: " + selectedMode);

            // Replaces any running mode; see InitGameMode for the despawn and the team reset this
            // triggers.
            InitGameMode(newMode);
        }

        public void InitDataService(IDataService gameData)
        {
            _data = gameData;
        }

        /// <summary>
        /// Uses Spawn and Despawn, so on a client it throws InvalidOperationException. The template
        /// named by info.Asset must be an IGameMode and an ILogicalEntity. _currentMap must already
        /// be set by LoadMap, because the new mode copies its ID.
        /// </summary>
        public void InitGameMode(GameMode info)
        {
            GameMode existingMode = null;
            // The old mode is unsubscribed before it is destroyed, so its later state changes no
            // longer reach GameStateChangedHandler.
            if (_mode != null)
            {
                // Cache existing mode meta object
                existingMode = _mode.ModeInfo;

                // Deregister from bus and despawn if needed
                _mode.GameStateChanged -= GameStateChangedHandler;
                // The old mode is despawned for clients before it is destroyed locally.
                Despawn(_mode as GameEntity);
                (_mode as GameEntity).Destroy();
            }

            // Lookup entity instance template
            INetworkedEntity template = Engine.EntityTable.FindByName(info.Asset);
            // The three checks run before instantiation, so a bad template leaves the old mode
            // torn down and _mode still pointing at it.
            if (template == null)
                throw new InvalidOperationException(string.Format("Failed to find game mode template {0}", info.Asset));
            if (!(template is IGameMode))
                throw new InvalidOperationException(string.Format("Entity template {0} is not a game mode type", info.Asset));
            if(!(template is ILogicalEntity))
                throw new InvalidOperationException(string.Format("Entity template {0} does not implement ILogicalEntity", info.Asset));

            // Instantiate mode entity
            var result = Engine.Instantiate(template as GameEntity);
            (result as ILogicalEntity).InitEntity(this);
            // Same instantiate, init, enable order as the generic Instantiate, done by hand
            // because the template is typed as INetworkedEntity.
            result.Enabled = true;

            // Register mode entity to be spawned
            // Will be networked to clients and ticked by core
            Spawn(result);

            // Cache as game mode controller
            _mode = result as IGameMode;
            // Reads the map's ID, so this throws if no map has been loaded yet.
            _mode.MapID = _currentMap.ID;

            // Store meta-object
            _mode.ModeInfo = info;

            // Subscribe to events
            _mode.GameStateChanged += GameStateChangedHandler;

            // Notify players of team change
            if (!_isCustom && info != existingMode)
            {
                // First notify our players that their team is changing
                for (int i = 0; i < Players.Count; ++i)
                    Players[i].Team = GameTeam.None;
                // Every player is first set to no team, then each is re-added so the new mode
                // assigns teams from scratch; custom games and a re-init with the same meta object
                // keep current teams.
                for (int i = 0; i < Players.Count; ++i)
                    _mode.OnPlayerAdded(Players[i]);
            }
        }

        /// <summary>
        /// Captures the current playlist, mode meta object and map; called when the state turns
        /// GameOver, and it throws if no mode is set.
        /// </summary>
        public void InitMapVoting()
        {
            _votingController = new MapVotingController(this, _playlist, _mode.ModeInfo, _currentMap);
        }

        /// <summary>
        /// Delegates to the mode; with no mode it logs a warning and returns null, which CreatePawn
        /// tolerates by leaving the pawn where it was instantiated.
        /// </summary>
        public PlayerSpawnAnchor GetSpawnPoint(BasePlayerController player)
        {
            if (_mode != null)
                return _mode.GetSpawnPoint(player);

            Engine.Logger.LogWarning("No game mode registered");
            return null;
        }

        /// <summary>
        /// Resolves the spawn point for the entity's owner.
        /// </summary>
        public PlayerSpawnAnchor GetSpawnPoint(IOwnableEntity entity)
        {
            return GetSpawnPoint(entity.Owner);
        }

        /// <summary>
        /// Server-side death handling. Every death adds a death and drains perk charge. A kill by
        /// an enemy also scores the kill, the bounty and, in team modes, assists, savior and
        /// avenger awards, while a null instigator counts as suicide. Then the mode, medals and
        /// directives are told, and a Death message goes to all clients.
        /// </summary>
        public void NotifyPlayerDeath(PlayerDeathInfo info)
        {
            // The drain is PerkChargeAmount × 30 × 20, so 600 times the config amount; with an
            // amount of 0.5, 300 charge is removed.
            info.Victim.AddDeath();

            // Remove all perk charge on death
            info.Victim.RemovePerkCharge(
                this.Config.PerkChargeAmount
                * 30f // 30 frames per second for charge
                * 20f);

            if (info.Instigator != null)
            {
                // Teammate kills and self-kills fall through with no kill, awards or bounty, but
                // still reach the mode, medals and the Death message below.
                if (!info.Instigator.CompareTeam(info.Victim) && info.Instigator != info.Victim)
                {
                    if (info.Projectile != null)
                        info.Projectile.KillCount += 1;

                    // Add kill and grant perk charge
                    info.Instigator.AddKill();
                    // TryGetValue leaves weaponKills at 0 for a weapon not yet in the dictionary,
                    // so the first kill with a weapon stores 1.
                    info.Instigator.RoundWeaponKills.TryGetValue(info.WeaponInfo.ID, out int weaponKills);
                    info.Instigator.RoundWeaponKills[info.WeaponInfo.ID] = weaponKills + 1;
                    // With PerkChargeMultiplier 2 and XPBase 100, the killer gains 200 perk
                    // charge, and the Kill award below gives 100 points.
                    info.Instigator.AddPerkCharge(
                        this.Config.PerkChargeMultiplier
                        * this.Config.XPBase);

                    // Grant KILL award
                    // This will update score as well (needed for killcam display)
                    GiveAward(info.Instigator, info.Victim, AwardKillType.Kill, (int)this.Config.XPBase, info.WeaponInfo.ID);

                    // Record kill into player's kill list
                    info.Instigator.UpdateKillList(info.Victim);
                    // Both sides' histories are updated so later GetKills and GetVictims lookups
                    // see this kill.
                    info.Victim.UpdateRecentKillersList(info.Instigator);

                    // Check for bounty
                    if (info.Instigator.BountyTarget == info.Victim)
                    {
                        // Record bounty hunter's win of the bounty
                        RecordBountyComplete(info.Instigator);

                        // The Bounty message carries no payload and goes only to the hunter's
                        // client.
                        var response = Engine.ServerContext.BeginMessage((ushort)ServerMessageType.Bounty);
                        Engine.ServerContext.EndMessage(info.Instigator.OwnerClient, response, QoSChannel.Data);

                        info.Instigator.BountyTarget = null;
                    }

                    // Assist, savior and avenger awards are given only in team-based modes;
                    // free-for-all kills stop at the Kill award.
                    if (_mode != null && this._mode.IsTeamBased)
                    {
                        // Do damage assist award
                        _tempAssistCandidates.Clear();
                        // The shared scratch list is cleared before each use, since GetDamagers
                        // and GetVictims append to it.
                        info.Victim.GetDamagers(_tempAssistCandidates, AssistTimeThreshold);
                        for (int i = 0; i < _tempAssistCandidates.Count; ++i)
                        {
                            var p = _tempAssistCandidates[i];
                            if (p == info.Instigator) continue; // skip instigator (they get the kill)
                            p.AddAssist();
                            GiveAward(p, null, AwardKillType.Assist, (int)(this.Config.XPBase * 0.25f), info.WeaponInfo.ID);
                            DirectiveManager.OnAssist(this, p);
                        }

                        // Do savior award
                        _tempAssistCandidates.Clear();
                        // Players the victim damaged within the window are candidates for the
                        // killer's savior award.
                        info.Victim.GetVictims(_tempAssistCandidates, AssistTimeThreshold);
                        for (int i = 0; i < _tempAssistCandidates.Count; ++i)
                        {
                            if (_tempAssistCandidates[i] == info.Instigator) continue; // skip instigator (they get the kill)

                            // Check if player is less than 20% health
                            if (_tempAssistCandidates[i].ControlledEntity == null) continue;
                            if (!(_tempAssistCandidates[i].ControlledEntity is IDamageable)) continue;
                            var damageable = _tempAssistCandidates[i].ControlledEntity as IDamageable;
                            // Each rescued player at or below 20% health who is still alive earns
                            // the killer its own award: with XPBase 100 and two such teammates,
                            // the killer gets two Savior awards of 50.
                            if (damageable.HealthPercent <= 0.2f && damageable.IsAlive)
                            {
                                GiveAward(info.Instigator, null, AwardKillType.Savior, (int)(this.Config.XPBase * 0.5f), info.WeaponInfo.ID);
                            }
                        }

                        // Do avenger award
                        _tempKillList.Clear();
                        // Kills the victim made within the last 3 time units; each one, except a
                        // kill of the instigator, earns the instigator a separate Avenger award of
                        // XPBase × 0.25, e.g. two kills give two awards of 25.
                        info.Victim.GetKills(_tempKillList, 3f);
                        for (int i = 0; i < _tempKillList.Count; ++i)
                        {
                            var p = _tempKillList[i];
                            if (p.Victim.Get() == info.Instigator) continue; // skip any avenging that instigator has done
                            GiveAward(info.Instigator, null, AwardKillType.Avenger, (int)(this.Config.XPBase * 0.25f), info.WeaponInfo.ID);
                        }
                    }
                }
            } else {
                // Instigator is null; therefore suicide (by world entity)
                GiveAward(info.Victim, info.Victim, AwardKillType.Suicide, 0, -1);
                // The suicide award carries 0 points and weapon ID -1, so only the event and
                // message record it.
                info.Victim.AddSuicide();
            }

            // The mode, the medal manager and the directives run after scoring, so they see the
            // updated kills, score and kill streak.
            if (_mode != null)
                _mode.OnPlayerDied(info);

            if (_medalManager != null)
                _medalManager.OnPlayerDied(info);

            DirectiveManager.OnPlayerDied(this, info);

            // Network player death
            var msgResponse = Engine.ServerContext.BeginMessage((ushort)ServerMessageType.Death);
            // Death message layout: victim ID, weapon ID (0 when none), projectile flag and
            // network ID, offset X and Y at 0.01 precision, killer flag and, if set, killer ID and
            // kill streak.
            msgResponse.WriteUInt16(info.Victim.PlayerID);

            // Write weapon ID
            if (info.WeaponInfo != null)
                msgResponse.WriteInt32(info.WeaponInfo.ID);
            else
                msgResponse.WriteInt32(0);

            // Write projectile (killer) network ID
            if (info.Projectile != null)
            {
                // Clients can use the flag and ID to find the projectile that made the kill.
                msgResponse.WriteBool(true);
                msgResponse.WriteUInt32(info.Projectile.NetworkID.Value);
            } else
                msgResponse.WriteBool(false);

            // Write projectile velocity
            var velVector = Vector2D.Zero;
            // The offset is projectile position minus victim pawn position, and it stays zero when
            // there is no projectile or the victim has no pawn.
            if(info.Projectile != null && info.Victim.ControlledEntity != null)
            {
                velVector = info.Projectile.Position - (info.Victim.ControlledEntity as IMoveableEntity).Position;
            }
            // Both parts are written at a precision of 0.01.
            msgResponse.WriteSingle(velVector.X, 0.01f);
            msgResponse.WriteSingle(velVector.Y, 0.01f);

            // Write killer
            msgResponse.WriteBool(info.Instigator != null);
            // The kill streak is sent as a ushort after the killer's ID.
            if(info.Instigator != null)
            {
                msgResponse.WriteUInt16(info.Instigator.PlayerID);
                msgResponse.WriteUInt16((ushort)info.Instigator.KillStreak);
            }

            // Broadcast to all clients, unlike the Bounty message, which goes only to the hunter.
            Engine.ServerContext.EndMessage(msgResponse, QoSChannel.Data);
        }

        public void DrawDebugOverlay()
        {
            lock(_debugDrawerLock)
                Engine.DrawDebugOverlay();
        }

        /// <summary>
        /// The strike crosses the arena toward the instigator's side. An instigator left of center
        /// gets a strike starting 5 units in from the right edge that moves with negative direction
        /// at angle 250. Otherwise it starts at x = 5 and moves with positive direction at angle
        /// -70.
        /// </summary>
        public void StartAirstrike(BasePlayerController instigator, int weaponID)
        {
            // Calculate Z-axis spawn position
            float zOffset = this.GameArena.Bounds.Max.Y + 10f;

            // With no pawn there is no position to aim from, so nothing starts and nothing is
            // sent.
            if (instigator.ControlledEntity == null)
                return;

            // Create airstrike parameters
            int missileCount = (int)(this.GameArena.Bounds.Max.X / 3f);
            float directionLeftRight = 1f;
            float missileAngle = -70f;
            var airstrikeStart = new Vector2D(5f, zOffset); // init on the left side
            // Compares the pawn's X with the arena center to pick the side; the height is Max.Y +
            // 10, above the arena's top bound.
            if (((IMoveableEntity)instigator.ControlledEntity).Position.X < GameArena.Bounds.Center.X) // aim left, start right
            {
                directionLeftRight = -1;
                missileAngle = 250f;
                airstrikeStart.X = GameArena.Bounds.Max.X - 5f; // init on the right side
            }

            // An unknown weapon ID logs an error and returns before any controller is created or
            // message sent.
            var weaponInfo = _data.GetWeapon(weaponID);

            if (weaponInfo == null)
            {
                Engine.Logger.LogError("Attempted to start airstrike with invalid weapon ID: " + weaponID);
                return;
            }

            // Build strike controller
            var strike = new AirstrikeController(instigator, this, weaponInfo, missileCount, 0.35f, 3.0f * directionLeftRight, airstrikeStart, missileAngle);

            // Start the strike
            _runningAirstrikes.Add(strike);

            // Send start to clients
            var msg = Engine.ServerContext.BeginMessage((ushort)ServerMessageType.StartStrike);
            // Clients learn only who called the strike; the controller itself runs on the server
            // through Tick.
            msg.WriteUInt16(instigator.PlayerID);
            Engine.ServerContext.EndMessage(msg, QoSChannel.Reliable);
        }

        /// <summary>
        /// Reads through the storage service and, on a Responded status, hands the bytes to
        /// LoadSceneFromRaw; any other status is logged.
        /// </summary>
        private void LoadSceneFromFile(string filename)
        {
            byte[] rawData;
            // The raw bytes are kept so ReloadScene can rebuild the scene without touching
            // storage.
            var storageResponse = _storageService.ReadBytes(out rawData, LocationDirectory.Application, filename);
            if (storageResponse.Code == StatusCode.Responded)
            {
                LoadSceneFromRaw(rawData);
            } else {
                Engine.Logger.LogError("Unable to load scene: {0}", storageResponse);
            }
        }

        private void LoadSceneFromRaw(byte[] data)
        {
            // Cached before the arena parses the bytes, so ReloadScene replays whatever was last
            // loaded, including a scene that failed to load.
            _lastSceneRawData = data;
            _arena.LoadScene(data);
        }

        /// <summary>
        /// Rebuilds the arena from the cached bytes of the last loaded map.
        /// </summary>
        public void ReloadScene()
        {
            this.LoadSceneFromRaw(_lastSceneRawData);
        }

        /// <summary>
        /// Convenience method which wraps the default Instantiate method
        /// to provide an automatic cast to the entity type.
        /// </summary>
        public T Instantiate<T>(T source) where T : GameEntity, ILogicalEntity
        {
            // A null template, for example from a failed name lookup in the overload below, throws
            // ArgumentNullException here rather than later.
            if (source == null)
                throw new ArgumentNullException("source", "Tried to instantiate null entity");

            var result = Engine.Instantiate(source);
            result.InitEntity(this);
            result.Enabled = true;
            return result;
        }

        /// <summary>
        /// Wraps the Instantiate method to provide looking up of the template object by it's name.
        /// </summary>
        public T Instantiate<T>(string name) where T : GameEntity, ILogicalEntity
        {
            // A name with no template passes null on, which the overload above rejects.
            T entity = Engine.EntityTable.FindByName<T>(name);
            return Instantiate(entity);
        }

        /// <summary>
        /// Unlike Instantiate, this registers an existing object with the engine, and it
        /// initializes it only when it is an ILogicalEntity.
        /// </summary>
        public void Register(GameEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity", "Tried to register null entity");

            // The engine registration comes before InitEntity, so the entity is known to the
            // engine while it initializes.
            Engine.Register(entity);
            if (entity is ILogicalEntity)
                (entity as ILogicalEntity).InitEntity(this);
            entity.Enabled = true;
        }

        /// <summary>
        /// Colliders listed here are what CheckHitscan and CheckHitscanAll test; the arena's own
        /// geometry is raycast separately by ProjectileScan.
        /// </summary>
        public void RegisterCollider(ICollider collider)
        {
            _dynamicColliders.Add(collider);
        }

        /// <summary>
        /// List.Remove drops the first matching entry only, so a collider registered twice needs
        /// two calls.
        /// </summary>
        public void UnregisterCollider(ICollider collider)
        {
            _dynamicColliders.Remove(collider);
        }

        /// <summary>
        /// Network-spawns an entity.
        /// </summary>
        /// <remarks>Requests that the server spawn the entity.</remarks>
        public void Spawn(GameEntity entity)
        {
            // Spawning goes through the server context, which replicates the entity to clients.
            if (Engine.ContextType != GameContext.Server)
                throw new InvalidOperationException("Cannot network spawn entities on client");

            Engine.ServerContext.Spawn(entity);
        }

        /// <summary>
        /// Network-despawns an entity.
        /// </summary>
        /// <remarks>Requests that the server despawn the entity.</remarks>
        public void Despawn(GameEntity entity)
        {
            // Despawning goes through the server context, which removes the entity from clients.
            if (Engine.ContextType != GameContext.Server)
                throw new InvalidOperationException("Cannot network despawn entities on client");

            Engine.ServerContext.Despawn(entity);
        }

        /// <summary>
        /// Clears each player's recorded result but leaves BountyTarget and any scheduled bounty as
        /// they are.
        /// </summary>
        public void ClearAllBounties()
        {
            for(int i = 0; i < this.Players.Count; ++i)
            {
                this.Players[i].BountyResult = null;
            }
        }

        /// <summary>
        /// Stores a lost result with the reason; LoseBounty adds the client message and clears the
        /// target.
        /// </summary>
        public void RecordBountyLoss(BasePlayerController player, BountyLostStatus reason)
        {
            BountyResult result = new BountyResult()
            {
                UserID = player.UserID,
                WonBounty = false,
                LostStatus = reason
            };
            player.BountyResult = result;
        }

        /// <summary>
        /// Stores a won result; NotifyPlayerDeath calls it when a hunter kills its target.
        /// </summary>
        public void RecordBountyComplete(BasePlayerController player)
        {
            BountyResult result = new BountyResult()
            {
                UserID = player.UserID,
                WonBounty = true
            };
            player.BountyResult = result;
        }

        /// <summary>
        /// A player whose data holds a bounty waits for it until the bounty's time (seconds since the epoch).
        /// </summary>
        public void ScheduleBounty(BasePlayerController player, ServerUserData userData)
        {
            // Users without a bounty in their data are left untouched, so their waiting flag keeps
            // its previous value.
            if (!userData.HasBounty)
                return;

            player.BountyRarity = userData.BountyRarity;
            player.WaitingToAssignBounty = true;
            // Converts wall-clock epoch seconds to network time: a bounty due 100 seconds from now
            // is scheduled at NetworkTime + 100, and one already past is clamped to now.
            player.BountyScheduledTime = Engine.NetworkTime + Math.Max(0L, userData.BountyTime - DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }

        /// <summary>
        /// Gives the player a random enemy with a living pawn, if there is one, as its bounty target until the bounty expires.
        /// </summary>
        private void AssignBounty(BasePlayerController player)
        {
            // Candidates are other players, on another team, whose pawn is damageable and alive.
            var targets = new List<BasePlayerController>();
            for (int i = 0; i < _playerList.Count; ++i)
            {
                var damageable = _playerList[i].ControlledEntity as IDamageable;
                if (_playerList[i] != player && !player.CompareTeam(_playerList[i]) && damageable != null && damageable.IsAlive)
                    targets.Add(_playerList[i]);
            }
            // With no candidate the player stays waiting, so TickBounties tries again on each
            // later tick.
            if (targets.Count == 0)
                return;

            // Clearing the flag before picking stops TickBounties from assigning a second bounty.
            player.WaitingToAssignBounty = false;
            player.BountyTarget = targets[_rand.Next(targets.Count)];
            // The hunter has BountyDuration, 60, after the assignment to make the kill.
            player.BountyTargetExpireTime = Engine.NetworkTime + BountyDuration;

            var response = Engine.ServerContext.BeginMessage(MsgType.MsgBountyAvailable);
            response.WriteUInt16(player.BountyTarget.PlayerID);
            // The client gets the target's ID, the rarity and the absolute expiry in network time.
            response.WriteVarInt32(player.BountyRarity);
            response.WriteDouble(player.BountyTargetExpireTime);
            Engine.ServerContext.EndMessage(player.OwnerClient, response, QoSChannel.Data);
        }

        /// <summary>
        /// Records the loss of the player's bounty and tells the player why it was lost.
        /// </summary>
        private void LoseBounty(BasePlayerController player, BountyLostStatus reason)
        {
            RecordBountyLoss(player, reason);

            var response = Engine.ServerContext.BeginMessage(MsgType.MsgBountyLost);
            // The reason is written in a single bit, so the client receives only its lowest bit.
            response.WriteBits((uint)reason, 1);
            Engine.ServerContext.EndMessage(player.OwnerClient, response, QoSChannel.Data);

            player.BountyTarget = null;
        }

        /// <summary>
        /// A waiting player gets its bounty once it is due and the round is played; a bounty not won in time is lost.
        /// </summary>
        private void TickBounties()
        {
            // A waiting player is assigned once due and the mode is in progress; otherwise a
            // player with a target loses it once the expiry passes.
            for (int i = 0; i < _playerList.Count; ++i)
            {
                var player = _playerList[i];
                // The else branch means a waiting player is not checked for expiry in the same
                // pass.
                if (player.WaitingToAssignBounty && Engine.NetworkTime >= player.BountyScheduledTime && _mode != null && _mode.State.IsInProgress())
                    AssignBounty(player);
                else if (player.BountyTarget != null && Engine.NetworkTime >= player.BountyTargetExpireTime)
                    LoseBounty(player, BountyLostStatus.BountyExpired);
            }
        }

        /// <summary>
        /// Points are added before anything else, so players without an owner client, which return
        /// early, still score but trigger no event or message.
        /// </summary>
        public void GiveAward(BasePlayerController player, BasePlayerController affectedPlayer, AwardKillType award, int points, int weaponID)
        {
            player.Score += points;

            if (Engine.ContextType != GameContext.Server)
                throw new InvalidOperationException();

            // Players with no owner client get no event and no message.
            if (player.OwnerClient == null)
                return; // Ignore AI players

            // Convert score rewarding to game event
            ScoreActionType actionType = ScoreActionType.None;
            // Suicide and any award not listed map to ScoreActionType.None; sentry and drone kills
            // both map to RobotKill.
            switch(award)
            {
                case AwardKillType.Kill:
                    actionType = ScoreActionType.Kill;
                    break;
                case AwardKillType.Assist:
                    actionType = ScoreActionType.Assist;
                    break;
                case AwardKillType.Avenger:
                    actionType = ScoreActionType.Avenger;
                    break;
                case AwardKillType.Savior:
                    actionType = ScoreActionType.Savior;
                    break;
                case AwardKillType.SentryDestroyed:
                case AwardKillType.DroneDestroyed:
                    actionType = ScoreActionType.RobotKill;
                    break;
            }

            // Broadcast
            if (OnScoreAwarded != null)
                OnScoreAwarded(player, affectedPlayer, ScoreType.Action, actionType, weaponID);

            var response = Engine.ServerContext.BeginMessage((ushort)ServerMessageType.ScoreAward);
            response.WriteByte((byte)ScoreType.Action);
            response.WriteByte((byte)award);
            // Points are sent as a signed 16-bit varint; affectedPlayer goes as its ID, or -1 when
            // null.
            response.WriteVarInt16((short)points);
            response.WriteInt16((affectedPlayer != null) ? (short)affectedPlayer.PlayerID : (short)-1);
            Engine.ServerContext.EndMessage(player.OwnerClient, response, QoSChannel.Reliable);
        }

        /// <summary>
        /// Server-only; an unknown medal is logged and ignored. Otherwise the event fires, then
        /// score and medal counts change; bots stop before the directive and message.
        /// </summary>
        public void GiveMedal(BasePlayerController player, AwardMedalType medal)
        {
            if (Engine.ContextType != GameContext.Server)
                throw new InvalidOperationException();

            // Resolve medal meta-object
            Medal medalMeta = this.GameData.GetMedal((int)medal);
            // Returns before touching score, so an unknown medal leaves the player unchanged.
            if (medalMeta == null)
            {
                Engine.Logger.LogError(string.Format("Medal type not found or invalid ID: {0}", medal));
                return;
            }

            // Call local event handlers
            if (OnScoreAwarded != null)
                OnScoreAwarded(player, null, ScoreType.Medal, ScoreActionType.None, (int)medal);

            // Add points to player
            // Compute award points
            int points = (int)(medalMeta.XPMultiplier * this.Config.XPBase);
            // Points are XPMultiplier × XPBase, truncated: 1.5 × 100 gives 150.
            player.Score += points;
            player.MedalsEarned++;
            // A medal not yet earned this round reads 0 and is stored as 1.
            player.RoundMedals.TryGetValue((int)medal, out int earned);
            player.RoundMedals[(int)medal] = earned + 1;

            // Bots keep the score and medal counts but get no directive or message.
            if (player.OwnerClient == null)
                return; // Ignore AI players

            // Fire off message to players for the award
            DirectiveManager.OnMedalGiven(this, player, medal);
            var response = Engine.ServerContext.BeginMessage((ushort)ServerMessageType.ScoreAward);
            response.WriteByte((byte)ScoreType.Medal);
            response.WriteByte((byte)medal);
            response.WriteVarInt16((short)points);
            Engine.ServerContext.EndMessage(player.OwnerClient, response, QoSChannel.Reliable);
        }

        /// <summary>
        /// Gives the new player the current _nextPlayerID and then advances it. The ushort wraps
        /// from 65535 to 0, and the loop then skips IDs held by registered players, so the next
        /// call starts from a free one. The player is not registered here.
        /// </summary>
        public T CreatePlayer<T>(T template, string name, int avatarID, int userID, GameTeam preferredTeam, IServerClient owner = null) where T : BasePlayerController
        {
            // Create player instance
            var instance = this.Instantiate(template);

            // Init player controller
            instance.InitPlayer(name, _nextPlayerID++, avatarID, userID, preferredTeam, owner);

            // Handle wrap-around
            while (this.FindPlayerByID(_nextPlayerID) != null)
                ++_nextPlayerID;

            return instance;
        }

        /// <summary>
        /// Order: instantiate the PlayerCharacter template, place it, step down, set the owner,
        /// network-spawn, apply the loadout, then hand control to the player. Spawn makes this
        /// server-only.
        /// </summary>
        public IPlayableEntity CreatePawn(BasePlayerController player)
        {
            // Create pawn instance
            var pawn = this.Instantiate(Engine.EntityTable.FindByName<CharacterEntity>("PlayerCharacter"));

            // Teleport player to a location
            PlayerSpawnAnchor spawnPoint = GetSpawnPoint(player);
            // Without a spawn point, the pawn keeps the position from instantiation and the facing
            // is left as is.
            if(spawnPoint != null)
            {
                pawn.SetPosition(spawnPoint.Position);
                // Spawn points in the left half face angle 0 and the rest face 180; with Max.X
                // 100, a point at X 50 faces 0.
                pawn.Angle = spawnPoint.Position.X <= (GameArena.Bounds.Max.X / 2f) ? 0f : 180f;
            }

            // Give pawn slight downward impulse to snap to ground
            pawn.StepDown();

            // Assign to player
            pawn.SetOwner(player);

            // Network spawn pawn
            // Requests clients generate an accompanying object on the clients,
            // depending on the 'base type' of the entity model
            // 'Base type' being the first base class that implements INetworkedEntity
            Spawn(pawn);

            // Assign loadout based on player's loadout
            pawn.SetLoadout(player.ActiveLoadout);

            // Ensure state is correct after network spawn
            // This is needed because the spawning process can happen
            // asynchronously without the entity being in a valid state yet.
            if (pawn.Owner == null)
            {
                // The owner is checked after the network spawn, which can leave the entity not yet
                // valid; only a warning is logged and control is still given.
                if (player == null)
                    Engine.Logger.LogWarning("Pawn owner is null!");
                else
                    Engine.Logger.LogWarning("Assigning pawn owner failed!");
            }

            // Give control to player
            player.Control(pawn);

            // The player now controls the pawn, so RespawnAll and AddBot can rely on
            // ControlledEntity being set.
            return pawn;
        }

        /// <summary>
        /// Gives a pawn to each player that has none, skipping players whose SelectedLoadoutIndex
        /// is -1.
        /// </summary>
        public void RespawnAll()
        {
            for (int i = 0; i < this.Players.Count; ++i)
            {
                if (this.Players[i].ControlledEntity != null)
                    continue;
                if (this.Players[i].SelectedLoadoutIndex == -1)
                    continue;
                this.CreatePawn(this.Players[i]);
            }
        }

        /// <summary>
        /// A bot player with a random avatar, perk and loadout, in the match at once when it is being played;
        /// null when the entity manifest has no bot.
        /// </summary>
        public BotPlayerController AddBot()
        {
            // Returns null when the template is missing. The bot gets user ID -1, no preferred
            // team and the name "Bot N" from a counter that only increases, e.g. "Bot 1", then
            // "Bot 2".
            var template = Engine.EntityTable.FindByName<BotPlayerController>(BotTemplate);
            if (template == null)
            {
                Engine.Logger?.LogWarning("No {0} entity template: the room has no bots", BotTemplate);
                return null;
            }
            // Avatar 0 is used when the data service lists no avatars.
            int avatarID = _data.Avatars.Count > 0 ? _data.Avatars[_rand.Next(_data.Avatars.Count)].ID : 0;
            BotPlayerController bot = CreatePlayer(template, "Bot " + _nextBotNumber++, avatarID, -1, GameTeam.None);
            if (_data.Perks.Count > 0)
                bot.EquippedPerk = _data.Perks[_rand.Next(_data.Perks.Count)];
            Weapon primary = RandomWeapon(true);
            Weapon secondary = RandomWeapon(false);
            // The loadout is added only when both a primary and a secondary weapon exist;
            // otherwise the bot has no loadouts.
            if (primary != null && secondary != null)
                bot.Loadouts.Add(new LoadoutInfo(primary, secondary));
            // The bot is spawned before its loadouts are broadcast and before it gets a pawn.
            Spawn(bot);
            SendLoadouts(bot);
            // A bot added outside gameplay gets no pawn now; it waits for the next respawn.
            if (_mode != null && _mode.State.IsGameplay())
                CreatePawn(bot);
            return bot;
        }

        /// <summary>A random primary or secondary weapon of the catalog, or null when it has none.</summary>
        public Weapon RandomWeapon(bool primary)
        {
            // Weapons with no WeaponType are never picked; IsPrimary chooses the primary or the
            // secondary pool.
            var candidates = new List<Weapon>();
            foreach (Weapon weapon in _data.Weapons)
            {
                if (weapon.WeaponType != null && weapon.WeaponType.IsPrimary == primary)
                    candidates.Add(weapon);
            }
            return candidates.Count == 0 ? null : candidates[_rand.Next(candidates.Count)];
        }

        /// <summary>
        /// Tells every client a player's loadouts (primary and secondary weapon of each).
        /// </summary>
        public void SendLoadouts(BasePlayerController player)
        {
            // Layout after the leading UInt16: player ID, loadout count as a varint, then primary
            // and secondary weapon IDs for each loadout.
            var writer = Engine.ServerContext.BeginMessage(MsgType.MsgPlayerLoadout);
            writer.WriteUInt16(1);
            writer.WriteUInt16(player.PlayerID);
            // Each loadout needs both weapons set, as their IDs are read here.
            writer.WriteVarInt16((short)player.Loadouts.Count);
            foreach (LoadoutInfo loadout in player.Loadouts)
            {
                writer.WriteInt32(loadout.PrimaryWeapon.ID);
                writer.WriteInt32(loadout.SecondaryWeapon.ID);
            }
            Engine.ServerContext.EndMessage(writer, QoSChannel.Reliable);
        }

        /// <summary>
        /// Takes a player out of the match: a bounty on it is lost, and its pawn, what it owns and the player go.
        /// </summary>
        public void RemovePlayer(BasePlayerController player)
        {
            // The leaving player's own bounty is recorded as lost without a message; hunters
            // targeting it below get LoseBounty, which also messages them.
            if (player.BountyTarget != null)
                RecordBountyLoss(player, BountyLostStatus.BountyLeft);
            for (int i = 0; i < _playerList.Count; ++i)
            {
                if (_playerList[i].BountyTarget == player)
                    LoseBounty(_playerList[i], BountyLostStatus.BountyLeft);
            }
            // Control ends before the pawn and owned entities are despawned, and the player is
            // unregistered before its own despawn and destroy.
            player.EndControl();
            RemoveAllOwnables(player);
            // Unregistering also clears the player's map vote and rebroadcasts the counts.
            UnregisterPlayer(player);
            Despawn(player);
            player.Destroy();
        }

        /// <summary>
        /// Ends every player's control first, then despawns and destroys each pawn from the end of
        /// the list.
        /// </summary>
        public void ClearAllPawns()
        {
            for(int i = 0; i < Players.Count; ++i)
            {
                Players[i].EndControl();
            }

            // Walking backwards keeps the indices valid if the pawn list shrinks as pawns are
            // destroyed.
            for(int i = Pawns.Count - 1; i >= 0; --i)
            {
                var entity = Pawns[i] as GameEntity;
                this.Despawn(entity); // initiate network despawn (requests removal from all clients)
                entity.Destroy();
            }
        }

        /// <summary>
        /// Despawns every ownable entity, walking from the end, and drops all running airstrikes.
        /// </summary>
        public void ClearAllOwnables()
        {
            for(int i = Engine.Entities.Count - 1; i >= 0; --i)
            {
                var entity = Engine.Entities[i];
                var ownable = entity as IOwnableEntity;
                if(ownable != null)
                {
                    // Entities whose network ID is 0 are left in place.
                    if (entity.NetworkID.Value != 0)
                    {
                        Despawn(entity);
                        entity.Destroy();
                    }
                }
            }

            _runningAirstrikes.Clear();
        }

        /// <summary>
        /// Same pass as ClearAllOwnables, limited to one owner, and it also drops airstrikes that
        /// owner started.
        /// </summary>
        public void RemoveAllOwnables(BasePlayerController owner)
        {
            for(int i = Engine.Entities.Count - 1; i >= 0; --i)
            {
                var entity = Engine.Entities[i];
                var ownable = entity as IOwnableEntity;
                if(ownable != null)
                {
                    if(entity.NetworkID.Value != 0)
                    {
                        if(ownable.Owner == owner)
                        {
                            Despawn(entity);
                            entity.Destroy();
                        }
                    }
                }
            }

            // Backwards iteration lets RemoveAt run without skipping the next strike.
            for(int i = _runningAirstrikes.Count - 1; i >= 0; --i)
            {
                if (_runningAirstrikes[i].Instigator == owner)
                    _runningAirstrikes.RemoveAt(i);
            }
        }

        /// <summary>
        /// An ID held by a different player throws; players are counted as humans by IsHuman, and
        /// the mode is told only on the server.
        /// </summary>
        public void RegisterPlayer(BasePlayerController player)
        {
            if (_playerMap.ContainsKey(player.PlayerID))
            {
                if (_playerMap[player.PlayerID] != player)
                    throw new InvalidOperationException("Attempted to register player with ID that belongs to another player!");
            }

            if (player.IsHuman)
                _humanPlayerCount++;

            // Map and list are both updated, so FindPlayerByID and Players stay consistent.
            _playerMap.Add(player.PlayerID, player);
            _playerList.Add(player);

            // The mode learns of new players only on the server.
            if (_mode != null && Engine.ContextType == GameContext.Server)
                _mode.OnPlayerAdded(player);
        }

        /// <summary>
        /// Forwards to the mode; with no mode, the bot gets no tasks.
        /// </summary>
        public void EnableAITasks(BotPlayerController player)
        {
            if (_mode != null)
                _mode.EnableAITasks(player);
        }

        /// <summary>
        /// Pawns listed here form the Pawns list that ClearAllPawns despawns.
        /// </summary>
        public void RegisterPawn(IPlayableEntity pawn)
        {
            _pawnList.Add(pawn);
        }

        /// <summary>
        /// Removes the player from lookup and list, updates the human count, tells the mode on the
        /// server, and clears its map vote.
        /// </summary>
        public void UnregisterPlayer(BasePlayerController player)
        {
            _playerMap.Remove(player.PlayerID);
            _playerList.Remove(player);

            if (player.IsHuman)
                _humanPlayerCount--;

            if (_mode != null && Engine.ContextType == GameContext.Server)
                _mode.OnPlayerRemoved(player);

            // With voting open, the departed player's vote is removed and the new counts go to all
            // clients.
            if(_votingController != null)
            {
                _votingController.ClearVote(player.PlayerID);
                BroadcastUpdatedVotes();
            }
        }

        public void UnregisterPawn(IPlayableEntity pawn)
        {
            _pawnList.Remove(pawn);
        }

        /// <summary>
        /// Returns null for an unknown ID instead of throwing.
        /// </summary>
        public BasePlayerController FindPlayerByID(ushort id)
        {
            // Locks the map itself while reading.
            lock (_playerMap)
            {
                BasePlayerController result = null;
                _playerMap.TryGetValue(id, out result);
                return result;
            }
        }

        /// <summary>
        /// Set on the client; LocalPlayer and HandleMsgPlayerDamage compare against this ID.
        /// </summary>
        public void SetLocalPlayer(ushort id)
        {
            _localPlayerID = id;
        }

        /// <summary>
        /// After this, LocalPlayer is null and HandleMsgPlayerDamage ignores every message that has
        /// an instigator.
        /// </summary>
        public void ClearLocalPlayer()
        {
            _localPlayerID = null;
        }

        /// <summary>
        /// Retrieves any entities in the engine cast to the given type.
        /// </summary>
        public void GetEntitiesOfType<T>(List<T> outList) where T : class
        {
            // Appends to outList without clearing it, matching by runtime type, so subclasses and
            // implementers of T are included.
            for (int i = 0; i < Engine.Entities.Count; ++i)
            {
                // Null slots are logged with their index and skipped rather than stopping the
                // scan.
                if (Engine.Entities[i] == null)
                {
                    Engine.Logger.LogError("Engine entity table has a null entity! " + i);
                    continue;
                }

                // The check uses the entity's runtime type, so the as cast that follows cannot
                // return null.
                if (typeof(T).IsAssignableFrom(Engine.Entities[i].GetType()))
                    outList.Add(Engine.Entities[i] as T);
            }
        }

        /// <summary>
        /// Retrieves any entities in the engine cast to the given types.
        /// </summary>
        public void GetEntitiesOfType<T1, T2>(List<T1> outList)
            where T1 : class
            where T2 : class
        {
            // Entities must be assignable to both T1 and T2; they are added as T1.
            for (int i = 0; i < Engine.Entities.Count; ++i)
            {
                if (typeof(T1).IsAssignableFrom(Engine.Entities[i].GetType()) && typeof(T2).IsAssignableFrom(Engine.Entities[i].GetType()))
                    outList.Add(Engine.Entities[i] as T1);
            }
        }

        /// <summary>
        /// Filters the registered dynamic colliders and sweeps a circle of the given radius from
        /// start to end against them. Returns false with a default hit when nothing is registered.
        /// </summary>
        public bool CheckHitscan(Vector2D start, Vector2D end, float radius, bool ignoreInside, out RayHit2D hit, Predicate<ICollider> filter)
        {
            hit = new RayHit2D();
            // With no colliders, the sweep is skipped and hit keeps its default value.
            if (_dynamicColliders.Count == 0)
                return false;

            _tempHitscanCandidates.Clear();
            for (int i = 0; i < _dynamicColliders.Count; ++i)
            {
                var ent = _dynamicColliders[i];
                if (ent == null)
                    continue;
                // ignoreInside drops colliders that already contain the start point, such as the
                // shooter's own body.
                if (ignoreInside && ent.ContainsPoint(start))
                    continue;
                // The filter runs after the null and inside checks and is never given a null
                // collider.
                if (!filter(ent))
                    continue;
                _tempHitscanCandidates.Add(ent);
            }

            // The candidate list is a shared field, so this method is not reentrant.
            var result = CollisionUtils.SweepCircleCollisionSet(
                ref start, ref end, radius, -1, _tempHitscanCandidates, out hit);

            return result;
        }

        /// <summary>
        /// Same filtering as CheckHitscan, but every hit along the sweep is appended to outHitList.
        /// </summary>
        public void CheckHitscanAll(Vector2D start, Vector2D end, float radius, bool ignoreInside, List<RayHit2D> outHitList, Predicate<ICollider> filter)
        {
            if (_dynamicColliders.Count == 0)
                return;

            _tempHitscanCandidates.Clear();
            for (int i = 0; i < _dynamicColliders.Count; ++i)
            {
                var ent = _dynamicColliders[i];
                if (ent == null)
                    continue;
                if (ignoreInside && ent.ContainsPoint(start))
                    continue;
                if (!filter(ent))
                    continue;
                _tempHitscanCandidates.Add(_dynamicColliders[i]);
            }

            CollisionUtils.SweepCircleCollisionSetAll(ref start, ref end, radius, -1, _tempHitscanCandidates, outHitList);
        }

        /// <summary>
        /// Converting the method group once keeps ProjectileScan from allocating a new delegate on
        /// each call.
        /// </summary>
        private static Predicate<ICollider> _cachedHitscanFilter = PlayerHitscanFilter;
        /// <summary>
        /// Raycasts the arena and sweeps the living, damageable dynamic colliders with radius 0,
        /// then reports whichever hit is nearer.
        /// </summary>
        public bool ProjectileScan(Vector2D start, Vector2D end, out RayHit2D hit)
        {
            hit = new RayHit2D();

            // Scan world and dynamic geometry
            RayHit2D arenaHit;
            var arenaResult = GameArena.Raycast(ref start, ref end, -65537, out arenaHit); // mask = all except capture zone

            RayHit2D playerHit;
            // Colliders that contain the start point are ignored, so a scan that starts inside a
            // body does not hit it.
            var playerResult = CheckHitscan(start, end, 0, true, out playerHit, _cachedHitscanFilter);

            if (!arenaResult && !playerResult)
                return false;

            if (arenaResult && playerResult)
            {
                // The strict comparison favors the player hit on a tie: arena 4.0 against player
                // 4.0 returns the player hit, and arena 3.9 returns the arena hit.
                hit = arenaHit.Distance < playerHit.Distance ? arenaHit : playerHit;
            }
            else if (arenaResult)
            {
                hit = arenaHit;
            }
            else if (playerResult)
            {
                hit = playerHit;
            }

            return true;
        }

        /// <summary>
        /// Accepts only damageable colliders that are alive and can take damage.
        /// </summary>
        public static bool PlayerHitscanFilter(ICollider collider)
        {
            if (!(collider is IDamageable))
                return false;

            var damageable = collider as IDamageable;
            if (!damageable.IsAlive || !damageable.CanTakeDamage)
                return false;

            return true;
        }

        /// <summary>
        /// Projectiles listed here form the Projectiles list.
        /// </summary>
        public void RegisterProjectile(ProjectileEntity projectile)
        {
            _projectiles.Add(projectile);
        }

        public void UnregisterProjectile(ProjectileEntity projectile)
        {
            _projectiles.Remove(projectile);
        }

        /// <summary>
        /// The dictionaries are keyed by a byte shot sequence. A predicted shot is dropped when the
        /// real one has already arrived. Otherwise it is stored for ReplacePredictedProjectile to
        /// swap out, and a sequence still stored makes Add throw.
        /// </summary>
        public void RegisterPredictedProjectile(ProjectileEntity projectile)
        {
            // If the real projectile was received before we got a change to register and instance the predicted projectile
            // Skip registering the predicted projectile as we have the real copy for this tick.
            if (_realProjectiles.ContainsKey(projectile.ShotSequence))
            {
                projectile.Destroy();
                projectile.Dispose();
                return;
            }

            // The event fires only after the projectile is stored, so handlers can rely on the
            // sequence being registered.
            _localProjectiles.Add(projectile.ShotSequence, projectile);

            if (OnPredictedProjectileCreated != null)
                OnPredictedProjectileCreated(projectile);
        }

        /// <summary>
        /// Unknown sequences are ignored; otherwise the destroyed event fires before the entry is
        /// removed and the projectile destroyed and disposed.
        /// </summary>
        public void RemovePredictedProjectile(byte shotSequence)
        {
            if (!_localProjectiles.TryGetValue(shotSequence, out var updateProjectile))
                return;

            if(OnPredictedProjectileDestroyed != null)
                OnPredictedProjectileDestroyed(updateProjectile);

            // Removing the entry frees the sequence for the next predicted shot.
            _localProjectiles.Remove(shotSequence);
            updateProjectile.Destroy();
            updateProjectile.Dispose();
        }

        /// <summary>
        /// Frees a sequence in _realProjectiles so ReplacePredictedProjectile can record that
        /// sequence again.
        /// </summary>
        public void RemoveRealProjectile(byte shotSequence)
        {
            if(_realProjectiles.ContainsKey(shotSequence))
                _realProjectiles.Remove(shotSequence);
        }

        /// <summary>
        /// The real projectile is recorded first, so a predicted shot that registers later is
        /// discarded. Returns false when no prediction exists, and otherwise the result of copying
        /// from the predicted copy, which is then destroyed.
        /// </summary>
        public bool ReplacePredictedProjectile(ProjectileEntity newProjectile)
        {
            // store as the real projectile, to prevent duplicates
            _realProjectiles.Add(newProjectile.ShotSequence, newProjectile);

            // Without a matching prediction there is nothing to copy, and the real projectile
            // stays recorded.
            if (!_localProjectiles.TryGetValue(newProjectile.ShotSequence, out var predictedProjectile))
                return false;

            // Copy controller of the predicted projectile
            var result = newProjectile.CopyPredictedProjectile(predictedProjectile);

            // Notify
            if (OnPredictedProjectileReplaced != null)
                OnPredictedProjectileReplaced(predictedProjectile, newProjectile);

            _localProjectiles.Remove(newProjectile.ShotSequence);
            predictedProjectile.Destroy();
            predictedProjectile.Dispose();

            return result;
        }

        /// <summary>
        /// Linear interpolation by a uniform draw: min 2, max 6 and a draw of 0.25 give 3.
        /// </summary>
        public double RandomRange(double min, double max)
        {
            return MathUtils.Lerp(min, max, _rand.NextDouble());
        }

        /// <summary>
        /// The rest of the reader is the input payload, handed as is to the pawn's
        /// ServerHandleInput.
        /// </summary>
        private void HandleMsgPlayerInput(IServerClient sender, DataReader reader)
        {
            ushort playerID = reader.ReadUInt16();
            var player = this.FindPlayerByID(playerID);

            // Verify origination
            if (player == null || player.OwnerClient != sender)
                return; // not their player!

            // Input for a player without a pawn is consumed and dropped.
            if (player.ControlledEntity != null)
                player.ControlledEntity.ServerHandleInput(reader);
        }

        /// <summary>
        /// Client-side handler that applies only pushes from damage the local player caused.
        /// Messages without an instigator, or with another instigator, return before the push
        /// fields are read.
        /// </summary>
        private void HandleMsgPlayerDamage(DataReader reader)
        {
            ushort victimID = reader.ReadVarUInt16();
            bool hasInstigator = reader.ReadBool();
            if (hasInstigator)
            {
                ushort instigatorID = reader.ReadUInt16();
                if (instigatorID != _localPlayerID)
                    return;

                // The weapon and projectile fields are read to move the reader past them, since
                // the push values follow in the same message.
                bool hasWeapon = reader.ReadBool();
                if (hasWeapon)
                {
                    ushort weaponID = reader.ReadUInt16();
                }

                // Read projectile velocity
                bool hasProjectile = reader.ReadBool();
                // Projectile fields are present only when the flag is set, so the flag decides how
                // many bytes come next.
                if(hasProjectile)
                {
                    uint projectileNetworkID = reader.ReadUInt32();
                    float posProjectileX = reader.ReadSingle(0.1f);
                    float posProjectileY = reader.ReadSingle(0.1f);
                }
                // Push components are read at a precision of 0.01.
                float pushX = reader.ReadSingle(0.01f);
                float pushY = reader.ReadSingle(0.01f);
                var push = new Vector2D(pushX, pushY);
                // A push whose squared length is no more than float.Epsilon is not applied.
                ushort pusherID = reader.ReadUInt16();
                // Apply velocity to victim player
                if(push.SquareMagnitude > float.Epsilon)
                {
                    var victimPlayer = this.FindPlayerByID(victimID);
                    if (victimPlayer == null) // ID mismatch?
                        return;

                    var victim = victimPlayer.ControlledEntity as CharacterEntity;
                    if (victim == null) // not their player!
                        return;

                    victim.StorePush(pusherID, push);
                }
            }
        }

        /// <summary>
        /// Ready flags count only in custom games during Skirmish.
        /// </summary>
        private void HandleMsgPlayerIsReadySet(IServerClient sender, DataReader reader)
        {
            if (_mode.State != GameState.Skirmish || !this.IsCustom)
                return; // only accept inputs during warmup

            // Can either be the host or anyone else when the lobby is full
            int senderUserID = (int)sender.ClientID;
            // A message from the host starts the match at once, and its ready flag is not read.
            bool shouldStart = (senderUserID == this.CustomGameHostUserID);
            if(!shouldStart)
            {
                int readyPlayers = 0;
                for (int i = 0, e = _playerList.Count; i < e; ++i)
                {
                    var player = _playerList[i];
                    // Each player owned by the sender takes a ready flag from the message; every
                    // player's flag is then counted.
                    if (player.OwnerClient == sender)
                    {
                        player.IsReady = reader.ReadBool();
                    }

                    if(player.IsReady)
                    {
                        readyPlayers++;
                    }
                }

                // The match starts when the ready count equals the playlist's MaxPlayers: with
                // MaxPlayers 4, the fourth ready player starts it, and three leave it waiting.
                shouldStart = (readyPlayers == _playlist.MaxPlayers);
            }

            if(shouldStart)
            {
                _mode.BeginStarting();
            }
        }

        /// <summary>
        /// Answered only at GameOver with a vote open; the reply is a choice count byte followed by
        /// map ID and mode ID for each choice.
        /// </summary>
        private void OnRequestMapVotes(IServerClient sender, DataReader reader)
        {
            if (_mode.State != GameState.GameOver || _votingController == null)
                return; // game state not in a state where returning vote choices is valid, ignore request

            // Write vote choices to response
            var response = Engine.ServerContext.BeginMessage((ushort)ServerMessageType.VoteResponse);
            // The choice count is sent as one byte.
            response.WriteByte((byte)(_votingController.VoteChoices.Count));
            for (int i = 0; i < _votingController.VoteChoices.Count; ++i)
            {
                response.WriteInt32(_votingController.VoteChoices[i].MapID);
                response.WriteInt32(_votingController.VoteChoices[i].ModeID);
            }

            // Send off to client
            Engine.ServerContext.EndMessage(sender, response, QoSChannel.Data);
        }

        /// <summary>
        /// Votes count only at GameOver; the map ID is read in the range -1 to 0xFFFF, and -1 or a
        /// closed vote leaves counts unchanged.
        /// </summary>
        private void OnMapVoted(IServerClient sender, DataReader reader)
        {
            if (_mode.State != GameState.GameOver)
                return; // game state not in a state where receiving vote choice is valid, ignore request

            // Cast our vote
            int mapID = reader.ReadInt32(-1, 0xFFFF);
            // The slot byte is passed to SetVote with the map ID.
            byte slot = reader.ReadByte();

            // Each accepted vote broadcasts the new counts to all clients.
            if(mapID >= 0 && _votingController != null)
            {
                _votingController.SetVote(mapID, slot);

                BroadcastUpdatedVotes();
            }
        }

        /// <summary>
        /// Entering GameOver opens the map vote; leaving GameOver for Skirmish or Starting loads
        /// the winning map and mode.
        /// </summary>
        private void GameStateChangedHandler(GameState prevState, GameState newState)
        {
            // Broadcast
            if (OnGameStateChanged != null)
                OnGameStateChanged(prevState, newState);

            // Subscribers were told first, so they see the state change before voting opens.
            if (newState == GameState.GameOver)
            {
                // Create map vote
                try
                {
                    InitMapVoting();
                    _votingController.CreateVoteChoices();
                } catch(Exception e)
                {
                    Engine.Logger.LogException("Failed to create map vote choices: {0}\n{1}", e.Message, e.StackTrace);
                    // On failure the controller is cleared, which makes the vote handlers and the
                    // map change below skip.
                    _votingController = null;
                }
            } else if (prevState == GameState.GameOver)
            {
                // Other states after GameOver keep the current map and mode.
                if (newState == GameState.Skirmish || newState == GameState.Starting)
                {
                    // Selected vote map
                    if (_votingController != null)
                    {
                        // The mode is torn down before LoadMap swaps the scene; InitGameMode then
                        // despawns and replaces it.
                        var selectedMap = _votingController.SelectHighestVote(); // break ties!

                        // Load new map
                        _mode.Teardown();
                        // LoadMap sets the old mode's MapID, and the new mode reads it again from
                        // _currentMap.
                        LoadMap(selectedMap.MapID);

                        // Build new game mode
                        InitGameMode(_data.GetGameMode(selectedMap.ModeID));
                    }
                }
            }
        }

        /// <summary>
        /// Server console command; FindPlayerByID returning null for an unknown ID makes it a
        /// no-op.
        /// </summary>
        [Command("sv_airstrike", CommandContext.Server)]
        public void CmdDoAirstrike(ushort playerID, int weaponID)
        {
            var player = FindPlayerByID(playerID);
            if (player == null)
                return;
            StartAirstrike(player, weaponID);
        }

        /// <summary>
        /// Overwrites the value in the loaded room config, which every later read of that config
        /// sees.
        /// </summary>
        [Command("sv_force_scale", CommandContext.Server)]
        public void CmdSetPlayerForceScale(float scale)
        {
            Config.PlayerForceScale = scale;
        }

        /// <summary>
        /// The override is set even when the ID is unknown, and then it refers to no player.
        /// </summary>
        [Command("sv_bot_target", CommandContext.Server)]
        public void CmdBotTarget(ushort playerID)
        {
            var player = FindPlayerByID(playerID);
            _cheatSettings.BotTargetOverride = new GameEntityReference<BasePlayerController>(player);
        }

        /// <summary>
        /// God mode and quad damage are stored on the player, not the pawn, and last through
        /// respawns as long as the player does.
        /// </summary>
        [Command("sv_god", CommandContext.Server)]
        public void CmdGod(ushort playerID, bool enabled)
        {
            var player = FindPlayerByID(playerID);
            if (player != null)
                player.GodMode = enabled;
        }

        [Command("sv_quad_dmg", CommandContext.Server)]
        public void CmdQuadDamage(ushort playerID, bool enabled)
        {
            var player = FindPlayerByID(playerID);
            if (player != null)
                player.QuadDamage = enabled;
        }

        /// <summary>
        /// The amount is added both as score and as perk charge: 50 gives 50 of each.
        /// </summary>
        [Command("sv_give_xp", CommandContext.Server)]
        public void CmdGiveXP(ushort playerID, int score)
        {
            var player = FindPlayerByID(playerID);
            if(player != null)
            {
                player.Score += score;
                player.AddPerkCharge(score);
            }
        }

        /// <summary>
        /// Sends 9999 damage with no instigator, so the death takes the suicide path in
        /// NotifyPlayerDeath.
        /// </summary>
        [Command("sv_kill", CommandContext.Server)]
        public void CmdKill(ushort playerID)
        {
            var pawn = FindPlayerByID(playerID)?.ControlledEntity as CharacterEntity;
            if (pawn != null)
                pawn.ReceiveMessage(new DamageMessage(9999, 0f, 0f, false, null, null, null, Vector2D.Zero));
        }

        /// <summary>
        /// Adds PerkChargeMax to the current charge.
        /// </summary>
        [Command("sv_max_perk_charge", CommandContext.Server)]
        public void CmdMaxPerkCharge(ushort playerID)
        {
            var player = FindPlayerByID(playerID);
            if (player != null)
                player.AddPerkCharge(Config.PerkChargeMax);
        }

        /// <summary>
        /// The weapon goes into the primary or secondary slot by its type's IsPrimary; weapons
        /// without a type are rejected with a warning.
        /// </summary>
        [Command("sv_give_weapon", CommandContext.Server)]
        public void CmdGiveWeapon(ushort playerID, int weaponID)
        {
            var weapon = _data.GetWeapon(weaponID);
            if (weapon?.WeaponType == null)
            {
                Engine.Logger?.LogWarning("Could not find weapon ID: {0}", weaponID);
                return;
            }

            var pawn = FindPlayerByID(playerID)?.ControlledEntity as CharacterEntity;
            if (pawn != null)
                pawn.SetWeapon(weapon, weapon.WeaponType.IsPrimary);
        }

        /// <summary>
        /// The perk ID is checked against the data service and then cast to PerkType.
        /// </summary>
        [Command("sv_change_perk", CommandContext.Server)]
        public void CmdChangePerk(ushort playerID, int perkID)
        {
            if (_data.GetPerk(perkID) == null)
            {
                Engine.Logger?.LogWarning("Could not find perk ID: {0}", perkID);
                return;
            }

            var player = FindPlayerByID(playerID);
            if (player != null)
                player.ChangePerk((PerkType)perkID);
        }

        /// <summary>
        /// Flips the flag on every pawn, so running it twice restores each pawn's previous setting.
        /// </summary>
        [Command("sv_force_jetpackdeath", CommandContext.Server)]
        public void CmdForceJetpackDeath()
        {
            foreach (var player in _playerMap.Values)
            {
                var pawn = player.ControlledEntity as CharacterEntity;
                if (pawn == null)
                    continue;
                pawn.ForceJetpackDeath = !pawn.ForceJetpackDeath;
            }
        }

        /// <summary>
        /// Bypasses the schedule: an unknown ID does nothing, and a player with no valid target
        /// keeps its previous state.
        /// </summary>
        [Command("sv_force_bounty", CommandContext.Server)]
        public void CmdForceBounty(ushort playerID)
        {
            var player = FindPlayerByID(playerID);
            if (player != null)
                AssignBounty(player);
        }

        /// <summary>
        /// Calls the mode directly, without the state and custom-game checks that the ready handler
        /// applies.
        /// </summary>
        [Command("sv_start_game", CommandContext.Server)]
        public void CmdStartGame()
        {
            _mode.BeginStarting();
        }

        [Command("sv_end_game", CommandContext.Server)]
        public void CmdEndGame()
        {
            _mode.EndGame();
        }

        /// <summary>
        /// The mode's meta object is passed back to InitGameMode unchanged, so the team reset there
        /// is skipped and players keep their teams.
        /// </summary>
        [Command("sv_change_map", CommandContext.Server)]
        public void CmdChangeMap(int mapID)
        {
            if (_data.GetMap(mapID) == null)
            {
                Engine.Logger?.LogWarning("Could not find map ID: {0}", mapID);
                return;
            }

            // As after a map vote: the mode starts over on the new map
            _mode.Teardown();
            LoadMap(mapID);
            // Reads ModeInfo from the old mode before InitGameMode replaces it.
            InitGameMode(_mode.ModeInfo);
        }

        [Command("sv_add_time", CommandContext.Server)]
        public void CmdAddTime(float seconds)
        {
            _mode.AddGameTime(seconds);
        }

        /// <summary>
        /// Stops early when AddBot returns null, so a room without a bot template adds none.
        /// </summary>
        [Command("sv_add_bot", CommandContext.Server)]
        public void CmdAddBot(int count)
        {
            for (int i = 0; i < count; ++i)
            {
                if (AddBot() == null)
                    break;
            }
        }

        /// <summary>
        /// Walks from the end of the player list and removes up to count bots; removal shrinks the
        /// list behind the index, so the walk stays valid.
        /// </summary>
        [Command("sv_remove_bot", CommandContext.Server)]
        public void CmdRemoveBot(int count)
        {
            for (int i = _playerList.Count - 1; i >= 0 && count > 0; --i)
            {
                var bot = _playerList[i] as BotPlayerController;
                if (bot == null)
                    continue;
                RemovePlayer(bot);
                count--;
            }
        }

        /// <summary>
        /// The name is parsed case-insensitively against BotBehavior; an unknown name changes
        /// nothing.
        /// </summary>
        [Command("sv_bot_difficulty", CommandContext.Server)]
        public void CmdBotDifficulty(string difficulty)
        {
            BotBehavior behavior;
            if (!Enum.TryParse(difficulty, true, out behavior))
                return;
            foreach (var player in _playerList)
            {
                var bot = player as BotPlayerController;
                if (bot != null)
                    bot.Behavior = behavior;
            }
        }

        /// <summary>
        /// Sends every slot's count as one byte each, after a byte holding the slot count, so a
        /// count above 255 wraps.
        /// </summary>
        private void BroadcastUpdatedVotes()
        {
            var response = Engine.ServerContext.BeginMessage((ushort)ServerMessageType.VoteCountUpdate);
            int[] votes = _votingController.GetVotes();
            response.WriteByte((byte)votes.Length);
            for (int i = 0; i < votes.Length; ++i)
            {
                response.WriteByte((byte)votes[i]);
            }

            Engine.ServerContext.EndMessage(response, QoSChannel.Data);
        }

        /// <summary>
        /// The ushort wraps to 0 after 65535; CreatePlayer skips IDs still in use.
        /// </summary>
        private ushort _nextPlayerID = 0;
        /// <summary>
        /// Only ever increases, so bot names are not reused within a core.
        /// </summary>
        private int _nextBotNumber = 1;
        /// <summary>
        /// Null outside an open vote or after a failed vote setup; the vote handlers check it
        /// before use.
        /// </summary>
        private MapVotingController _votingController;
        /// <summary>
        /// Keyed by PlayerID and kept in step with _playerList by RegisterPlayer and
        /// UnregisterPlayer.
        /// </summary>
        private Dictionary<ushort, BasePlayerController> _playerMap = new Dictionary<ushort, BasePlayerController>();
        /// <summary>
        /// Predicted projectiles by shot sequence, waiting for the server's copy.
        /// </summary>
        private Dictionary<byte, ProjectileEntity> _localProjectiles = new Dictionary<byte, ProjectileEntity>();
        /// <summary>
        /// Real projectiles by shot sequence; an entry blocks predicted shots with the same
        /// sequence until RemoveRealProjectile clears it.
        /// </summary>
        private Dictionary<byte, ProjectileEntity> _realProjectiles = new Dictionary<byte, ProjectileEntity>();
        private List<BasePlayerController> _playerList = new List<BasePlayerController>();
        private int _humanPlayerCount = 0;
        private List<IPlayableEntity> _pawnList = new List<IPlayableEntity>();
        /// <summary>
        /// Ticked and pruned in Tick; cleared by ClearAllOwnables, and filtered by owner in
        /// RemoveAllOwnables.
        /// </summary>
        private List<AirstrikeController> _runningAirstrikes = new List<AirstrikeController>();
        private List<ProjectileEntity> _projectiles = new List<ProjectileEntity>();
        /// <summary>
        /// The colliders that hitscan and projectile scans test against.
        /// </summary>
        private List<ICollider> _dynamicColliders = new List<ICollider>();
        /// <summary>
        /// Scratch lists are reused across calls to avoid allocation, so the methods using them are
        /// not reentrant.
        /// </summary>
        private List<ICollider> _tempHitscanCandidates = new List<ICollider>();
        private List<BasePlayerController> _tempAssistCandidates = new List<BasePlayerController>();
        private List<PlayerKillInfo> _tempKillList = new List<PlayerKillInfo>();
        private IGameMode _mode;
        private Arena _arena;
        private IInputDevice _inputDevice;
        /// <summary>
        /// Stays null until SetLocalPlayer runs.
        /// </summary>
        private ushort? _localPlayerID;
        private IDataService _data;
        private RoomConfig _config;
        private Map _currentMap;
        /// <summary>
        /// Bytes of the last scene passed to the arena; ReloadScene reuses them.
        /// </summary>
        private byte[] _lastSceneRawData;
        private Playlist _playlist;
        private System.Random _rand;
        private IStorageService _storageService;
        private MedalManager _medalManager;
        private CheatSettings _cheatSettings = new CheatSettings();
        private int _customGameHostUserID;
        private bool _isCustom;
        private bool _allowSpectatorsPastSkirmish;

        /// <summary>
        /// Created by the public constructor chosen, with either the client or the server context.
        /// </summary>
        public GameEngine Engine;

        /// <summary>
        /// Shared by all cores in the process: the first sets it from the clock's milliseconds, and
        /// each core then takes the next value.
        /// </summary>
        private static int _nextRandSeed = -1;

        /// <summary>
        /// Static, so one lock covers every core in the process.
        /// </summary>
        private static object _debugDrawerLock = new object();

        /// <summary>
        /// Defaults match a tickrate of 30; the Tickrate setter keeps the two in step.
        /// </summary>
        private float _serverTimestep = 1f / 30f;
        private int _serverTickrate = 30;

        /// <summary>
        /// Shared setup for both public constructors: arena, medal manager, storage, random
        /// generator and data service.
        /// </summary>
        private NorviRioCore(IDataService gameData, IStorageService storageService)
        {
            _arena = new Arena();
            _medalManager = new MedalManager(this);
            _storageService = storageService;

            // CompareExchange writes only while the seed is still -1, so just the first core takes
            // a seed from the clock.
            Interlocked.CompareExchange(ref _nextRandSeed, DateTime.Now.Millisecond, -1);
            // If the first core reads 250 milliseconds, it gets seed 251 and the next core 252, so
            // cores in one process do not share a random sequence.
            _rand = new System.Random(Interlocked.Increment(ref _nextRandSeed));

            _data = gameData;
        }

        /// <summary>
        /// Client constructor: a null client context throws. It binds the Command methods and
        /// listens for damage messages.
        /// </summary>
        public NorviRioCore(IDataService gameData, IStorageService storageService, IGameClient clientContext, IInputDevice inputDevice, ISBMLog logger, Neon.Debug.IDebugDrawer debugDrawer) : this(gameData, storageService)
        {
            if (clientContext == null)
                throw new ArgumentNullException();

            Engine = new GameEngine(logger, debugDrawer, clientContext);
            _inputDevice = inputDevice;
            // Commands are bound to this instance, so console commands act on this core's state.
            Engine.BindCommands(this);

            // Subscribe to client messages
            clientContext.AddMessageListener((ushort)ClientMessageType.PlayerDamage, HandleMsgPlayerDamage);
        }
        
        /// <summary>
        /// Server constructor: a null room throws. It has no input device, and it listens for
        /// player input, vote requests, votes and ready flags.
        /// </summary>
        public NorviRioCore(IDataService gameData, IStorageService storageService, IServerRoom serverContext, ISBMLog logger, Neon.Debug.IDebugDrawer debugDrawer) : this(gameData, storageService)
        {
            if (serverContext == null)
                throw new ArgumentNullException();

            Engine = new GameEngine(logger, debugDrawer, serverContext);

            _inputDevice = null;

            // The server binds the same Command methods as the client.
            Engine.BindCommands(this);

            // Subscribe to server messages
            serverContext.AddMessageListener((ushort)ServerMessageType.PlayerInput, HandleMsgPlayerInput);
            serverContext.AddMessageListener((ushort)ServerMessageType.RequestMapVotes, OnRequestMapVotes);
            serverContext.AddMessageListener((ushort)ServerMessageType.MapVote, OnMapVoted);
            serverContext.AddMessageListener((ushort)ServerMessageType.FlagIsReadySet, HandleMsgPlayerIsReadySet);
        }
    }
}
