/*
 * Runs a chain of one-off checks each time the Home screen is shown, handling one step per pass.
 * First it offers a switch to a platform-linked account, then alias entry if the profile needs a
 * new alias, then a pending deep link, and otherwise a leaderboard fetch that can lead to a season
 * results popup. Message box buttons, the alias menu closing and the account switch result call
 * back into the chain, which restarts from the top. DeepLinkContext is shared state read here and
 * cleared once handled. MenuEventInstaller binds one eagerly created instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Source.Core.Account;
using Source.Core.ZalbenexClientService;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.Overlays;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.WebServices.Responses.Clan;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Login;
using Source.Game.UI.Menus.Armory;
using Source.Game.UI.Menus.Leaderboard;
using Source.Game.UI.OtherMenus;
using Source.Game.UI.Signals;
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Installers;
using SBM.Logging;
using UnityEngine;

namespace Source.Game.UI.Menus
{
    /// <summary>
    /// Holds at most one screen link and one game link plus a popup flag; HasPendingDeeplink gates
    /// ProcessDeepLink and is reset at its end.
    /// </summary>
    public sealed class DeepLinkContext
    {
        public bool HasPendingDeeplink = false;
        public ScreenDeepLink ScreenDeepLink;
        public GameDeepLink GameDeepLink;
        public bool OpenRazerPopup;
    }

    /// <summary>
    /// Context is passed through as the screen context, except for Profile and Clan, where it is a
    /// search string that is first resolved to an id.
    /// </summary>
    public sealed class ScreenDeepLink
    {
        public ScreenId ID;
        public ScreenTransitionType TransitionType;
        public object Context = null;
    }

    /// <summary>
    /// The room code is handed to NeonService.ConnectWithRoomCode only when no non-Home screen link
    /// is set.
    /// </summary>
    public sealed class GameDeepLink
    {
        public string RoomCode;
    }

    public sealed class MenuEventController : IInitialize, IDisposable
    {
        const string TextColor = "#ffcc33"; // orange
        /// <summary>
        /// Weapon id looked up in the player cache; the promotion popup opens only when the player
        /// has no data for it.
        /// </summary>
        const int RazerModID = 1730;
        const int MinAliasLength = 3;
        
        [Inject]
        ISBMLog Logger { get; set; }

        [Inject]
        MenuChangedSignal MenuChangedSignal { get; set; }

        [Inject]
        RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }

        [Inject]
        IClientAPIService ApiService { get; set; }

        [Inject]
        ISeasonContext SeasonContext { get; set; }

        [Inject]
        IZalbenexClientService ClientService { get; set; }

        [Inject]
        ILeaderboardContext LeaderboardContext { get; set; }

        [Inject]
        AccountService AccountService { get; set; }

        [Inject]
        IMessageBox MessageBox { get; set; }

        [Inject]
        IPlayerCache PlayerCache { get; set; }

        [Inject]
        OtherMenuSystem OtherMenuSystem { get; set; }

        [Inject]
        DORLANIXContext LoginContext { get; set; }

        [Inject]
        ApplicationReloadSignal ApplicationReloadSignal { get; set; }

        [Inject]
        OtherMenuClosedSignal OtherMenuClosedSignal { get; set; }

        [Inject]
        CurrencyView CurrencyView { get; set; }

        [Inject]
        DeepLinkContext DeepLinkContext { get; set; }

        [Inject]
        ICoroutine Coroutine { get; set; }

        [Inject]
        Source.Core.NeonService.INeonService NeonService { get; set; }

        [Inject]
        RemoteCache RemoteCache { get; set; }

        /// <summary>
        /// Guards against a second pending rewards request while one is outstanding; it is cleared
        /// when the response arrives.
        /// </summary>
        bool _isRequestingSeason = false;
        /// <summary>
        /// Season reward payload held between the rewards response and ShowSeasonPopup, which hands
        /// it to SeasonContext.
        /// </summary>
        PendingRewardPayload _season;

        /// <summary>
        /// Kept so Dispose can stop a deep link coroutine that is still running.
        /// </summary>
        SBMCoroutine _deeplinkCoroutine;

        public void Initialize()
        {
            // Null-conditional calls let the controller run with either signal absent.
            MenuChangedSignal?.Register(OnMenuChanged);
            OtherMenuClosedSignal?.Register(OnOtherMenuClosed);
        }

        /// <summary>
        /// Unregisters both signal handlers and stops a running deep link coroutine before dropping
        /// the injected references.
        /// </summary>
        public void Dispose()
        {
            MenuChangedSignal?.UnRegister(OnMenuChanged);
            OtherMenuClosedSignal?.UnRegister(OnOtherMenuClosed);
            if(_deeplinkCoroutine != null && _deeplinkCoroutine.IsRunning)
            {
                _deeplinkCoroutine.Stop();
            }

            Logger = null;
            MenuChangedSignal = null;
            RequestActiveMenuSignal = null;
            ApiService = null;
            SeasonContext = null;
            ClientService = null;
            LeaderboardContext = null;
            AccountService = null;
            MessageBox = null;
            PlayerCache = null;
            OtherMenuSystem = null;
            LoginContext = null;
            ApplicationReloadSignal = null;
            OtherMenuClosedSignal = null;
            CurrencyView = null;
            Coroutine = null;
    }

        /// <summary>
        /// Only the first matching branch runs per call. The flag is read before
        /// PromptPlatformLogin, so it reflects the state before this prompt. A switch is offered
        /// only when a platform account comes back and IsMidatorLoggedIn is false.
        /// </summary>
        void ProcessHomeTriggeredEvents()
        {
            bool hasPromptedAlready = AccountService == null || AccountService.HasPromptedPlatformLogin;
            AccountCheckPlatformResponseData account = AccountService?.PromptPlatformLogin();
            if (!hasPromptedAlready && account != null && !AccountService.IsMidatorLoggedIn)
            {

                // Accounts that need a Midator ID go through the verification menu, with LogIn set
                // and the account's id stored in LoginContext; other accounts are switched
                // directly. In both dialogs the second callback reruns this method.
                if (account.RequiresMidatorID)
                {
                    string msg = $"Do you want to load another account with <{TextColor}>Player Rank {account.LevelID}</color>? Log in with your MIDATOR ID.";
                    MessageBox.Show("Account Alert", msg, MessageBoxType.ConfirmCancelX, "YES", "CANCEL",
                        () =>
                        {
                            LoginContext.LogIn = true;
                            LoginContext.MidatorID = account.MidatorID;
                            OtherMenuSystem.Open<Login.DORLANIXVerification>();
                        },
                        ProcessHomeTriggeredEvents);
                }
                else
                {
                    // A null or empty alias is displayed as <unnamed>.
                    string playerAlias = string.IsNullOrEmpty(account.Alias) ? "<unnamed>" : account.Alias;
                    string msg = $"Do you want to load <{TextColor}>{playerAlias}</color>'s account with <{TextColor}>Player Rank {account.LevelID}</color>? WARNING: progress in the current game will be lost.";
                    MessageBox.Show("Account Alert", msg, MessageBoxType.ConfirmCancelX, "YES", "CANCEL",
                        () => { AccountService.SwitchAccount(account, OnAccountSwitched); },
                        ProcessHomeTriggeredEvents);
                }
            }
            else if (PlayerCache != null && PlayerCache.UserData.Profile.NeedNewAlias)
            {
                // Alias entry comes before deep links; closing that menu triggers
                // OnOtherMenuClosed, which restarts this chain.
                OtherMenuSystem.Open<EnterAliasName>();
            }
            else if(DeepLinkContext.HasPendingDeeplink)
            {
                // The deep link runs from a coroutine, and the handle is stored for Dispose.
                _deeplinkCoroutine = Coroutine.SBMStartCoroutine(ProcessDeepLinkCoroutine());
            }
            else if (LeaderboardContext != null)
            {
                // OnLeaderboardReceived unregisters itself after the first update, so each Home
                // visit handles one leaderboard result.
                LeaderboardContext.RegisterForLeaderboardUpdates(OnLeaderboardReceived);
                LeaderboardContext.UpdateLeaderboard();
            }
        }

        System.Collections.IEnumerator ProcessDeepLinkCoroutine()
        {
            // Yielding once defers ProcessDeepLink until the coroutine is next resumed, outside
            // the call that started it.
            yield return null;
            ProcessDeepLink();
        }

        /// <summary>
        /// Process the desired deep link before showing the desired screen
        /// At the time this method will execute network calls to resolve the desired screen context
        /// </summary>
        void ProcessDeepLink()
        {
            // Guards against running without a link, such as a second run after the flag was
            // cleared.
            if(DeepLinkContext.HasPendingDeeplink == false)
            {
                Logger.LogError("Invalid state, trying to process empty deeplink");
                return;
            }

            ScreenDeepLink screenContext = DeepLinkContext.ScreenDeepLink;
            GameDeepLink gameContext = DeepLinkContext.GameDeepLink;

            // A screen link pointing at Home is skipped, and a game link is used only when there
            // is no other screen link.
            if (screenContext != null && 
                screenContext.ID != ScreenId.Home)
            {
                // Handle Special deeplinks with contexts that are different from what is in the deeplink
                if(screenContext.ID == ScreenId.Profile && screenContext.Context != null)
                {
                    // The context is cast to string and used as the search term. On success the
                    // screen opens with the found UserID as its context instead of that string.
                    // Other users are stored in RemoteCache first; the local player is not.
                    ApiService.SearchUser((string)screenContext.Context, response =>
                    {
                        if(response.Success)
                        {
                            if (response.Data.User != null)
                            {
                                if (response.Data.User.UserID != PlayerCache.UserData.Profile.UserID)
                                    RemoteCache.SetUser(response.Data.User, false);

                                RequestActiveMenuSignal?.Fire(screenContext.TransitionType, screenContext.ID, true, response.Data.User.UserID);
                            }
                            else
                            {
                                MessageBox.Show("Error", $"Could not find user '{screenContext.Context}'", MessageBoxType.Confirm, "CONFIRM", "CANCEL", null, null);
                            }
                        }
                        else
                        {
                            MessageBox.ShowServerError(response);
                        }
                    });
                }
                else if(screenContext.ID == ScreenId.Clan && screenContext.Context != null)
                {
                    // Only the first clan in the results is used. It is cached unless it is the
                    // player's own clan. Its full member list is then requested, and the screen
                    // opens with the ClanID once that data arrives.
                    ApiService.SearchClan((string)screenContext.Context, (SearchClanResponse response) =>
                    {
                        if(response.Success)
                        {
                            if(response.Data.Clans.Length > 0)
                            {
                                ClanData clan = response.Data.Clans[0];
                                if (clan.ClanID != PlayerCache.UserData.Profile.ClanID)
                                    RemoteCache.SetClan(clan, false);

                                RemoteCache.RequestFullClanWithMembers(clan.ClanID, (data) =>
                                    {
                                        if (data != null)
                                        {
                                            RequestActiveMenuSignal?.Fire(screenContext.TransitionType, screenContext.ID, true, clan.ClanID);
                                        }
                                        else
                                        {
                                            MessageBox.Show("Error", $"Could not find clan '{screenContext.Context}'", MessageBoxType.Confirm, "CONFIRM", "CANCEL", null, null);
                                        }
                                    } );
                            }
                            else
                            {
                                MessageBox.Show("Error", $"Could not find clan '{screenContext.Context}'", MessageBoxType.Confirm, "CONFIRM", "CANCEL", null, null);
                            }
                        }
                        else
                        {
                            MessageBox.ShowServerError(response);
                        }
                    });
                }
                else
                {
                    RequestActiveMenuSignal?.Fire(screenContext.TransitionType, screenContext.ID, true, screenContext.Context);
                }
            }
            else if(gameContext != null)
            {
                NeonService.ConnectWithRoomCode(gameContext.RoomCode, null);
            }

            // Checked independently of the screen and game links, so the popup can open alongside
            // either.
            if(DeepLinkContext.OpenRazerPopup)
            {
                if (PlayerCache.GetPlayerWeaponData(RazerModID) == null)
                {
                    OtherMenuSystem.Open<Razer.RazerPromotionPopup>();
                }
            }

            // Cleared at the end of this method, whether or not the search callbacks have run yet.
            DeepLinkContext.HasPendingDeeplink = false;
        }

        /// <summary>
        /// Moves the stored season payload into SeasonContext, if one is present, and clears it
        /// here before pushing the SeasonResults screen.
        /// </summary>
        void ShowSeasonPopup()
        {
            if (SeasonContext != null)
            {
                SeasonContext.LastSeasonData = _season;
                _season = null;
            }

            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.SeasonResults);
        }

        /// <summary>
        /// Only EnterAliasName closing continues the chain; other menus closing are ignored.
        /// </summary>
        private void OnOtherMenuClosed(Type menuType)
        {
            // The display name was set, so we can check the next one(s) in the chain
            if (menuType == typeof(EnterAliasName))
            {
                ProcessHomeTriggeredEvents();
            }
        }

        /// <summary>
        /// Leaving Home for any other screen unregisters the leaderboard handler, so a later
        /// leaderboard update does not start the season flow away from Home.
        /// </summary>
        private void OnMenuChanged(MenuChangeData menuChangeData)
        {
            if(menuChangeData.NewScreen == ScreenId.Home)
            {
                ProcessHomeTriggeredEvents();
            }
            else if(LeaderboardContext != null)
            {
                LeaderboardContext.UnRegisterForLeaderboardUpdates(OnLeaderboardReceived);
            }
        }

        /// <summary>
        /// Three success statuses require reloading from the Boot scene. Success_Current and
        /// unknown statuses only log and fall through to rerunning the chain, which also happens
        /// when the reload signal is missing.
        /// </summary>
        private void OnAccountSwitched(AccountSwitchResponse response)
        {
            if (response.Success)
            {
                bool reloadApplication = false;
                switch (response.Data.AccountStatus)
                {
                    case AccountStatus.Success_Current:
                        // Should not happen
                        Logger.LogError("Account is current, why are we trying to switch to the account we are already on? " + response.Data.AccountStatus);
                        break;

                    case AccountStatus.Success_Current_Restart_Game:
                    case AccountStatus.Success_Switch_Alias:
                    case AccountStatus.Success_Switch_Midator_ID:
                        reloadApplication = true;
                        break;

                    default:
                        Logger.LogError("Unsupported AccountStatus: " + response.Data.AccountStatus);
                        break;
                }

                if (reloadApplication && ApplicationReloadSignal != null) // The alias is different, so we need to reload the application so we don't get undefined behaviour
                {
                    ApplicationReloadSignal.Fire(SceneLocation.Boot);
                }
                else
                {
                    ProcessHomeTriggeredEvents();
                }
            }
            else
            {
                // Both buttons of the error dialog resume the chain.
                MessageBox?.Show("Error", "The account could not be switched.", MessageBoxType.Confirm, "OK", "CANCEL",
                    ProcessHomeTriggeredEvents,
                    ProcessHomeTriggeredEvents);
            }
        }

        private void OnLeaderboardReceived(LeaderboardContextData leaderboardData)
        {
            // We already processed the response once to determine if the season info received should be processed:
            if (LeaderboardContext != null)
            {
                LeaderboardContext.UnRegisterForLeaderboardUpdates(OnLeaderboardReceived);
            }

            // if no data, or it's a new season, show the season info
            bool alreadyConnected = ClientService != null && ClientService.Connected;
            bool newSeason = LeaderboardContext != null && LeaderboardContext.IsNewSeason;
            // Rewards are requested only when the client service is not connected, the leaderboard
            // marks a new season and no request is in flight.
            if (!alreadyConnected && newSeason && !_isRequestingSeason)
            {
                _isRequestingSeason = true;
                ApiService.GetPendingRewards(OnPendingRewardsReceived);
            }
        }

        private void OnPendingRewardsReceived(PendingRewardsResponse response)
        {
            // Reset before any early return, so a failed response allows a later request.
            _isRequestingSeason = false;
            if (!response.Success)
            {
                return;
            }

            if (response.Data == null || response.Data.Items == null)
            {
                Logger.LogError("Pending rewards data was malformed: " + response);
                return;
            }

            // IsNewSeason is cleared once valid rewards data arrives, whether or not it holds a
            // season payload, so later leaderboard results do not start another request unless the
            // flag is set again.
            if (LeaderboardContext != null)
            {
                LeaderboardContext.IsNewSeason = false;
            }
            for (int i = 0; i < response.Data.Items.Length; ++i)
            {
                PendingRewardData data = response.Data.Items[i];
                PendingRewardPayload payload = data.ParsePayload();
                if (payload != null)
                {
                    // The first payload of type season is used and the loop stops. The popup is
                    // skipped if the client service is connected, but the currency view is
                    // refreshed either way.
                    if (payload.Type == "season")
                    {
                        _season = payload;
                        bool alreadyConnected = ClientService.Connected;
                        if (!alreadyConnected && LeaderboardContext != null && _season != null)
                        {
                            ShowSeasonPopup();
                        }

                        if (CurrencyView != null)
                        {
                            CurrencyView.Refresh(false);
                        }
                        break;
                    }
                }
                else
                {
                    // Items that cannot be parsed are logged and skipped.
                    Logger.LogError("Could not parse pending rewards payload: " + data);
                }
            }
        }
    }

    /// <summary>
    /// Binds one MenuEventController, created at install time rather than on first request.
    /// </summary>
    public sealed class MenuEventInstaller : MonoInstaller
    {
        public override void InstallBindings(SBM.DependencyInjection.Containers.IContainer container)
        {
            container.Bind<MenuEventController>().AsSingle<MenuEventController>().NonLazy();   
        }
    }
}
