/*
 * Holds one player's server and client state: identity, team, match stats, perk charge, loadouts,
 * bounty data and short-term damage, victim, kill and killer histories. On the server,
 * GetEntityState packs these fields into a PlayerControllerNetState. On the client, SetEntityState
 * unpacks them, hands control between entities through OnControlEnd and OnControlBegin, and calls
 * InitPlayer the first time a state arrives. OnStart allocates the history maps and lists, so it
 * must run before Reset, ResetStats or any history method touches them. OnServerUpdate prunes
 * despawned players from the histories, charges the perk while the controlled entity is alive, and
 * zeroes the consecutive-kill count once three seconds pass without a kill. Each history pairs a
 * list of entity references, in first-seen order, with a dictionary from player to the NetworkTime
 * of its latest event.
 */
using Neon.Core.GameEngine;
using Neon.Core.Server;
using Neon.Logging;
using Newtonsoft.Json;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using System;
using System.Collections.Generic;

namespace NorviRio.Core
{
    /// <summary>
    ///     Defines universal behavior of all playable characters.
    /// </summary>
    public class BasePlayerController : LogicalEntity<BasePlayerController, Data.PlayerControllerNetState>
    {
        #region Member fields

        /// <summary>
        /// Set only by InitPlayer and sent to clients as PlayerID in the net state.
        /// </summary>
        private ushort _playerID;

        /// <summary>
        /// Client-side copy of state.IsOwner from the server; only the client branch of IsOwner
        /// reads it.
        /// </summary>
        private bool _isOwner;

        /// <summary>
        /// Read through Get, which can yield null; the setter of BountyTarget keeps the target's
        /// _numAssassins in step.
        /// </summary>
        private GameEntityReference<BasePlayerController> _bountyTarget;
        private int _userID;
        private GameTeam _team;

        /// <summary>
        /// Together with _totalShotsFired this feeds Accuracy; both are zeroed by ResetStats.
        /// </summary>
        private int _totalHits;
        private int _totalShotsFired;

        /// <summary>
        /// Match stats, zeroed by ResetStats; GetEntityState sends most of them as single bytes.
        /// </summary>
        private int _kills;
        private int _suicides;
        private int _deaths;
        private int _assists;
        private int _score;
        private int _captures;

        /// <summary>
        /// On the client these hold the values received from the server; on the server the weapon
        /// comes from the selected loadout instead.
        /// </summary>
        private int _avatarID;
        private int _weaponID;

        /// <summary>
        /// -1 means no loadout chosen yet, and readers then fall back to index 0. Reset sets -1,
        /// and InitPlayer sets -1 for humans and 0 for non-humans.
        /// </summary>
        private int _selectedLoadout;
        /// <summary>
        /// Readonly and exposed as-is through Loadouts, so callers fill this same instance; Reset
        /// clears it.
        /// </summary>
        private readonly List<LoadoutInfo> _availableLoadouts = new List<LoadoutInfo>();

        /// <summary>
        /// Counts deaths and suicides since the last kill; AddKill and ResetStats zero them.
        /// </summary>
        private int _consecutiveDeaths;
        private int _consecutiveSuicides;

        /// <summary>
        /// Typed as GameEntity; ControlledEntity casts it to IPlayableEntity, giving null when it
        /// isn't one.
        /// </summary>
        private GameEntityReference<GameEntity> _controlledEntity;

        private Perk _equippedPerk;

        /// <summary>
        /// Set by InitPlayer; on the server a null value makes IsOwner return true.
        /// </summary>
        private IServerClient _ownerClient;

        /// <summary>
        /// All three times are Engine.NetworkTime values; the Time properties subtract them from
        /// the current NetworkTime.
        /// </summary>
        private double _timeStartedPlaying;
        private double _timeLastInput;
        private double _timeLastChangeTeam;


        /// <summary>
        /// Raw charge from 0 to Config.PerkChargeMax; the PerkCharge property and the net state
        /// expose it divided by that maximum.
        /// </summary>
        private float _perkCharge;
        /// <summary>
        /// NetworkTime at which the active perk ends; while it lies in the future, AddPerkCharge
        /// adds nothing. ResetStats sets -100 so no perk counts as active.
        /// </summary>
        private double _perkEndTime;

        /// <summary>
        /// Spree counts are zeroed by ClearKillList; _bestKillSpree only grows until ResetStats.
        /// </summary>
        private int _killSpreeCount, _assistSpreeCount, _bestKillSpree;
        /// <summary>
        /// On the client this is derived from a received spree count of 3 or more; otherwise it
        /// changes only through its setter and ResetStats.
        /// </summary>
        private bool _isOnKillSpree;

        protected bool _isReady;

        /// <summary>
        /// False from OnStart until InitPlayer runs; SetEntityState checks it so InitPlayer runs
        /// once, on the first received state.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Maps each player who damaged this one to the NetworkTime of their latest damage;
        /// _damageList keeps the same players in first-hit order.
        /// </summary>
        private Dictionary<BasePlayerController, double> _damageMap;
        /// <summary>
        /// Newest killer first, capped at five entries by UpdateRecentKillersList.
        /// </summary>
        private List<GameEntityReference<BasePlayerController>> _recentKillers;
        private GameEntityReference<BasePlayerController> _nemesis;

        private List<GameEntityReference<BasePlayerController>> _damageList;

        /// <summary>
        /// Same pairing as the damage history, but for players this one damaged.
        /// </summary>
        private Dictionary<BasePlayerController, double> _victimMap;
        private List<GameEntityReference<BasePlayerController>> _victimList;

        /// <summary>
        /// Keyed by victim with the time of the latest kill; _killList holds one PlayerKillInfo per
        /// victim, with the weapon recorded at the first kill.
        /// </summary>
        private Dictionary<BasePlayerController, double> _killMap;
        private List<PlayerKillInfo> _killList;

        /// <summary>
        /// With _consecutiveKillCount this tracks kills that follow another kill within three
        /// seconds.
        /// </summary>
        private double _lastKillTime;
        private int _consecutiveKillCount;

        private int _medalsEarned;

        private int _valor;
        private int _valorDelta;

        private int _levelID;
        private int _badgeID;

        /// <summary>
        /// Number of players whose BountyTarget is this player, kept by the BountyTarget setter on
        /// those players.
        /// </summary>
        private int _numAssassins;

        /// <summary>
        /// Bounty scheduling fields; Reset clears every one of them.
        /// </summary>
        private double _bountyExpireTime;

        private bool _waitingToAssignBounty;

        private double _bountyAssignTime;

        private int _bountyRarity;

        private BountyResult? _bountyResult;

        /// <summary>
        /// Three slots, filled by InitDirectives and zeroed (progress only) by
        /// ResetDirectiveCounts.
        /// </summary>
        public readonly RoundDirectiveProgress[] RoundDirectiveProgresses;

        // The round's medals by medal ID and kills by weapon ID
        public readonly Dictionary<int, int> RoundMedals = new Dictionary<int, int>();
        /// <summary>
        /// Both dictionaries are cleared by ResetStats.
        /// </summary>
        public readonly Dictionary<int, int> RoundWeaponKills = new Dictionary<int, int>();

        #endregion



        #region Member properties

        [JsonIgnore]
        public ushort PlayerID
        {
            get
            {
                return _playerID;
            }
        }

        [JsonIgnore]
        public BountyResult? BountyResult { get => _bountyResult; set => _bountyResult = value; }

        [JsonIgnore]
        public BasePlayerController BountyTarget
        {
            // Get returns null when there is no target.
            get
            {
                return _bountyTarget.Get();
            }
            set
            {
                // The old target's count is released before the reference is replaced, so each
                // assignment moves exactly one count; setting the same target again nets zero.
                var last = _bountyTarget.Get();

                if (last != null)
                {
                    last._numAssassins--;
                }
                _bountyTarget = new GameEntityReference<BasePlayerController>(value);
                // Null clears the target without incrementing anyone, which ResetStats relies on.
                if (value != null)
                {
                    value._numAssassins++;
                }
            }
        }

        [JsonIgnore]
        public double BountyTargetExpireTime
        {
            get
            {
                return _bountyExpireTime;
            }
            set
            {
                _bountyExpireTime = value;
            }
        }

        [JsonIgnore]
        public bool WaitingToAssignBounty { get => _waitingToAssignBounty; set => _waitingToAssignBounty = value; }

        [JsonIgnore]
        public double BountyScheduledTime { get => _bountyAssignTime; set => _bountyAssignTime = value; }

        [JsonIgnore]
        public int BountyRarity { get => _bountyRarity; set => _bountyRarity = value; }

        /// <summary>
        /// Read-only here; the count is changed by other controllers' BountyTarget setters.
        /// </summary>
        [JsonIgnore]
        public int NumAssassins { get => _numAssassins; }

        [JsonIgnore]
        public int UserID
        {
            get
            {
                return _userID;
            }
            set
            {
                _userID = value;
            }
        }

        [JsonIgnore]
        public virtual bool IsHuman
        {
            // Non-human subclasses override this; it decides the starting loadout index in
            // InitPlayer and whether ResetStats clears _isReady.
            get
            {
                return true;
            }
        }

        [JsonIgnore]
        public bool GodMode { get; set; }

        [JsonIgnore]
        public bool QuadDamage { get; set; }

        [JsonIgnore]
        public GameTeam Team
        {
            get
            {
                return _team;
            }
            set
            {
                _team = value;
            }
        }

        [JsonIgnore]
        public int AvatarID
        {
            get
            {
                return _avatarID;
            }
            set
            {
                _avatarID = value;
            }
        }

        [JsonIgnore]
        public List<LoadoutInfo> Loadouts
        {
            // Returns the live list, not a copy, so changes made by callers affect loadout
            // selection directly.
            get
            {
                return _availableLoadouts;
            }
        }

        [JsonIgnore]
        public int Kills
        {
            get
            {
                return _kills;
            }
        }

        [JsonIgnore]
        public int Deaths
        {
            get
            {
                return _deaths;
            }
        }

        [JsonIgnore]
        public int Suicides
        {
            get
            {
                return _suicides;
            }
        }

        [JsonIgnore]
        public int Assists
        {
            get
            {
                return _assists;
            }
        }

        [JsonIgnore]
        public int KillStreak
        {
            get
            {
                return _killSpreeCount;
            }
        }

        [JsonIgnore]
        public int AssistStreak
        {
            get
            {
                return _assistSpreeCount;
            }
        }

        [JsonIgnore]
        public int BestKillSpree
        {
            get
            {
                return _bestKillSpree;
            }
        }

        [JsonIgnore]
        public int ConsecutiveKills
        {
            get
            {
                return _consecutiveKillCount;
            }
        }

        [JsonIgnore]
        public int ConsecutiveSuicides
        {
            get
            {
                return _consecutiveSuicides;
            }
        }

        [JsonIgnore]
        public int ConsecutiveDeaths
        {
            get
            {
                return _consecutiveDeaths;
            }
        }

        [JsonIgnore]
        public bool IsOnKillSpree
        {
            get
            {
                return _isOnKillSpree;
            }
            set
            {
                _isOnKillSpree = value;
            }
        }

        [JsonIgnore]
        public int Score
        {
            get
            {
                return _score;
            }
            set
            {
                _score = value;
            }
        }

        [JsonIgnore]
        public int KillScore
        {
            // Suicides count against kills, e.g. 5 kills and 2 suicides give 3.
            get
            {
                return _kills - _suicides;
            }
        }

        [JsonIgnore]
        public int Captures
        {
            get
            {
                return _captures;
            }
        }

        [JsonIgnore]
        public float PerkCharge
        {
            get
            {
                // Normalized charge, e.g. raw 50 with PerkChargeMax 100 gives 0.5; it stays within
                // 0 to 1 because AddPerkCharge and RemovePerkCharge clamp the raw value.
                return _perkCharge / GameInstance.Config.PerkChargeMax;
            }
        }

        [JsonIgnore]
        public IPlayableEntity ControlledEntity
        {
            get
            {
                return _controlledEntity.Get() as IPlayableEntity;
            }
        }

        [JsonIgnore]
        public IServerClient OwnerClient
        {
            get
            {
                return _ownerClient;
            }
        }

        [JsonIgnore]
        public bool IsOwner
        {
            get
            {
                // The client branch uses the server-sent flag.
                if (Context == GameContext.Client)
                {
                    // When on the client, this returns whether or not the player being updated by the server is the local player
                    return _isOwner;
                }
                // On the server the controller counts as owned locally only when no remote client
                // is attached.
                return OwnerClient == null;
            }
        }

        [JsonIgnore]
        public float TimeIdle
        {
            get
            {
                // Seconds since the last TouchInputIdle; ShiftInputIdle moves that base time
                // forward, which lowers the result.
                return (float) (Engine.NetworkTime - _timeLastInput);
            }
        }

        [JsonIgnore]
        public float TimePlaying
        {
            get
            {
                return (float) (Engine.NetworkTime - _timeStartedPlaying);
            }
        }

        [JsonIgnore]
        public double TimeStartedPlaying
        {
            get
            {
                return _timeStartedPlaying;
            }
        }

        [JsonIgnore]
        public float TimeSinceLastChangedTeam
        {
            get
            {
                // InitPlayer starts the base at -100, so early in a match this is large, e.g. 105
                // at NetworkTime 5.
                return (float) (Engine.NetworkTime - _timeLastChangeTeam);
            }
        }

        [JsonIgnore]
        public LoadoutInfo ActiveLoadout
        {
            get
            {
                // Goes through GetLoadout, so an index of -1 logs a warning and returns the first
                // loadout.
                return GetLoadout(_selectedLoadout);
            }
        }

        [JsonIgnore]
        public int SelectedLoadoutIndex
        {
            get
            {
                return _selectedLoadout;
            }
            set
            {
                _selectedLoadout = value;
            }
        }

        [JsonIgnore]
        public int PrimaryWeaponID
        {
            get
            {
                // If on the server, get the weapon from the player's selected loadout
                if (Context == GameContext.Server)
                {
                    // A negative index means no selection and uses the first loadout, without the
                    // warning that GetLoadout logs.
                    return ((_selectedLoadout >= 0) ? _availableLoadouts[_selectedLoadout] : _availableLoadouts[0]).PrimaryWeapon.ID;
                }
                // The client uses the weapon ID received in the latest state.
                return _weaponID;
            }
        }

        public Perk EquippedPerk
        {
            get
            {
                return _equippedPerk;
            }
            set
            {
                _equippedPerk = value;
            }
        }

        [JsonIgnore]
        public BasePlayerController Nemesis
        {
            get
            {
                return _nemesis.Get();
            }
            set
            {
                _nemesis = new GameEntityReference<BasePlayerController>(value);
            }
        }

        [JsonIgnore]
        public int LevelID
        {
            get
            {
                return _levelID;
            }
            set
            {
                _levelID = value;
            }
        }

        [JsonIgnore]
        public int BadgeID {
            get {
                return _badgeID;
            }
            set
            {
                _badgeID = value;
            }
        }

        [JsonIgnore]
        public string ClanTag { get; set; }

        [JsonIgnore]
        public int ClanSymbol { get; set; }

        [JsonIgnore]
        public int ClanColor1 { get; set; }

        [JsonIgnore]
        public int ClanColor2 { get; set; }

        [JsonIgnore]
        public int Valor {
            get {
                return _valor;
            }
            set {
                _valor = value;
            }
        }

        [JsonIgnore]
        public int ValorDelta
        {
            get
            {
                return _valorDelta;
            }
            set
            {
                _valorDelta = value;
            }

        }

        [JsonIgnore]
        public int MedalsEarned
        {
            get
            {
                return _medalsEarned;
            }
            set
            {
                _medalsEarned = value;
            }
        }

        [JsonIgnore]
        public int TotalShotsFired
        {
            get
            {
                return _totalShotsFired;
            }
            set
            {
                _totalShotsFired = value;
            }
        }

        [JsonIgnore]
        public int TotalHits
        {
            get
            {
                return _totalHits;
            }
            set
            {
                _totalHits = value;
            }
        }

        [JsonIgnore]
        public float Accuracy
        {
            get
            {
                // Zero shots gives 0 instead of dividing by zero, e.g. 30 hits from 120 shots
                // gives 0.25.
                return _totalShotsFired == 0 ? 0f : (float)_totalHits / (float)_totalShotsFired;
            }
        }

        [JsonIgnore]
        public virtual bool IsReady { get => _isReady; set => _isReady = value; }

        #endregion



        #region Constructors

        public BasePlayerController()
        {
            // RoundDirectiveProgress is a struct, so each of the three slots starts with default
            // fields and is edited in place.
            RoundDirectiveProgresses = new RoundDirectiveProgress[3];
        }

        #endregion



        #region GameEntity overrides

        /// <summary>
        /// Builds the replicated state for one target client from the base state plus this player's
        /// fields.
        /// </summary>
        public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
        {
            StateType state = base.GetEntityState<StateType>(targetClient, isInitialState);

            // The flag is true when there is no target client or the target is this player's own
            // client, which lets the client set _isOwner.
            state.IsOwner = targetClient == null || targetClient == OwnerClient;
            state.Name = Name;
            state.PlayerID = _playerID;
            state.UserID = _userID;

            state.BadgeID = _badgeID;
            state.ClanTag = ClanTag;
            state.ClanTagSymbol = ClanSymbol;
            state.ClanTagColor1 = ClanColor1;
            state.ClanTagColor2 = ClanColor2;
            state.Rank = _levelID;

            // Byte casts keep only the low 8 bits, e.g. 300 kills are sent as 44; SetEntityState
            // stores what arrives.
            state.Kills = (byte) _kills;
            state.Deaths = (byte) _deaths;
            state.Assists = (byte) _assists;
            state.Suicides = (byte) _suicides;
            state.Caps = (byte) _captures;
            // Score is sent as 16 bits, wrapping above 65535.
            state.Score = (ushort) _score;
            // Clamped to the range 0 to 1; SetEntityState multiplies it back by PerkChargeMax.
            state.PerkCharge = MathUtils.Clamp01(_perkCharge / GameInstance.Config.PerkChargeMax);
            // The equipped perk must be set before a state is built, since its ID is read
            // unconditionally.
            state.PerkID = (uint) _equippedPerk.ID;
            state.SpreeCount = (byte) _killSpreeCount;

            GameEntity entity = _controlledEntity.Get();
            if (entity == null)
            {
                // 0 stands for no controlled entity.
                state.ControlledEntity = 0;
            }
            else
            {   
                state.ControlledEntity = entity.NetworkID.Value;
            }

            state.Team = (byte) _team;

            state.IsReady = _isReady;

            // Same fallback as PrimaryWeaponID: -1 uses the first loadout, so at least one loadout
            // must exist.
            LoadoutInfo loadout = (_selectedLoadout >= 0) ? _availableLoadouts[_selectedLoadout] : _availableLoadouts[0];
            state.AvatarID = _avatarID;
            state.WeaponID = loadout.PrimaryWeapon.ID;
            return state;
        }

        /// <summary>
        /// Applies a server state on the client, overwriting local stats, team and flags with the
        /// received values.
        /// </summary>
        public override void SetEntityState(Data.PlayerControllerNetState state, double timestamp)
        {
            base.SetEntityState(state, timestamp);

            _team = (GameTeam) state.Team;
            _isReady = state.IsReady;

            // From the server
            _userID = state.UserID;
            _badgeID = state.BadgeID;
            ClanTag = state.ClanTag;
            ClanSymbol = state.ClanTagSymbol;
            ClanColor1 = state.ClanTagColor1;
            ClanColor2 = state.ClanTagColor2;
            _levelID = state.Rank;
            _isOwner = state.IsOwner;
            _kills = state.Kills;
            _deaths = state.Deaths;
            _assists = state.Assists;
            _suicides = state.Suicides;
            _captures = state.Caps;
            _score = state.Score;
            _killSpreeCount = state.SpreeCount;
            // The spree flag isn't sent, so it is rebuilt from the count with a threshold of 3.
            _isOnKillSpree = _killSpreeCount >= 3;
            // Looks up the perk only when its ID changed, so repeated states don't repeat the
            // lookup.
            if (_equippedPerk == null || _equippedPerk.ID != state.PerkID)
            {
                _equippedPerk = GameInstance.GameData.GetPerk((int) state.PerkID);
            }

            // Update the local player's perk charge with the most recent data from the server
            if (state.IsOwner)
            {
                _perkCharge = state.PerkCharge * GameInstance.Config.PerkChargeMax;
            }

            // Control changes only when nothing is held or the network ID differs, so an unchanged
            // ID never restarts control.
            if (_controlledEntity.Get() == null || state.ControlledEntity != _controlledEntity.Get().NetworkID.Value)
            {
                IPlayableEntity newControlledEntity = Engine.FindByID(new Neon.Core.Entities.NetworkEntityID(state.ControlledEntity)) as IPlayableEntity;
                IPlayableEntity prevControlledEntity = _controlledEntity.Get() as IPlayableEntity;

                // The old entity is released before the new one begins; if the ID isn't found, the
                // reference becomes empty.
                if (prevControlledEntity != null)
                    prevControlledEntity.OnControlEnd(this);

                if (newControlledEntity != null)
                    newControlledEntity.OnControlBegin(this);

                _controlledEntity = new GameEntityReference<GameEntity>(newControlledEntity as GameEntity);
            }

            _avatarID = state.AvatarID;
            _weaponID = state.WeaponID;

            // The first received state runs InitPlayer, which registers the player with
            // GameInstance and resets its timers.
            if (!_isInitialized)
            {
                InitPlayer(state.Name, state.PlayerID, state.AvatarID, _userID, _team, _ownerClient);
            }
        }

        public override void OnDespawn()
        {
            // Undoes the RegisterPlayer done in InitPlayer.
            base.OnDespawn();

            GameInstance.UnregisterPlayer(this);
        }

        /// <summary>
        /// Allocates the history containers that ResetStats, OnServerUpdate and the list methods
        /// use, and marks the player as uninitialized.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            _damageMap = new Dictionary<BasePlayerController, double>();
            _damageList = new List<GameEntityReference<BasePlayerController>>();

            _victimMap = new Dictionary<BasePlayerController, double>();
            _victimList = new List<GameEntityReference<BasePlayerController>>();

            _killMap = new Dictionary<BasePlayerController, double>();
            _killList = new List<PlayerKillInfo>();

            _recentKillers = new List<GameEntityReference<BasePlayerController>>();

            _isInitialized = false;
        }

        public override void Reset()
        {
            base.Reset();

            // ResetStats clears the histories and releases the bounty target, so OnStart must have
            // run first.
            ResetStats();

            _availableLoadouts.Clear();

            _team = GameTeam.None;
            _selectedLoadout = -1;
            _waitingToAssignBounty = false;
            _bountyAssignTime = 0d;
            _bountyExpireTime = 0d;
            _bountyRarity = 0;
            _bountyResult = null;
            // Assigned directly because ResetStats already released the old target through the
            // setter, so counts stay correct.
            _bountyTarget = new GameEntityReference<BasePlayerController>(null);
        }

        /// <summary>
        /// Only the owning side with a controlled entity feeds input into that entity each frame.
        /// </summary>
        public override void OnClientUpdate(float dt)
        {
            base.OnClientUpdate(dt);

            IPlayableEntity entity = _controlledEntity.Get() as IPlayableEntity;

            if (IsOwner && entity != null)
            {
                entity.ProcessInput(GetInput(), dt);
            }
        }

        /// <summary>
        /// Runs each server tick: prunes histories, charges the perk and expires the
        /// consecutive-kill count.
        /// </summary>
        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);

            // Remove references to despawned players in the damage, victim, and recent killer lists
            for (int i = _damageList.Count - 1; i >= 0; i--)
            {
                if (_damageList[i].Get() == null || (_damageList[i].Get() != null && _damageList[i].Get().IsDestroyed))
                {
                    _damageList.RemoveAt(i);
                }
            }

            for (int i = _victimList.Count - 1; i >= 0; i--)
            {
                if (_victimList[i].Get() == null || (_victimList[i].Get() != null && _victimList[i].Get().IsDestroyed))
                {
                    _victimList.RemoveAt(i);
                }
            }

            for (int i = _recentKillers.Count - 1; i >= 0; i--)
            {
                if (_recentKillers[i].Get() == null || (_recentKillers[i].Get() != null && _recentKillers[i].Get().IsDestroyed))
                {
                    _recentKillers.RemoveAt(i);
                }
            }

            // If the player is alive and well, charge their perk
            if (ControlledEntity != null && ControlledEntity is IDamageable && ((IDamageable) ControlledEntity).IsAlive)
            {
                // Charge scales with frame time, e.g. PerkChargeAmount 0.1 and dt 0.5 add 1.5 raw
                // charge.
                AddPerkCharge(GameInstance.Config.PerkChargeAmount * 30f * dt);
            }

            // Check if the time since the last time the player killed is longer than three seconds. If it is, reset the consecutive kill count for the player
            if (Engine.NetworkTime - _lastKillTime >= 3d)
            {
                _consecutiveKillCount = 0;
            }
        }

        #endregion



        #region Public methods

        /// <summary>
        /// Sets identity and owner, registers with GameInstance and starts the play and idle
        /// timers; SetEntityState also calls it on the client.
        /// </summary>
        public void InitPlayer(string name, ushort id, int avatarID, int userID, GameTeam preferredTeam, IServerClient ownerClient)
        {
            Name = name;

            _playerID = id;
            _userID = userID;
            _ownerClient = ownerClient;

            _avatarID = avatarID;
            _team = preferredTeam;

            // Humans start with no loadout chosen (-1); other controllers start on loadout 0.
            _selectedLoadout = IsHuman ? -1 : 0;
            _timeLastInput = Engine.NetworkTime;

            GameInstance.RegisterPlayer(this);

            // -100 puts the last team change far in the past.
            _timeLastChangeTeam = -100;

            _timeStartedPlaying = Engine.NetworkTime;

            _isInitialized = true;
        }

        /// <summary>
        /// Subclasses can override this; by default it reads GameInstance.InputDevice, or returns
        /// an empty input state when there is none.
        /// </summary>
        public virtual PlayerInputState GetInput()
        {
            return (GameInstance.InputDevice != null) ? GameInstance.InputDevice.GetInput() : new PlayerInputState();
        }

        /// <summary>
        /// Adds raw charge, ignoring calls while a perk is active, and caps the result at
        /// PerkChargeMax.
        /// </summary>
        public void AddPerkCharge(float amount)
        {
            // If the perk is in use, it cannot gain charge
            if (_perkEndTime > Engine.NetworkTime)
                return;

            _perkCharge += amount;
            if (_perkCharge >= GameInstance.Config.PerkChargeMax)
            {
                _perkCharge = GameInstance.Config.PerkChargeMax;
            }
        }

        /// <summary>
        /// A full charge can't be drained; otherwise the charge drops by amount and is floored at
        /// 0.
        /// </summary>
        public void RemovePerkCharge(float amount)
        {
            if (_perkCharge >= GameInstance.Config.PerkChargeMax)
                return;

            _perkCharge -= amount;
            if (_perkCharge < 0)
            {
                _perkCharge = 0;
            }
        }

        public bool CanUsePerk()
        {
            return _perkCharge >= GameInstance.Config.PerkChargeMax;
        }

        /// <summary>
        /// Returns null unless fully charged; otherwise returns the equipped perk, zeroes the
        /// charge and blocks recharging for the perk's DurationTime.
        /// </summary>
        public Perk UsePerk()
        {
            // The player cannot use their perk if it is not fully charged
            if (!CanUsePerk())
                return null;

            _perkEndTime = Engine.NetworkTime + _equippedPerk.DurationTime;
            _perkCharge = 0f;

            return _equippedPerk;
        }

        /// <summary>
        /// The enum value is used directly as the perk ID for the lookup.
        /// </summary>
        public void ChangePerk(PerkType perkType)
        {
            _equippedPerk = GameInstance.GameData.GetPerk((int) perkType);
        }

        /// <summary>
        /// Fills one progress slot per directive ID in order, so userData.DirectiveIDs can hold at
        /// most three entries.
        /// </summary>
        public void InitDirectives(ServerUserData userData)
        {
            var gameData = GameInstance.GameData;
            for (int i = 0; i < userData.DirectiveIDs.Length; i++)
            {
                int userDID = userData.DirectiveIDs[i];

                var def = gameData.GetDirectiveData(userDID);
                if (def == null)
                {
					// An unknown ID marks its slot with DirectiveID -1 and leaves that slot's
					// other fields as they were.
					Logger.LogWarning("{0} Player: {1} with ID: {2} has invalid directive with ID: {3}", "InitDirectives", userData.Alias, userData.UserID, userDID);
					RoundDirectiveProgresses[i].DirectiveID = -1;
                    continue;
                }
                RoundDirectiveProgress progress;
                progress.DirectiveID = userDID;
                progress.RequirementID = def.RequirementObjID;
                progress.Archetype = def.Archetype;
                progress.Subtype = def.Subtype;
                progress.Progress = 0;
                RoundDirectiveProgresses[i] = progress;
            }
        }

        /// <summary>
        /// Zeroes progress but keeps each slot's directive IDs and requirements.
        /// </summary>
        private void ResetDirectiveCounts()
        {
            for (int i = 0; i < RoundDirectiveProgresses.Length; i++)
            {
                RoundDirectiveProgresses[i].Progress = 0;
            }
        }

        /// <summary>
        /// An out-of-range index, including -1, logs a warning and returns the first loadout, so
        /// the list must not be empty.
        /// </summary>
        public LoadoutInfo GetLoadout(int index)
        {
            if (index >= _availableLoadouts.Count || index < 0)
            {
				Logger.LogWarning(
                    "Tried to retrieve invalid loadout index {0} for player {1} (userID: {2}, is human: {3})",
                    index, Name, _userID, IsHuman);
				index = 0;
            }
            return _availableLoadouts[index];
        }

        /// <summary>
        /// Stores the index without checking it; GetLoadout deals with bad values when the loadout
        /// is read.
        /// </summary>
        public void SelectLoadout(int index)
        {
            _selectedLoadout = index;
        }

        public void TouchInputIdle()
        {
            _timeLastInput = Engine.NetworkTime;
        }

        // Shifts back the idle time of a player by a constant amount. Useful for compensating latency.
        public void ShiftInputIdle(float dt)
        {
            // A positive dt moves the last-input time forward, so TimeIdle drops by dt.
            _timeLastInput += dt;
        }

        /// <summary>
        /// Records the change time that TimeSinceLastChangedTeam measures from.
        /// </summary>
        public void SwitchTeam(GameTeam team)
        {
            _team = team;
            _timeLastChangeTeam = Engine.NetworkTime;
        }

        /// <summary>
        /// Starts a fresh round for this player: stats, perk, streaks, directives, medals and every
        /// history are cleared.
        /// </summary>
        public void ResetStats()
        {
            _kills = 0;
            _deaths = 0;
            _assists = 0;
            _score = 0;
            _suicides = 0;
            _captures = 0;
            _killSpreeCount = 0;
            _assistSpreeCount = 0;
            _bestKillSpree = 0;
            _isOnKillSpree = false;
            _totalShotsFired = 0;
            _medalsEarned = 0;
            _totalHits = 0;

            _perkCharge = 0f;
            // -100 puts the perk end time and the last kill in the past, so no perk is active and
            // the next kill doesn't count as consecutive.
            _perkEndTime = -100;

            _lastKillTime = -100;
            _consecutiveKillCount = 0;
            _consecutiveSuicides = 0;
            _consecutiveDeaths = 0;

            _timeStartedPlaying = Engine.NetworkTime;

            // Only humans lose their ready flag; other controllers keep theirs.
            if (IsHuman)
                _isReady = false;

            // Uses the setters so the nemesis reference is replaced and the old bounty target's
            // assassin count drops.
            Nemesis = null;
            GodMode = false;
            QuadDamage = false;
            BountyTarget = null;

            ResetDirectiveCounts();
            RoundMedals.Clear();
            RoundWeaponKills.Clear();

            ClearDamageList();
            // ClearKillList zeroes the spree counts as well.
            ClearKillList();
            ClearVictimList();
            ClearRecentKillers();
        }

        /// <summary>
        /// Counts a kill, extends the spree and best spree, and tracks quick successive kills.
        /// </summary>
        public void AddKill()
        {
            _kills++;

            _killSpreeCount++;
            if (_killSpreeCount > _bestKillSpree)
            {
                _bestKillSpree = _killSpreeCount;
            }


            // Check if the player has gotten 3 kills or so in a time frame
            if (Engine.NetworkTime - _lastKillTime <= 3)
                _consecutiveKillCount++;

            _lastKillTime = Engine.NetworkTime;

            // A kill ends the death and suicide streaks.
            _consecutiveSuicides = 0;
            _consecutiveDeaths = 0;

        }

        /// <summary>
        /// Kill spree counts aren't touched here; in this class they drop through ClearKillList or
        /// through state received on the client.
        /// </summary>
        public void AddDeath()
        {
            _deaths++;
            _consecutiveDeaths++;
        }

        public void AddAssist()
        {
            _assists++;
            _assistSpreeCount++;
        }

        public void AddSuicide()
        {
            // A suicide doesn't reset the consecutive-death count.
            _suicides++;
            _consecutiveSuicides++;
        }

        public void AddCapture()
        {
            _captures++;
        }

        /// <summary>
        /// Replaces the reference and starts control without calling OnControlEnd on any previous
        /// entity, which EndControl does; the entity must be non-null.
        /// </summary>
        public virtual void Control(IPlayableEntity entity)
        {
            _controlledEntity = new GameEntityReference<GameEntity>(entity as GameEntity);
            entity.OnControlBegin(this);
        }

        /// <summary>
        /// Does nothing when no playable entity is held; otherwise ends control and empties the
        /// reference.
        /// </summary>
        public virtual void EndControl()
        {
            IPlayableEntity entity = _controlledEntity.Get() as IPlayableEntity;
            if (entity == null)
                return;

            entity.OnControlEnd(this);
            _controlledEntity = new GameEntityReference<GameEntity>(null);
        }

        /// <summary>
        /// A null instigator is ignored; a first hit adds the player to the ordered list, and later
        /// hits only refresh the timestamp.
        /// </summary>
        public void UpdateDamageList(BasePlayerController instigator)
        {
            if (instigator == null)
                return;

            if (!_damageMap.ContainsKey(instigator))
                _damageList.Add(new GameEntityReference<BasePlayerController>(instigator));
            _damageMap[instigator] = Engine.NetworkTime;
        }

        public void ClearDamageList()
        {
            _damageMap.Clear();
            _damageList.Clear();
        }

        public void ClearRecentKillers()
        {
            _recentKillers.Clear();
        }

        /// <summary>
        /// Same pattern as UpdateDamageList, but with no null check, so victim must be non-null for
        /// the dictionary lookup.
        /// </summary>
        public void UpdateVictimList(BasePlayerController victim)
        {
            if (!_victimMap.ContainsKey(victim))
                _victimList.Add(new GameEntityReference<BasePlayerController>(victim));
            _victimMap[victim] = Engine.NetworkTime;
        }

        public void ClearVictimList()
        {
            _victimMap.Clear();
            _victimList.Clear();
        }

        /// <summary>
        /// The weapon is captured only on the first kill of a victim, from the entity's equipped
        /// weapon when it is an IWeaponHolder and null otherwise.
        /// </summary>
        public void UpdateKillList(BasePlayerController victim)
        {
            if (!_killMap.ContainsKey(victim))
            {
                Weapon equippedWeapon = null;
                if (ControlledEntity is IWeaponHolder)
                {
                    equippedWeapon = (ControlledEntity as IWeaponHolder).EquippedWeaponInfo;
                }
                _killList.Add(new PlayerKillInfo() { Victim = new GameEntityReference<BasePlayerController>(victim), Weapon = equippedWeapon });
            }
            _killMap[victim] = Engine.NetworkTime;
        }

        public void UpdateRecentKillersList(BasePlayerController killer)
        {
            // Newest killer goes first and duplicates are allowed; past five entries the oldest
            // one at the end is dropped.
            _recentKillers.Insert(0, new GameEntityReference<BasePlayerController>(killer));
            // We want to have five players in the list
            if (_recentKillers.Count > 5)
            {
                _recentKillers.RemoveAt(_recentKillers.Count - 1);
            }
        }

        /// <summary>
        /// Empties the kill history and also ends the kill and assist sprees.
        /// </summary>
        public void ClearKillList()
        {
            _killMap.Clear();
            _killList.Clear();
            _killSpreeCount = 0;
            _assistSpreeCount = 0;
        }

        /// <summary>
        /// Appends to outPlayers without clearing it, keeping players whose last event is within
        /// timeThreshold, e.g. at time 100 with threshold 5, a hit at 96 is kept and one at 94 is
        /// skipped.
        /// </summary>
        public void GetDamagers(List<BasePlayerController> outPlayers, float timeThreshold)
        {
            for (int i = 0; i < _damageList.Count; i++)
            {
                BasePlayerController victim = _damageList[i].Get();
                if (victim == null)
                    continue;

                if (_damageMap[victim] >= Engine.NetworkTime - timeThreshold)
                {
                    outPlayers.Add(victim);
                }
            }
        }

        /// <summary>
        /// Same time filter and appending behavior as GetDamagers, applied to the victim history.
        /// </summary>
        public void GetVictims(List<BasePlayerController> outPlayers, float timeThreshold)
        {
            for (int i = 0; i < _victimList.Count; i++)
            {
                BasePlayerController victim = _victimList[i].Get();
                if (victim == null)
                    continue;

                if (_victimMap[victim] >= Engine.NetworkTime - timeThreshold)
                {
                    outPlayers.Add(victim);
                }
            }
        }

        /// <summary>
        /// Appends the stored PlayerKillInfo entries, skipping those whose victim reference is
        /// gone.
        /// </summary>
        public void GetKills(List<PlayerKillInfo> outPlayers, float timeThreshold)
        {
            for (int i = 0; i < _killList.Count; i++)
            {
                PlayerKillInfo killInfo = _killList[i];
                BasePlayerController victim = killInfo.Victim.Get();
                if (victim == null)
                    continue;

                if (_killMap[victim] >= Engine.NetworkTime - timeThreshold)
                {
                    outPlayers.Add(_killList[i]);
                }
            }
        }

        /// <summary>
        /// Appends killers newest first, possibly with repeats, skipping any whose reference is
        /// gone.
        /// </summary>
        public void GetRecentKillers(List<BasePlayerController> outPlayers)
        {
            for (int i = 0; i < _recentKillers.Count; i++)
            {
                BasePlayerController killer = _recentKillers[i].Get();
                if (killer == null)
                    continue;
                outPlayers.Add(killer);
            }
        }


        // Compares whether another player is on the same team as this player
        public bool CompareTeam(BasePlayerController other)
        {
            // other must be non-null.
            return CompareTeam(other.Team);
        }

        // Compares whether another team is part of this player's team
        public bool CompareTeam(GameTeam team)
        {
           // Teams are bit flags and match when they share any bit, so a player whose team is None
           // never matches any team, including None.
           return (_team & team) != GameTeam.None;
        }

        #endregion
    }
}
