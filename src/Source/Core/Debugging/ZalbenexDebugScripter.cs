/*
 * Catalog of debug actions, each public method tagged [DebugButton], with dependencies supplied
 * through private [Inject] properties. Most actions build a text command starting with /sv_ and
 * fire it through SendChatMessageSignal. Commands aimed at the local player first read
 * LocalPlayerFacade and only log a message when there is none. The other actions work on the
 * client: overlay text, the FPS panel, the network graph, cameras, the cozy bar and the bounty-box
 * screen. HideGameUI and ShowGameUI share _hiddenCozy, so showing only restores a bar that hiding
 * found.
 */
using NorviRio.Core;
using NorviRio.Unity.Debugging;
using SBM;
using SBM.DependencyInjection;
using SBM.Logging;
using Source.Core.ZalbenexClientService;
using Source.Core.Connectivity;
using Source.Core.NeonService;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Signals;
using Source.Game.UI;
using Source.Game.UI.CozyBar;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.BountyBoxOpen;
using Source.Game.UI.Signals;
using UnityEngine;

namespace Source.Core.Debugging
{
    /// <summary>
    ///     Provides a set of debug scripts specific to the NorviRio.
    /// </summary>
    public sealed class ZalbenexDebugScripter : DebugScripter
    {
        //---------------------------------------------------------------------
        // Fields
        //---------------------------------------------------------------------

        private FPSDebugMenu _fpsMenu;
        /// <summary>
        /// The service and signal fields are assigned only through the [Inject] properties below,
        /// so buttons that use them directly rely on injection having run first.
        /// </summary>
        private ISBMLog _logger;

        private SendChatMessageSignal _sendChatMessage;

        private IZalbenexClientService _clientService;
        private NetworkMonitorGraph _networkMonitorGraph;

        private ApplicationReloadSignal _reloadSignal;
        private ToggleNetworkMonitorSignal _toggleNetworkMonitorSignal;
        private Overlay _overlay;
        private ConnectionFailedSignal _connectionFailedSignal;
        private INeonService _neonService;
        private IBountyOpenContext _bountyOpenContext;
        private RequestActiveMenuSignal _requestActiveMenuSignal;
        /// <summary>
        /// Stores the bar HideGameUI turned off, because FindObjectOfType returns only active
        /// objects and could not find it again for ShowGameUI.
        /// </summary>
        private CozyBarView _hiddenCozy;
        private bool showingUI;
        private IClientAPIService _clientAPIService;

        //---------------------------------------------------------------------
        // Injects
        //---------------------------------------------------------------------


        [Inject]
        private FPSDebugMenu FPSMenu
        {
            get => _fpsMenu;
            set => _fpsMenu = value;
        }

        [Inject]
        private SendChatMessageSignal SendChatMessage
        {
            get => _sendChatMessage;
            set => _sendChatMessage = value;
        }

        [Inject]
        private ISBMLog Logger
        {
            get => _logger;
            set => _logger = value;
        }

        [Inject]
        private IZalbenexClientService ZalbenexClientService
        {
            get => _clientService;
            set => _clientService = value;
        }

        [Inject]
        private NetworkMonitorGraph NetworkMonitor
        {
            get => _networkMonitorGraph;
            set => _networkMonitorGraph = value;
        }

        [Inject]
        private ApplicationReloadSignal ApplicationReloadSignal
        {
            get => _reloadSignal;
            set => _reloadSignal = value;
        }

        [Inject]
        private ToggleNetworkMonitorSignal ToggleNetworkMonitorSignal
        {
            get => _toggleNetworkMonitorSignal;
            set => _toggleNetworkMonitorSignal = value;
        }

        [Inject]
        private Overlay Overlay
        {
            get => _overlay;
            set => _overlay = value;
        }

        /// <summary>
        /// Write-only injection targets: the class reads these dependencies only through their
        /// backing fields.
        /// </summary>
        [Inject]
        private ConnectionFailedSignal ConnectionFailedSignal
        {
            set => _connectionFailedSignal = value;
        }

        [Inject]
        private INeonService NeonService
        {
            set => _neonService = value;
        }

        [Inject]
        private RequestActiveMenuSignal RequestActiveMenuSignal
        {
            set => _requestActiveMenuSignal = value;
        }

        [Inject]
        private IBountyOpenContext BountyOpenContext
        {
            set => _bountyOpenContext = value;
        }

        [Inject]
        private IClientAPIService ClientAPIService
        {
            set => _clientAPIService = value;
        }

        //---------------------------------------------------------------------
        // Debug Scripts
        //---------------------------------------------------------------------

        [DebugButton]
        public void WhatPlatformEnv()
        {
            // Shows the PlatformURL reported by the client API service as overlay text.
            _overlay.ShowText(_clientAPIService.PlatformURL);
        }

        [DebugButton]
        public void RestartGame()
        {
            // Reloading is left to the signal's listeners; this only names SceneLocation.Boot as
            // the target.
            _reloadSignal.Fire(SceneLocation.Boot);
        }

        [DebugButton]
        public void Disconnect()
        {
            _neonService.Disconnect();
        }

        [DebugButton]
        public void ServerTimeOut()
        {
            // Fires the connection-failed signal with a ConnectionTimeout status and a fixed
            // message, without any real network failure.
            _connectionFailedSignal.Fire(Neon.Core.Client.ConnectionStatus.ConnectionTimeout,
                "Connection timed out");
        }

        [DebugButton]
        public void ShowFPS()
        {
            if (_fpsMenu != null)
            {
                // Toggles: a hidden panel goes through the inherited OpenMenu, and a visible one
                // is only deactivated with Display(false).
                if (!_fpsMenu.Visible)
                {
                    OpenMenu(_fpsMenu);
                }
                else
                {
                    _fpsMenu.Display(false);
                }
            }
        }

        /// <summary>
        ///     Displays local alias overlay.
        /// </summary>
        [DebugButton]
        public void ShowAlias()
        {
            if (_overlay != null)
            {
                _overlay.ShowAlias();
            }
        }

        [DebugButton]
        public void ShowGameplayUIState()
        {
            if (_overlay != null)
            {
                _overlay.ShowGameplayUIState();
            }
        }

        [DebugButton]
        public void HideOverly()
        {
            if (_overlay != null)
            {
                _overlay.Hide();
            }
        }

        /// <summary>
        ///     Toggles the network traffic graph.
        /// </summary>
        [DebugButton]
        public void ShowNetworkGraph()
        {
            if (_networkMonitorGraph != null)
            {
                // Flips the component's enabled flag, then fires the new value, so listeners see
                // the graph's current state, for example true becoming false fires Fire(false).
                _networkMonitorGraph.enabled = !_networkMonitorGraph.enabled;

                if (_toggleNetworkMonitorSignal != null)
                {
                    _toggleNetworkMonitorSignal.Fire(_networkMonitorGraph.enabled);
                }
            }
            else
            {
                // Logger is the getter over _logger, so this goes to the same injected log as the
                // other messages.
                Logger.LogWarning("Network monitor graph not injected");
            }
        }

        [DebugButton]
        public void StartGame()
        {
            // The command text is fired unchanged through the chat signal; the /sv_ prefix marks
            // it as a server command.
            _sendChatMessage.Fire("/sv_start_game");
        }

        [DebugButton]
        public void EndGame()
        {
            _sendChatMessage.Fire("/sv_end_game");
        }

        [DebugButton]
        public void LoadMagma()
        {
            // Map numbers are sent exactly as written; the method name is the only link between a
            // number and a map.
            _sendChatMessage.Fire("/sv_change_map 1");
        }

        [DebugButton]
        public void LoadTemple()
        {
            _sendChatMessage.Fire("/sv_change_map 2");
        }

        [DebugButton]
        public void LoadSnowbase()
        {
            _sendChatMessage.Fire("/sv_change_map 4");
        }

        [DebugButton]
        public void LoadMoon()
        {
            _sendChatMessage.Fire("/sv_change_map 8");
        }

        [DebugButton]
        public void LoadCanyon()
        {
            _sendChatMessage.Fire("/sv_change_map 3");
        }

        [DebugButton]
        public void LoadDistrict()
        {
            _sendChatMessage.Fire("/sv_change_map 5");
        }

        [DebugButton]
        public void AddOneMinute()
        {
            // The argument is in seconds, positive to add time and negative to remove it.
            _sendChatMessage.Fire("/sv_add_time 60");
        }

        [DebugButton]
        public void RemoveOneMinute()
        {
            _sendChatMessage.Fire("/sv_add_time -60");
        }

        [DebugButton]
        public void TenSecondsLeft()
        {
            // Sends the timer minus ten with a minus sign in front: GameTimer 70 gives elapsed 60
            // and the command "/sv_add_time -60".
            var elapsed = _clientService.GameInstance.GameMode.GameTimer - 10d;
            _sendChatMessage.Fire("/sv_add_time -" + elapsed);
        }

        [DebugButton]
        public void ForceJetpackDeath()
        {
            _sendChatMessage.Fire("/sv_force_jetpackdeath");
        }

        [DebugButton]
        public void RemoveAllBots()
        {
            _sendChatMessage.Fire("/sv_remove_bot 100");
        }

        [DebugButton]
        public void AddOneBot()
        {
            _sendChatMessage.Fire("/sv_add_bot 1");
        }

        [DebugButton]
        public void GiveXP()
        {
            // Gives the local player 50 XP.
            if (_clientService.LocalPlayerFacade != null)
            {
                var id = _clientService.LocalPlayerFacade.PlayerID;
                _sendChatMessage.Fire($"/sv_give_xp {id} 50");
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        [DebugButton]
        public void GiveEveryoneXP()
        {
            // One command per player, each for 100 XP, with Count read again on each pass; an
            // empty list sends nothing.
            for (var i = 0; i < _clientService.Players.Count; i++)
            {
                var id = _clientService.Players[i].PlayerID;
                _sendChatMessage.Fire($"/sv_give_xp {id} 100");
            }
        }

        [DebugButton]
        public void SuperSpeedPerk()
        {
            // Each perk button sends its PerkType to ChangePerk, which needs a spawned local
            // player.
            ChangePerk(PerkType.SuperSpeed);
        }

        [DebugButton]
        public void SuperShieldPerk()
        {
            ChangePerk(PerkType.SuperShield);
        }

        [DebugButton]
        public void SelfHealPerk()
        {
            ChangePerk(PerkType.SelfHeal);
        }

        [DebugButton]
        public void TriggerHappyPerk()
        {
            ChangePerk(PerkType.TriggerHappy);
        }

        [DebugButton]
        public void SentryMachineGunPerk()
        {
            ChangePerk(PerkType.SentryMachinegun);
        }

        [DebugButton]
        public void RailgunSentryPerk()
        {
            ChangePerk(PerkType.SentryRailgun);
        }

        [DebugButton]
        public void RocketSentryPerk()
        {
            ChangePerk(PerkType.SentryRocket);
        }

        [DebugButton]
        public void AssaultDronePerk()
        {
            ChangePerk(PerkType.DroneMachinegun);
        }

        [DebugButton]
        public void LightningDronePerk()
        {
            ChangePerk(PerkType.DroneLightning);
        }

        [DebugButton]
        public void RocketDronePerk()
        {
            ChangePerk(PerkType.DroneRocket);
        }

        [DebugButton]
        public void FlameDronePerk()
        {
            ChangePerk(PerkType.DroneFlame);
        }

        [DebugButton]
        public void AirstrikeRocketsPerk()
        {
            ChangePerk(PerkType.AirstrikeRocket);
        }

        [DebugButton]
        public void AirstrikeNapalmPerk()
        {
            ChangePerk(PerkType.AirstrikeNapalm);
        }

        [DebugButton]
        public void EnableGodAndQuad()
        {
            // Each call checks for the local player on its own, so with no player the message is
            // logged twice.
            EnableGodMode();
            EnableQuadDmg();
        }

        [DebugButton]
        public void EnableGodMode()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                var id = _clientService.LocalPlayerFacade.PlayerID;
                // God mode is turned on or off with a literal true or false after the player ID.
                _sendChatMessage.Fire($"/sv_god {id} true");
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        [DebugButton]
        public void DisableGodMode()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                var id = _clientService.LocalPlayerFacade.PlayerID;
                _sendChatMessage.Fire($"/sv_god {id} false");
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        [DebugButton]
        public void EnableQuadDmg()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                var id = _clientService.LocalPlayerFacade.PlayerID;
                // Quad damage uses the same ID and true/false form as /sv_god.
                _sendChatMessage.Fire($"/sv_quad_dmg {id} true");
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        [DebugButton]
        public void DisableQuadDmg()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                var id = _clientService.LocalPlayerFacade.PlayerID;
                _sendChatMessage.Fire($"/sv_quad_dmg {id} false");
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        [DebugButton]
        public void EveryoneGodModeEnable()
        {
            var players = _clientService.Players;

            // The player count is read once into step before the loop starts.
            for (int i = 0, step = players.Count; i < step; i++)
            {
                var id = players[i].PlayerID;
                _sendChatMessage.Fire($"/sv_god {id} true");
            }
        }

        [DebugButton]
        public void EveryoneGodModeDisable()
        {
            var players = _clientService.Players;

            for (int i = 0, step = players.Count; i < step; i++)
            {
                var id = players[i].PlayerID;
                _sendChatMessage.Fire($"/sv_god {id} false");
            }
        }

        [DebugButton]
        public void StillBots()
        {
            // Bot difficulty is passed as a keyword; still, quiet, jumping, medium and hard are
            // the ones sent here.
            _sendChatMessage.Fire("/sv_bot_difficulty still");
        }

        [DebugButton]
        public void QuietBots()
        {
            _sendChatMessage.Fire("/sv_bot_difficulty quiet");
        }

        [DebugButton]
        public void JumpyBots()
        {
            _sendChatMessage.Fire("/sv_bot_difficulty jumping");
        }

        [DebugButton]
        public void MediumBots()
        {
            _sendChatMessage.Fire("/sv_bot_difficulty medium");
        }

        [DebugButton]
        public void HardBots()
        {
            _sendChatMessage.Fire("/sv_bot_difficulty hard");
        }

        [DebugButton]
        public void BotTargetMe()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                var id = _clientService.LocalPlayerFacade.PlayerID;
                // Sends the local player's ID as the bot target.
                _sendChatMessage.Fire($"/sv_bot_target {id}");
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        [DebugButton]
        public void BotTargetAuto()
        {
            // Sends 0 in place of a player ID.
            _sendChatMessage.Fire("/sv_bot_target 0");
        }

        [DebugButton]
        public void Die()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                var id = _clientService.LocalPlayerFacade.PlayerID;
                // Sends /sv_kill for the local player.
                _sendChatMessage.Fire($"/sv_kill {id}");
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        [DebugButton]
        public void MaxPerkCharge()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                var id = _clientService.LocalPlayerFacade.PlayerID;
                // Sends /sv_max_perk_charge for the local player.
                _sendChatMessage.Fire($"/sv_max_perk_charge {id}");
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        [DebugButton]
        public void HideGameUI()
        {
            // FindObjectsOfType returns only active cameras, and every one not tagged MainCamera
            // is turned off.
            var cameras = UnityEngine.Object.FindObjectsOfType<Camera>();

            foreach (var cam in cameras)
            {
                if (cam.tag != "MainCamera")
                {
                    cam.gameObject.SetActive(false);
                }
            }

            _hiddenCozy = UnityEngine.Object.FindObjectOfType<CozyBarView>();
            if (_hiddenCozy != null)
            {
                _hiddenCozy.gameObject.SetActive(false);
            }
        }

        [DebugButton]
        public void ShowGameUI()
        {
            // FindObjectsOfTypeAll also returns inactive objects, which is needed to find the
            // cameras HideGameUI turned off. Every non-main camera it finds is activated,
            // including any that HideGameUI never touched.
            var cameras = Resources.FindObjectsOfTypeAll<Camera>();

            foreach (var cam in cameras)
            {
                if (cam.tag != "MainCamera")
                {
                    cam.gameObject.SetActive(true);
                }
            }

            // Only a bar found by an earlier HideGameUI is restored; the reference stays set
            // afterwards.
            if (_hiddenCozy != null)
            {
                _hiddenCozy.gameObject.SetActive(true);
            }
        }

        [DebugButton]
        public void HidePlayerUI()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                // Does nothing when no local player is spawned.
                _clientService.LocalPlayerFacade.HidePlayerUI();
            }
        }

        [DebugButton]
        public void ShowPlayerUI()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                _clientService.LocalPlayerFacade.ShowPlayerUI();
            }
        }

        #region Bounty Screen Tests

        [DebugButton]
        public void OpenModBounty()
        {
            // The three context fields are assigned before the signal fires, so a listener that
            // handles it at once reads the new reward. Each test uses RewardID 1 and its own
            // reward type and rarity.
            _bountyOpenContext.RewardID = 1;
            _bountyOpenContext.RewardType = BountyRewardType.Mod;
            _bountyOpenContext.BoxRarity = BountyRarity.Epic;
            _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.BountyBoxOpen);
        }

        [DebugButton]
        public void OpenBlueprintBounty()
        {
            _bountyOpenContext.RewardID = 1;
            _bountyOpenContext.RewardType = BountyRewardType.WeaponBlueprint;
            _bountyOpenContext.BoxRarity = BountyRarity.Legendary;
            _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.BountyBoxOpen);
        }

        [DebugButton]
        public void OpenBadgeBounty()
        {
            _bountyOpenContext.RewardID = 1;
            _bountyOpenContext.RewardType = BountyRewardType.Badge;
            _bountyOpenContext.BoxRarity = BountyRarity.Mythic;
            _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.BountyBoxOpen);
        }

        #endregion

        #region Cheats

        [DebugButton]
        public void ForceBounty()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                var playerId = _clientService.LocalPlayerFacade.PlayerID;
                // Same local-player check as the other cheats, with the player ID as the only
                // argument.
                _sendChatMessage.Fire($"/sv_force_bounty {playerId}");
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        // Weapons

        [DebugButton]
        public void GiveBadger()
        {
            // Weapon IDs are passed unchanged to GiveWeapon; the method name is the only link
            // between an ID and a weapon.
            GiveWeapon(13);
        }

        [DebugButton]
        public void GiveBlacktusk()
        {
            GiveWeapon(2);
        }

        [DebugButton]
        public void GiveDominion()
        {
            GiveWeapon(5);
        }

        [DebugButton]
        public void GiveIronbark()
        {
            GiveWeapon(3);
        }

        [DebugButton]
        public void GiveLeviathan()
        {
            GiveWeapon(10);
        }

        [DebugButton]
        public void GiveLocust()
        {
            GiveWeapon(17);
        }

        [DebugButton]
        public void GiveLongclaw()
        {
            GiveWeapon(9);
        }

        [DebugButton]
        public void GiveLycan()
        {
            GiveWeapon(7);
        }

        [DebugButton]
        public void GiveNightfall()
        {
            GiveWeapon(12);
        }

        [DebugButton]
        public void GivePhantom()
        {
            GiveWeapon(48);
        }

        [DebugButton]
        public void GiveQuantum()
        {
            GiveWeapon(49);
        }

        [DebugButton]
        public void GiveRipper()
        {
            GiveWeapon(16);
        }

        [DebugButton]
        public void GiveThunderstorm()
        {
            GiveWeapon(18);
        }

        [DebugButton]
        public void GiveTremor()
        {
            GiveWeapon(6);
        }

        [DebugButton]
        public void GiveTyphoon()
        {
            GiveWeapon(1);
        }

        [DebugButton]
        public void GiveVelocitas()
        {
            GiveWeapon(11);
        }

        [DebugButton]
        public void GiveVenom()
        {
            GiveWeapon(19);
        }

        [DebugButton]
        public void GiveWildfyre()
        {
            GiveWeapon(20);
        }

        [DebugButton]
        public void GiveHavok()
        {
            GiveWeapon(14);
        }

        // Throwables.

        [DebugButton]
        public void GiveClusterGrenade()
        {
            // Throwables are granted through the same /sv_give_weapon command as guns.
            GiveWeapon(54);
        }

        [DebugButton]
        public void GiveEMPGrenade()
        {
            GiveWeapon(22);
        }

        [DebugButton]
        public void GiveEnforcer()
        {
            GiveWeapon(39);
        }

        [DebugButton]
        public void GiveFragGrenade()
        {
            GiveWeapon(21);
        }

        [DebugButton]
        public void GiveIncendiaryGrenade()
        {
            GiveWeapon(24);
        }

        [DebugButton]
        public void GiveMarauder()
        {
            GiveWeapon(51);
        }

        [DebugButton]
        public void GiveProximityMine()
        {
            GiveWeapon(53);
        }

        [DebugButton]
        public void GiveStickyGrenade()
        {
            GiveWeapon(23);
        }

        [DebugButton]
        public void GiveWidowblade()
        {
            GiveWeapon(25);
        }

        private void GiveWeapon(int id)
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                var playerId = _clientService.LocalPlayerFacade.PlayerID;
                // Built by concatenation: player ID 7 and weapon ID 13 give "/sv_give_weapon 7
                // 13".
                _sendChatMessage.Fire("/sv_give_weapon " + playerId + " " + id);
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        private void ChangePerk(PerkType perkType)
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                var playerId = _clientService.LocalPlayerFacade.PlayerID;
                // The perk is sent as its enum's integer value, after the player ID.
                _sendChatMessage.Fire($"/sv_change_perk {playerId} {(int)perkType}");
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        #endregion

        /// <summary>
        ///     Logs phone size.
        /// </summary>
        [DebugButton]
        public void PhoneUIDetails()
        {
            // Logs the safe-area rectangle, then width:height in pixels on a second line.
            Logger.Log($"Safe Area: :{Screen.safeArea}\r\n Screen Size: {Screen.width}:{Screen.height}");
        }
    }
}
