using System;
using NorviRio.Core;
using Source.Core.ZalbenexClientService;
using Source.Core.WebServices;
using Source.Game.Objects.Pawns.Client;
using UnityEngine;
using SBM.DependencyInjection;
using SBM.Logging;
using Newtonsoft.Json;
using System.Collections.Generic;
using Source.Core.Caches;
using Source.Core.NeonService;
using Source.Core.Purchasing;
using Source.Core.Settings;
using Source.Core.WebServices.Data;
using UnityEngine.Analytics;
using SBM.WebServices.Data;

namespace Source.Core.ThirdParty.Telemetry
{
    public class TelemetryService : IInitialize, IDelayedInitialize, IDisposable
    {
        private const string AppFlyerPrefix = "af_";

        public TelemetryService(
            ISBMLog logger,
            IClientAPIService api,
            RequestLoadoutSignal requestLoadoutSignal,
            PostJoinRoomSignal postjoinRoomSignal,
            LocalPawnCreatedSignal localPawnCreatedSignal,
            SpectateRequestGrantedSignal spectateRequestGrantedSignal,
            JoinRequestGrantedSignal joinRequestGrantedSignal,
            ZalbenexClientLoadouts zalbenexClientLoadouts,
            GameTimerChangedSignal gameTimerCahngedSignal,
            GameStateChangedSignal gameStateChangedSignal,
            PawnKilledSignal pawnKilledSignal,
            IDataService dataService,
            ConnectedToServerSignal connectedToServerSignal,
            DisconnectedSignal disconnectedSignal,
            MapChangedSignal mapChangedSignal,
            RoundStatsReceivedSignal roundStatsReceivedSignal,
            IPlayerCache playerCache,
            TeamScoreChangedSignal teamScoreChangedSignal,
            BuildSettings buildSettings)
        {
            _logger = logger;
            _api = api;
            _requestLoadoutSignal = requestLoadoutSignal;
            _localPawnCreatedSignal = localPawnCreatedSignal;
            _spectateRequestGrantedSignal = spectateRequestGrantedSignal;
            _joinRequestGrantedSignal = joinRequestGrantedSignal;
            _zalbenexClientLoadouts = zalbenexClientLoadouts;
            _gameTimerChangedSignal = gameTimerCahngedSignal;
            _gameStateChangedSignal = gameStateChangedSignal;
            _pawnKilledSignal = pawnKilledSignal;
            _dataService = dataService;
            _disconnectedSignal = disconnectedSignal;
            _mapChangedSignal = mapChangedSignal;
            _roundStatsReceivedSignal = roundStatsReceivedSignal;
            _playerCache = playerCache;
            _teamScoreChangedSignal = teamScoreChangedSignal;
            _buildSettings = buildSettings;

            _objectTable = new Dictionary<string, object>();
            _stringTable = new Dictionary<string, string>();

            if (_api == null)
            {
                _logger.LogError("IClientAPIService not found!");
            }
            else
            {
                _api.UserAuthenticated += OnUserAuthenticated;
            }

            if (_joinRequestGrantedSignal == null)
            {
                _logger.LogError("JoinRequestGrantedSignal could not be found!");
            }
            else
            {
                _joinRequestGrantedSignal.Register(OnJoinRequestGranted);
            }

            if (_requestLoadoutSignal == null)
            {
                _logger.LogError("RequestLoadoutSignal coult not be found!");
            }
            else
            {
                _requestLoadoutSignal.Register(OnRequestLoadout);
            }
            if (_localPawnCreatedSignal == null)
            {
                _logger.LogError("RequestLoadoutSignal coult not be found!");
            }
            else
            {
                _localPawnCreatedSignal.Register(OnLocalPawnCreatedSignal);
            }
            if (_spectateRequestGrantedSignal == null)
            {
                _logger.LogError("SpectateRequestGrantedSignal couldnt not be found!");
            }
            else
            {
                _spectateRequestGrantedSignal.Register(OnSpectateRequestGranted);
            }
            if (_zalbenexClientLoadouts == null)
            {
                _logger.LogError("ZalbenexClientLoadouts not found!");
            }
            else
            {
                _zalbenexClientLoadouts.LocalPlayerLoadoutChanged += OnLocalPlayerLoadoutChanged;
            }

            if (_gameTimerChangedSignal == null)
            {
                _logger.LogError("GameTimerChangedSignal could not be found!");
            }
            else
            {
                _gameTimerChangedSignal.Register(OnGameTimerSignalChanged);
            }

            if (_gameStateChangedSignal == null)
            {
                _logger.LogError("GameStateChangedSignal cannot be found!");
            }
            else
            {
                _gameStateChangedSignal.Register(OnGameStateChanged);
            }

            if (_pawnKilledSignal == null)
            {
                _logger.LogError("PawnKilledSignal not found!");
            }
            else
            {
                _pawnKilledSignal.Register(OnPawnKilled);
            }

            if (_dataService == null)
            {
                _logger.LogError("DataService not found!");
            }

            if (_disconnectedSignal == null)
            {
                _logger.LogError("DisconnectedSignal not found!");
            }
            else
            {
                _disconnectedSignal.Register(OnDisconnected);
            }

            if (_mapChangedSignal == null)
            {
                _logger.LogError("MapChangedSignal could not be found");
            }
            else
            {
                _mapChangedSignal.Register(OnMapChanged);
            }

            if (_roundStatsReceivedSignal == null)
            {
                _logger.LogError("RoundStatsReceivedSignal could not be found");
            }
            else
            {
                _roundStatsReceivedSignal.Register(OnRoundStatsReceived);
            }

            if (_playerCache == null)
            {
                _logger.LogError("ILocalPlayerCache could not be found!");
            }

            if (_teamScoreChangedSignal == null)
            {
                _logger.LogError("TeamScoreChangedSignal could not be found!");
            }
            else
            {
                _teamScoreChangedSignal.Register(OnTeamScoreChanged);
            }
        }

        [DelayInject]
        private IZalbenexClientService ZalbenexClientService
        {
            set => _zalbenexClientService = value;
        }

        [Inject]
        PurchaseInitializeAnalyticsSignal PurchaseInitializeAnalyticsSignal {get; set;}

        [Inject]
        PurchaseAuthorizedAnalyticsSignal PurchaseAuthorizedAnalyticsSignal {get; set;}

        [Inject]
        PurchaseFinalizedAnalyticsSignal PurchaseFinalizedAnalyticsSignal {get; set;}

        public void Initialize()
        {
            PurchaseInitializeAnalyticsSignal?.Register(OnInitPurchase);
            PurchaseAuthorizedAnalyticsSignal?.Register(OnPurchaseAuthorized);
            PurchaseFinalizedAnalyticsSignal?.Register(OnPurchaseFinalized);
        }

        public void DelayedInitialize()
        {
            if (_zalbenexClientService == null)
            {
                _logger.LogError("ZalbenexClientService could not be found!");
            }
        }

        public void Dispose()
        {
            _api.UserAuthenticated -= OnUserAuthenticated;
            _joinRequestGrantedSignal.UnRegister(OnJoinRequestGranted);
            _requestLoadoutSignal.UnRegister(OnRequestLoadout);
            _localPawnCreatedSignal.UnRegister(OnLocalPawnCreatedSignal);
            _spectateRequestGrantedSignal.UnRegister(OnSpectateRequestGranted);
            _zalbenexClientLoadouts.LocalPlayerLoadoutChanged -= OnLocalPlayerLoadoutChanged;
            _gameTimerChangedSignal.UnRegister(OnGameTimerSignalChanged);
            _gameStateChangedSignal.UnRegister(OnGameStateChanged);
            _pawnKilledSignal.UnRegister(OnPawnKilled);
            _disconnectedSignal.UnRegister(OnDisconnected);
            _mapChangedSignal.UnRegister(OnMapChanged);
            _roundStatsReceivedSignal.UnRegister(OnRoundStatsReceived);
            _teamScoreChangedSignal.UnRegister(OnTeamScoreChanged);
            PurchaseInitializeAnalyticsSignal?.UnRegister(OnInitPurchase);
            PurchaseAuthorizedAnalyticsSignal?.UnRegister(OnPurchaseAuthorized);
            PurchaseFinalizedAnalyticsSignal?.UnRegister(OnPurchaseFinalized);

            _api = null;
            _matchTelemetry = null;
            _logger = null;
            _joinRequestGrantedSignal = null;
            _requestLoadoutSignal = null;
            _localPawnCreatedSignal = null;
            _localPlayer = null;
            _spectateRequestGrantedSignal = null;
            _zalbenexClientLoadouts = null;
            _gameTimerChangedSignal = null;
            _gameStateChangedSignal = null;
            _zalbenexClientService = null;
            _pawnKilledSignal = null;
            _dataService = null;
            _disconnectedSignal = null;
            _mapChangedSignal = null;
            _roundStatsReceivedSignal = null;
            _playerCache = null;
            _teamScoreChangedSignal = null;

            PurchaseInitializeAnalyticsSignal = null;
            PurchaseAuthorizedAnalyticsSignal = null;
            PurchaseFinalizedAnalyticsSignal = null;

            _buildSettings = null;
        }

        public void Boot(int ms)
        {
            if (IsAuthenticated())
            {
                var name = "BOOT";
                var parameters = new Dictionary<string, object>(StringComparer.CurrentCulture)
                {
                    {"ms", ms},
                    {"cell", Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork},
                    {"wifi", Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork},
                };
                var result = UnityEngine.Analytics.Analytics.CustomEvent(name, parameters);
                HandleUAResult(result);
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent($"BOOT", ms);
            }
            else
            {
                _logger.LogError("Cannot fire Boot Telemetry Event -- Not Authenticated!");
            }
        }

        public void StartSceneLoad(string from, string to)
        {
            if (IsAuthenticated())
            {
                var name = "SCENE";
                var parameters = new Dictionary<string, object>(StringComparer.CurrentCulture)
                {
                    {"from", from},
                    {"to", to},
                    {"isStart", true},
                    {"cell", Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork},
                    {"wifi", Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork},
                };
                var result = UnityEngine.Analytics.Analytics.CustomEvent(name, parameters);
                HandleUAResult(result);
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent(CreateGAEvent("SCENE", "START", from, to));
            }
            else
            {
                _logger.LogError("Cannot fire Start Scene Load Telemetry Event -- Not Authenticated!");
            }
        }

        public void PressPlay()
        {
            _stringTable.Clear();
            AppsFlyer.trackRichEvent(AppsFlyerEvent("PLAY_PRESSED"), _stringTable);
        }

        public void UnlockWeapon(int weaponTypeID)
        {
            PostEvent("W_T_UNLOCK", "id", weaponTypeID.ToString());
        }

        public void CraftMod(int weaponID)
        {
            PostEvent("MOD_CRAFT", "id", weaponID.ToString());
        }

        public void RecycleMod(int weaponID)
        {
            PostEvent("MOD_RECYCLE", "id", weaponID.ToString());
        }

        public void CollectDirective(int directiveID)
        {
            PostEvent("DIR_COLLECT", "id", directiveID.ToString());
        }

        public void CompleteChallenge(int challengeID)
        {
            PostEvent("CHA_COLLECT", "id", challengeID.ToString());
        }

        public void LevelUp(int levelID)
        {
            PostEvent("LVL_UP", "id", levelID.ToString());
        }

        private void PostEvent(params string[] data)
        {
            if (data.Length < 1 || data.Length % 2 == 0)
            {
                _logger.LogError("Cannot parse the argument list, has {0} arguments but must be an event followed by key-value pairs", data.Length);
                return;
            }

            _stringTable.Clear();
            _objectTable.Clear();
            for (int i = 1; i < data.Length; i += 2)
            {
                if (!_stringTable.ContainsKey(data[i]))
                {
                    _stringTable.Add(data[i], data[i + 1]);
                    _objectTable.Add(data[i], data[i + 1]);
                }
                else
                {
                    _logger.LogError("Cannot add duplicate key to analytics event: {0}", data[i]);
                }
            }

            AppsFlyer.trackRichEvent(AppsFlyerEvent(data[0]), _stringTable);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(CreateGAEvent(data));
            var result = UnityEngine.Analytics.Analytics.CustomEvent(data[0], _objectTable);
            HandleUAResult(result);
        }

        public void CompleteSceneLoad(string from, string to, int ms)
        {
            if (IsAuthenticated())
            {
                var name = "SCENE";
                var parameters = new Dictionary<string, object>(StringComparer.CurrentCulture)
                {
                    {"from", from},
                    {"to", to},
                    {"isStart", false},
                    {"ms", ms},
                    {"cell", Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork},
                    {"wifi", Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork},
                };
                var result = UnityEngine.Analytics.Analytics.CustomEvent(name, parameters);
                HandleUAResult(result);
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent(CreateGAEvent("SCENE", "END", from, to), ms);
            }
            else
            {
                _logger.LogError("Cannot fire Completed Scene Load Telemetry Event -- Not Authenticated!");
            }
        }

        public void MatchEnd()
        {
            try
            {
                if (_matchTelemetry != null)
                {
                    if (_matchTelemetry.LastGameState == GameState.Progress
                       || _matchTelemetry.LastGameState == GameState.Overtime)
                    {
                        var json = _matchTelemetry.ToJson();
                        Debug.Log(json);

                        if (IsAuthenticated())
                        {
                            if (_matchTelemetry.PlayerLvlDelta > 0)
                            {
                                var val = _matchTelemetry.PlayerLvl + _matchTelemetry.PlayerLvlDelta;
                                GameAnalyticsSDK.GameAnalytics.NewDesignEvent(CreateGAEvent("PLAYER", "P_LVL_UP"), val);
                            }

                            foreach (var weaponSummary in _matchTelemetry.TypeSummaries())
                            {
                                GameAnalyticsSDK.GameAnalytics.NewDesignEvent(CreateGAEvent("MATCH_E", "SPAWN", _dataService.GetWeaponType(weaponSummary.ID).Name), weaponSummary.Spawns);
                                GameAnalyticsSDK.GameAnalytics.NewDesignEvent(CreateGAEvent("MATCH_E", "KILL", _dataService.GetWeaponType(weaponSummary.ID).Name), weaponSummary.Kills);
                                GameAnalyticsSDK.GameAnalytics.NewDesignEvent(CreateGAEvent("MATCH_E", "DEATH", _dataService.GetWeaponType(weaponSummary.ID).Name), weaponSummary.Deaths);
                                if (weaponSummary.LvlDelta > 0)
                                {
                                    var val = weaponSummary.Lvl + weaponSummary.LvlDelta;
                                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent(CreateGAEvent("MATCH_E", "W_T_LVL_UP", _dataService.GetWeaponType(weaponSummary.ID).Name), val);
                                }
                            }

                            var perk = _dataService.GetPerk(_matchTelemetry.PerkId);
                            if (perk != null)
                            {
                                var key = perk.Name;
                                GameAnalyticsSDK.GameAnalytics.NewDesignEvent(CreateGAEvent("MATCH_E", "SPAWN", key), _matchTelemetry.Spawns);
                                GameAnalyticsSDK.GameAnalytics.NewDesignEvent(CreateGAEvent("MATCH_E", "KILL", key), _matchTelemetry.PerkKills);
                            }

                            if (_matchTelemetry.Team != -1)
                            {
                                GameAnalyticsSDK.GameAnalytics.NewDesignEvent(
                                    CreateGAEvent("MATCH_R", _matchTelemetry.WinLossTie()));
                            }

                            if (_matchTelemetry.HadBounty != -1)
                            {
                                GameAnalyticsSDK.GameAnalytics.NewDesignEvent(CreateGAEvent("BOUNTY", "B_HAD"),
                                    _matchTelemetry.HadBounty);
                            }

                            if (_matchTelemetry.KilledBounty != -1)
                            {
                                GameAnalyticsSDK.GameAnalytics.NewDesignEvent(CreateGAEvent("BOUNTY", "B_KILL"),
                                    _matchTelemetry.KilledBounty);
                            }

                            var name = "MATCH_E";
                            var parameters = new Dictionary<string, object>(StringComparer.CurrentCulture)
                            {
                                {"data", json},
                            };
                            var result = UnityEngine.Analytics.Analytics.CustomEvent(name, parameters);
                            HandleUAResult(result);
                        }
                        else
                        {
                            _logger.LogError("Cannot fire Match Telemetry Event -- Not Authenticated!");
                        }

                        if (_localPlayer != null)
                        {
                            _localPlayer.PawnSpawned -= OnLocalPlayerSpawned;
                            _localPlayer.PawnDespawned -= OnLocalPlayerDespawned;
                            _localPlayer = null;
                        }
                        _matchTelemetry = new MatchTelemetry();
                    }
                    else
                    {
                        _logger.Log("Last GameState was " +
                         _matchTelemetry.LastGameState + ", not sending MatchTelemetry data");
                    }
                }
                else
                {
                    _logger.LogError("MatchTelemetry is null, not logging any match data!");
                }
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }

        private void InitializeGameAnalytics()
        {
            if (_buildSettings != null && _buildSettings.AnalyticsSettings != null)
            {
                var analyticsSettings = _buildSettings.AnalyticsSettings;
                var index = 0;
#region Platform Selection
#if UNITY_EDITOR
                index = 0;
#elif UNITY_ANDROID
                index = 0;
#elif UNITY_IOS
                index = 1;
#else
                index = 0;
#endif
#endregion
                var currentPlatform = analyticsSettings.GAPlatforms[index];
                GameAnalyticsSDK.GameAnalytics.SetBuildAllPlatforms(Application.version);
                GameAnalyticsSDK.GameAnalytics.Initialize(currentPlatform.GAGameKey, currentPlatform.GASecretKey);
                _logger.Log("Initializing Analytics: Platform: {0} GameKey: {1}",
                    currentPlatform.PlatformName, currentPlatform.GAGameKey);
            }
            else
            {
                _logger.LogError("Unable to find analytics settings in build settings! Generated settings: {0}", _buildSettings);
            }
        }
        private bool IsAuthenticated()
        {
            return _userId > -1;
        }

        private string CreateGAEvent(params string[] hierarchy)
        {
            string resultEvent = null;
            if (hierarchy != null && hierarchy.Length > 0)
            {
                resultEvent = string.Empty;
                for (int i = 0; i < hierarchy.Length; i++)
                {
                    if (i > 0)
                    {
                        resultEvent += ":";
                    }
                    resultEvent += hierarchy[i];
                }
            }
            return resultEvent;
        }

        private void HandleUAResult(AnalyticsResult result)
        {
            if (result == AnalyticsResult.Ok)
            {
                _logger.Log($"Unity Analytics Result: {result}");
            }
            else
            {
                _logger.LogError($"Unity Analytics: {result}");
            }
        }

        private int GetPlayerWeaponTypeLvlId(int id)
        {
            var lvl = 1;
            for (int i = 0; i < _playerCache.UserData.WeaponTypes.Length; i++)
            {
                var weaponType = _playerCache.UserData.WeaponTypes[i];
                if (weaponType.ID == id)
                {
                    lvl = weaponType.LevelID;
                }
            }

            return lvl;
        }

        private int TimeLeftToSec(double timeLeft)
        {
            return (short) Math.Ceiling(timeLeft);
        }

        private string AppsFlyerEvent(string eventName)
        {
            return (AppFlyerPrefix + eventName).ToLower();
        }

        private void OnUserAuthenticated(int userID)
        {
            _userId = userID;
            string userIdString = _userId.ToString();
            UnityEngine.Analytics.Analytics.SetUserId(userIdString);
            GameAnalyticsSDK.GameAnalytics.SetCustomId(userIdString);
            InitializeGameAnalytics();
        }

        private void OnJoinRequestGranted(int obj)
        {
            if (_matchTelemetry != null)
            {
                _matchTelemetry.Joined = 1;
            }
        }

        private void OnLocalPawnCreatedSignal(PawnFacade pawnFacade)
        {
            _localPlayer = pawnFacade;
            if (_localPlayer != null)
            {
                _localPlayer.PawnSpawned += OnLocalPlayerSpawned;
                _localPlayer.PawnDespawned += OnLocalPlayerDespawned;
                _matchTelemetry.PerkId = _localPlayer.Perk.ID;
                _matchTelemetry.Team = _localPlayer.Team == GameTeam.Team1 ? 1 : 2;
            }
            else
            {
                _logger.LogError("Invalid local player!");
            }
        }

        private void OnLocalPlayerDespawned()
        {
            if (_matchTelemetry != null && !_matchTelemetry.IsSpectating)
            {
                _matchTelemetry.Die();
            }
        }

        private void OnLocalPlayerSpawned(bool isGhosted)
        {
            if (_matchTelemetry != null && !isGhosted)
            {
                _matchTelemetry.Spawn();
                _matchTelemetry.IsSpectating = false;
            }
        }
        private void OnRequestLoadout(int id)
        {
            if (_matchTelemetry != null)
            {
                _matchTelemetry.SelectLoadout(id);
            }
        }

        private void OnSpectateRequestGranted()
        {
            if (_matchTelemetry != null)
            {
                _matchTelemetry.IsSpectating = true;
            }
        }

        private void OnLocalPlayerLoadoutChanged(LoadoutInfo[] loadoutInfo)
        {
            if (_matchTelemetry != null && loadoutInfo != null)
            {
                if (loadoutInfo.Length > 0)
                {
                    var loadoutOne = new MatchLoadoutTelemetry();
                    var loadoutTwo = new MatchLoadoutTelemetry();
                    var loadoutThree = new MatchLoadoutTelemetry();
                    var primaryOne = loadoutInfo[0].PrimaryWeapon.WeaponTypeID;
                    loadoutOne.Primary.Id = loadoutInfo[0].PrimaryWeapon.ID;
                    loadoutOne.Primary.TypeId = primaryOne;
                    loadoutOne.Primary.Lvl = GetPlayerWeaponTypeLvlId(primaryOne);

                    var secondaryOne = loadoutInfo[0].SecondaryWeapon.WeaponTypeID;
                    loadoutOne.Secondary.Id = loadoutInfo[0].SecondaryWeapon.ID;
                    loadoutOne.Secondary.TypeId = secondaryOne;
                    loadoutOne.Secondary.Lvl = GetPlayerWeaponTypeLvlId(secondaryOne);

                    var primaryTwo = loadoutInfo[1].PrimaryWeapon.WeaponTypeID;
                    loadoutTwo.Primary.Id = loadoutInfo[1].PrimaryWeapon.ID;
                    loadoutTwo.Primary.TypeId = primaryTwo;
                    loadoutTwo.Primary.Lvl = GetPlayerWeaponTypeLvlId(primaryTwo);

                    var secondaryTwo = loadoutInfo[1].SecondaryWeapon.WeaponTypeID;
                    loadoutTwo.Secondary.Id = loadoutInfo[1].SecondaryWeapon.ID;
                    loadoutTwo.Secondary.TypeId = secondaryTwo;
                    loadoutTwo.Secondary.Lvl = GetPlayerWeaponTypeLvlId(secondaryTwo);

                    var primaryThree = loadoutInfo[2].PrimaryWeapon.WeaponTypeID;
                    loadoutThree.Primary.Id = loadoutInfo[2].PrimaryWeapon.ID;
                    loadoutThree.Primary.TypeId = primaryThree;
                    loadoutThree.Primary.Lvl = GetPlayerWeaponTypeLvlId(primaryThree);

                    var secondaryThree = loadoutInfo[2].SecondaryWeapon.WeaponTypeID;
                    loadoutThree.Secondary.Id = loadoutInfo[2].SecondaryWeapon.ID;
                    loadoutThree.Secondary.TypeId = secondaryThree;
                    loadoutThree.Secondary.Lvl = GetPlayerWeaponTypeLvlId(secondaryThree);

                    _matchTelemetry.SetLoadouts(loadoutOne, loadoutTwo, loadoutThree);
                }

            }
        }

        private void OnGameTimerSignalChanged(double timeLeft)
        {
            if (_matchTelemetry != null)
            {
                if (_matchTelemetry.TimeLeftStart == -1d)
                {
                    _matchTelemetry.TimeLeftStart = TimeLeftToSec(timeLeft);
                }
                _matchTelemetry.LeftSec = TimeLeftToSec(timeLeft);
            }
        }

        private void OnGameStateChanged(GameState gameState)
        {
            switch (gameState)
            {
                case GameState.GameOver:
                    if (_matchTelemetry != null)
                    {
                        _matchTelemetry.Finished = 1;
                        _matchTelemetry.TimeLeftEnd = 0;
                    }
                    break;
                default:
                    if (gameState == GameState.Overtime ||
                        gameState == GameState.SuddenDeath)
                        return;

                    if (_matchTelemetry == null)
                    {
                        _matchTelemetry = new MatchTelemetry();
                    }
                    _matchTelemetry.Reset();
                    _matchTelemetry.PlayerLvl = _playerCache.UserData.Profile.LevelID;
                    _matchTelemetry.Valor = _playerCache.UserData.Profile.Valor;
                    if (_zalbenexClientService != null && _zalbenexClientService.GameInstance != null)
                    {
                        _matchTelemetry.IsCustom = _zalbenexClientService.GameInstance.IsCustom ? 1 : 0;
                    }
                    _matchTelemetry.LastGameState = gameState;
                    if (!_matchTelemetry.HasLocalPlayerLoadouts)
                    {
                        OnLocalPlayerLoadoutChanged(_zalbenexClientLoadouts.LocalPlayerLoadout);
                    }
                    break;
            }
        }

        private void OnPawnKilled(BasePlayerController victim, BasePlayerController instigator,
            KillInfo killInfo)
        {
            if (_matchTelemetry != null && instigator != null && victim != null &&
                instigator.IsOwner && !victim.IsOwner)
            {
                _matchTelemetry.Kill(killInfo.Weapon.ID);
            }
        }

        private void OnDisconnected(Neon.Core.Client.ConnectionStatus connectionStatus, string message)
        {
            if (_matchTelemetry != null)
            {
                _matchTelemetry.TimeLeftEnd = _matchTelemetry.LeftSec;
                MatchEnd();
            }
        }

        private void OnMapChanged(int id)
        {
            if (_matchTelemetry != null)
            {
                if (_matchTelemetry.Map == null)
                {
                    _matchTelemetry.Map = _dataService.GetMap(id).Name;
                }

                if (_matchTelemetry.Mode == -1)
                {
                    if (_zalbenexClientService != null && _zalbenexClientService.GameInstance != null)
                    {
                        _matchTelemetry.Mode = _zalbenexClientService.GameInstance.GameMode.ModeInfo.ID;
                    }
                }
            }
        }

        private void OnRoundStatsReceived(RoundEndStats roundStats)
        {
            _matchTelemetry.Finished = 1;
            _matchTelemetry.ValorDelta = roundStats.ValorDelta;
            _matchTelemetry.PlayerLvlDelta = _playerCache.UserData.Profile.LevelID - _matchTelemetry.PlayerLvl;
            _matchTelemetry.HadBounty = roundStats.HasBounty ? 1 : 0;
            _matchTelemetry.KilledBounty = roundStats.KilledBounty ? 1 : 0;

            var wlO1 = _matchTelemetry.LoadoutOne.Primary;
            wlO1.LvlDelta = GetPlayerWeaponTypeLvlId(wlO1.TypeId) - wlO1.Lvl;
            var wlO2 = _matchTelemetry.LoadoutOne.Secondary;
            wlO2.LvlDelta = GetPlayerWeaponTypeLvlId(wlO2.TypeId) - wlO2.Lvl;

            var wlT1 = _matchTelemetry.LoadoutTwo.Primary;
            wlT1.LvlDelta = GetPlayerWeaponTypeLvlId(wlT1.TypeId) - wlT1.Lvl;
            var wlT2 = _matchTelemetry.LoadoutTwo.Secondary;
            wlT2.LvlDelta = GetPlayerWeaponTypeLvlId(wlT2.TypeId) - wlT2.Lvl;

            var wlTh1 = _matchTelemetry.LoadoutThree.Primary;
            wlTh1.LvlDelta = GetPlayerWeaponTypeLvlId(wlTh1.TypeId) - wlTh1.Lvl;
            var wlTh2 = _matchTelemetry.LoadoutThree.Secondary;
            wlTh2.LvlDelta = GetPlayerWeaponTypeLvlId(wlTh2.TypeId) - wlTh2.Lvl;

            this.MatchEnd();
            if (_playerCache.UserData.Profile.LevelID > roundStats.PreviousLevelID)
            {
                LevelUp(_playerCache.UserData.Profile.LevelID);
            }
        }

        private void OnTeamScoreChanged(GameTeam gameTeam, int score)
        {
            if (_matchTelemetry != null)
            {
                if (gameTeam == GameTeam.Team1)
                    _matchTelemetry.T1Score = score;
                else
                    _matchTelemetry.T2Score = score;
            }
        }

        private void OnInitPurchase(int bundleID)
        {
            var store = RetailerUtility.GetCurrentRetailer();
            _logger.Log($"OnInitPurchase retailer: {store} bundleID: {bundleID}");
            var intString = SBM.Utility.LUTUtility.GetIntStringFromLUT(bundleID);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(CreateGAEvent("Purch_Init", store, intString));
            var result = UnityEngine.Analytics.Analytics.CustomEvent("Purch_Init", new Dictionary<string, object>
            {
                {"bundleID", bundleID},
                {"retailer", store}
            });

            AppsFlyer.trackRichEvent(AppsFlyerEvent("Purch_Init"), new Dictionary<string, string>
            {
                {"af_content_id", intString},
            });
        }

        private void OnPurchaseAuthorized(ulong orderID, int bundleID, bool isSuccessful)
        {
            var store = RetailerUtility.GetCurrentRetailer();
            _logger.Log($"OnPurchaseAuthorized retailer: {store} orderID: {orderID} bundleID: {bundleID} isSuccessful: {isSuccessful}");
            var bundle = _dataService.GetStoreBundleData(bundleID);
            if (bundle != null)
            {
                var intString = SBM.Utility.LUTUtility.GetIntStringFromLUT(bundleID);
                if (isSuccessful)
                {
                    decimal price = decimal.Parse(bundle.PriceUSD);
                    GameAnalyticsSDK.GameAnalytics.NewBusinessEvent(bundle.PriceUSD, 1, "bundle", intString, "bundle");
                    UnityEngine.Analytics.Analytics.Transaction(bundle.SKU, price, "USD", null, null, true);

                    AppsFlyer.trackRichEvent("af_purchase", new Dictionary<string, string>
                    {
                        {"af_content_id", intString},
                        {"af_content_type", "bundle"},
                        {"af_revenue", bundle.PriceUSD},
                        {"af_currency", "USD"},
                    });
                }
                else
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent(CreateGAEvent("Purch_Failed", store, intString));
                    var result = UnityEngine.Analytics.Analytics.CustomEvent("Purch_Failed", new Dictionary<string, object>
                    {
                        {"bundleID", bundleID},
                        {"retailer", store}
                    });

                    AppsFlyer.trackRichEvent(AppsFlyerEvent("Purch_Failed"), new Dictionary<string, string>
                    {
                        {"af_content_id", intString},
                    });
                }
            }
            else
            {
                _logger.LogError($"OnPurchaseAuthorized Unable to find bundle orderID: {orderID} bundleID: {bundleID} isSuccessful: {isSuccessful}");
            }
        }

        private void OnPurchaseFinalized(int bundleID)
        {
            var store = RetailerUtility.GetCurrentRetailer();
            _logger.Log($"OnPurchaseFinalized retailer: {store} bundleID: {bundleID}");
            var intString = SBM.Utility.LUTUtility.GetIntStringFromLUT(bundleID);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(CreateGAEvent("Purch_Redeem", store, intString));
            var result = UnityEngine.Analytics.Analytics.CustomEvent("Purch_Redeem", new Dictionary<string, object>
                {
                    {"bundleID", bundleID},
                    {"retailer", store}
                });

            AppsFlyer.trackRichEvent(AppsFlyerEvent("Purch_Redeem"), new Dictionary<string, string>
                {
                    {"af_content_id", intString},
                });
        }

        private ISBMLog _logger;
        private IClientAPIService _api;
        private MatchTelemetry _matchTelemetry;

        private JoinRequestGrantedSignal _joinRequestGrantedSignal;
        private RequestLoadoutSignal _requestLoadoutSignal;
        private LocalPawnCreatedSignal _localPawnCreatedSignal;
        private PawnFacade _localPlayer;
        private SpectateRequestGrantedSignal _spectateRequestGrantedSignal;
        private ZalbenexClientLoadouts _zalbenexClientLoadouts;
        private GameTimerChangedSignal _gameTimerChangedSignal;
        private GameStateChangedSignal _gameStateChangedSignal;
        private IZalbenexClientService _zalbenexClientService;
        private PawnKilledSignal _pawnKilledSignal;
        private IDataService _dataService;
        private DisconnectedSignal _disconnectedSignal;
        private MapChangedSignal _mapChangedSignal;
        private RoundStatsReceivedSignal _roundStatsReceivedSignal;
        private IPlayerCache _playerCache;
        private TeamScoreChangedSignal _teamScoreChangedSignal;
        private int _userId = -1;
        private Dictionary<string, string> _stringTable;
        private Dictionary<string, object> _objectTable;
        private BuildSettings _buildSettings;
    }
}
