/*
 * Drives the three-slot directives tray. On every late tick while the tray is active, it reads
 * each difficulty's assigned directive from the view model and passes it, with the current server
 * time, to the matching DirectiveEntry. Entries call back into CollectDirective and SkipDirective.
 * Those methods send a request through the view model, show a spinner on the clicked entry and
 * play a sound. One flag, _isWaitingForAPIResponse, is shared by refresh, collect and skip, so a
 * collect or skip is ignored while any request is pending. The response handlers clear that flag,
 * reschedule the new-directive local notification after a successful refresh or collect, start a
 * coin fountain after a collection, and hide the spinner.
 */
using System;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.LocalNotifications;
using Source.Core.Overlays;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;
using Source.Game.Atlases;
using Source.Game.UI.Menus.Armory;
using SBM;
using SBM.DependencyInjection;
using SBM.Logging;
using SBM.Tickers;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Data = SBM.WebServices.Data;

namespace Source.Game.UI.OmniMenu
{
    public sealed class DirectivesTray : SBMBehaviour, IInitialize, ILateTickable
    {
        /// <summary>
        /// Number of difficulty levels and of tray entries; difficulties run from 1 to
        /// MaxDifficulty.
        /// </summary>
        private const int MaxDifficulty = 3;
        
        /// <summary>
        /// Seconds of Time.time that must pass after a refresh request before another can be sent
        /// while the first is still pending.
        /// </summary>
        private const float MinTimeBetweenRefreshes = 15f;

        private const string DirectiveNotificationTitle = "Directive";
        private const string DirectiveNotificationDescription = "You have a new directive available!";

        /// <summary>
        /// Set when a refresh, collect or skip request goes out, and cleared by whichever response
        /// handler runs.
        /// </summary>
        private bool _isWaitingForAPIResponse;
        private Action _onAPIResponse;
        private float _nextRefreshAvailableTime;
        /// <summary>
        /// Entry whose collect or skip button started the pending request. The response handlers
        /// read it for the coin fountain origin, the reward amount, the telemetry ID and the
        /// spinner, then clear it.
        /// </summary>
        private DirectiveEntry _clickedEntry;

        [SerializeField] private List<DirectiveEntry> _directiveEntries;
        [SerializeField] private AudioEvent _collectAudioEvent;
        [SerializeField] private AudioEvent _skipAudioEvent;

        [Inject] private ServerTime ServerTime { get; set; }
        [Inject] public CustomColors CustomColors { get; private set; }
        [Inject] public BlockingMessage BlockingMessage { get; private set; }
        [Inject] private IMessageBox MessageBox { get; set; }
        [Inject] private LocalNotificationService LocalNotificationService { get; set; }
        [Inject] private IDirectivesTrayViewModel DirectivesTrayViewModel { get; set; }
        [Inject] public DirectivesAtlas DirectivesAtlas { get; private set; }
        [Inject] private CurrencyView CurrencyView { get; set; }
        [Inject] private Spinner Spinner { get; set; }
        [Inject] private CoinFountainFactory CoinFactory { get; set; }
        [Inject] private IAudioService AudioService { get; set; }

        [Inject] private TelemetryService TelemetryService { get; set; }

        public bool CanSkipDirective => DirectivesTrayViewModel.CanSkipDirective;
        public int TimeUntilNextSkip => DirectivesTrayViewModel.TimeUntilNextSkip;
        /// <summary>
        /// Called for the coin fountain started after a successful collect. When the fountain's
        /// first particle dies, the currency display refreshes with a tween. The handler then
        /// unsubscribes, so it runs only once per fountain.
        /// </summary>
        private void OnInitialParticleDeath(ParticleAttractor attractor)
        {
            CurrencyView.Refresh(tween: true);
            attractor.InitialParticleDeathEvent -= OnInitialParticleDeath;
        }

        public void Initialize()
        {
            // Entries are initialized only when exactly three are assigned and none is null.
            // Otherwise an error is logged and no entry receives a reference back to this tray.
            if (_directiveEntries.Count == MaxDifficulty && !_directiveEntries.Contains(null))
            {
                for (int i = 0; i < _directiveEntries.Count; ++i)
                {
                    _directiveEntries[i].Init(this);
                }
            }
            else
            {
                LogError($"{nameof(DirectivesTray)} has an invalid list of directive entries. Ensure there are 3 elements and none are null!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            ServerTime = null;
            CustomColors = null;
            BlockingMessage = null;
            MessageBox = null;
            LocalNotificationService = null;
            DirectivesTrayViewModel = null;
            DirectivesAtlas = null;
            CurrencyView = null;
            Spinner = null;

            TelemetryService = null;
        }

        public void LateTick()
        {
            // Entries update only while this component is active and enabled, so a hidden tray
            // does no per-frame work and sends no refresh requests.
            if (!isActiveAndEnabled)
            {
                return;
            }

            UpdateEntries();
        }

        private void UpdateEntries()
        {
            // When the server time is unknown, -1 is used instead. With nonnegative directive
            // times this keeps the refresh check below false, and the entries receive -1 as the
            // time.
            if (!ServerTime.TryGetServerTime(out long serverTime))
            {
                serverTime = -1;
            }

            // Difficulty maps to entries in reverse: with three entries, difficulty 1 goes to
            // index 2 and difficulty 3 to index 0.
            for (int difficulty = 1; difficulty <= MaxDifficulty; ++difficulty)
            {
                AssignedDirectiveData assignedDirective = DirectivesTrayViewModel.GetAssignedDirective(difficulty);
                if (assignedDirective == null)
                {
                    _directiveEntries[_directiveEntries.Count - difficulty].SetState(DirectiveEntry.State.Invalid);
                }
                else
                {
                    long nextDirectiveTime = assignedDirective.NextDirectiveTime;
                    // A collected directive whose next time has passed triggers a refresh, for
                    // example next time 1000 and server time 1001. RefreshDirectives limits how
                    // often the request is actually sent.
                    if (assignedDirective.IsCollected && serverTime > nextDirectiveTime)
                    {
                        RefreshDirectives();
                    }

                    SBM.WebServices.Data.DirectiveData directiveData = DirectivesTrayViewModel.GetDirectiveData(assignedDirective.ID);
                    int entryIndex = _directiveEntries.Count - difficulty;
                    if (0 <= entryIndex && entryIndex < _directiveEntries.Count)
                    {
                        _directiveEntries[entryIndex].UpdateEntry(assignedDirective, directiveData, serverTime);
                    }
                    else
                    {
                        LogError($"{nameof(entryIndex)} out of range! {nameof(difficulty)} + ");
                    }
                }
            }
        }

        /// <summary>
        /// Schedules one local notification for the earliest nonzero NextDirectiveTime among the
        /// assigned directives, replacing any earlier notification.
        /// </summary>
        private void UpdateLocalNotification()
        {
            long earliestNotificationTime = long.MaxValue;
            for (int difficulty = 1; difficulty <= MaxDifficulty; ++difficulty)
            {
                AssignedDirectiveData assignedDirective = DirectivesTrayViewModel.GetAssignedDirective(difficulty);
                if (assignedDirective == null)
                {
                    continue;
                }

                long nextDirectiveTime = assignedDirective.NextDirectiveTime;
                // Zero means there is no next time, so it is left out of the minimum.
                if (nextDirectiveTime == 0)
                {
                    continue;
                }

                if (nextDirectiveTime < earliestNotificationTime)
                {
                    earliestNotificationTime = nextDirectiveTime;
                }
            }

            // The old notification is cancelled first. If no time was found or the server time is
            // unknown, no notification remains scheduled.
            LocalNotificationService.CancelNotification(LocalNotificationType.NewDirectiveAvailable);
            if (earliestNotificationTime != long.MaxValue && ServerTime.TryGetServerTime(out long serverTime))
            {
                // Delay in seconds from now: an earliest time of 1000 and a server time of 940
                // give 60.
                int totalSeconds = (int)(earliestNotificationTime - serverTime);
                LocalNotificationService.ScheduleNotification(LocalNotificationType.NewDirectiveAvailable, DirectiveNotificationTitle, DirectiveNotificationDescription, totalSeconds);
            }
        }

        private void RefreshDirectives()
        {
            float time = Time.time;
            // A request is held back only while a previous one is pending and less than
            // MinTimeBetweenRefreshes has passed since it was sent. Once the response arrives, the
            // next call sends again at once.
            if (_isWaitingForAPIResponse && time < _nextRefreshAvailableTime)
            {
                return;
            }

            _nextRefreshAvailableTime = time + MinTimeBetweenRefreshes;
            _isWaitingForAPIResponse = true;
            DirectivesTrayViewModel.RefreshDirectives(OnRefreshResponse);
        }

        /// <summary>
        /// Called by an entry's collect button and ignored while any request is pending. The
        /// spinner and the sound start as soon as the request is sent, before the result is known.
        /// </summary>
        public void CollectDirective(int directiveID, DirectiveEntry clickedEntry)
        {
            if (_isWaitingForAPIResponse)
            {
                return;
            }

            _clickedEntry = clickedEntry;

            _isWaitingForAPIResponse = true;

            clickedEntry.SetCollectSpinner(Spinner, newIsActive: true);
            DirectivesTrayViewModel.CollectDirective(directiveID, OnCollectResponse);

            AudioService.Play(_collectAudioEvent);
        }

        public void SkipDirective(int directiveID, DirectiveEntry clickedEntry)
        {
            if (_isWaitingForAPIResponse)
            {
                return;
            }

            // A skip while the view model's cooldown is still running is logged as an error and
            // not sent.
            if (!DirectivesTrayViewModel.CanSkipDirective)
            {
                LogError($"{nameof(DirectivesTray)}.{nameof(SkipDirective)}() called while {nameof(CanSkipDirective)} was false!");
                return;
            }

            _clickedEntry = clickedEntry;

            _isWaitingForAPIResponse = true;

            _clickedEntry.SetSkipSpinner(Spinner, newIsActive: true);
            DirectivesTrayViewModel.SkipDirective(directiveID, OnSkipResponse);
            
            AudioService.Play(_skipAudioEvent);
        }

        private void OnRefreshResponse(DirectiveResponse response)
        {
            // The pending flag is cleared whether or not the refresh succeeded; only a successful
            // refresh reschedules the notification.
            _isWaitingForAPIResponse = false;

            if (response.Success)
            {
                UpdateLocalNotification();
            }

            _onAPIResponse?.Invoke();
            _onAPIResponse = null;
        }

        private void OnCollectResponse(DirectiveResponse response)
        {
            _isWaitingForAPIResponse = false;

            if (response.Success)
            {
                UpdateLocalNotification();
                
                // Coins fly from the clicked entry's collect button to the gold display, with the
                // emission rate set to the entry's reward amount. OnInitialParticleDeath refreshes
                // the currency count when the first coin particle dies.
                CoinFactory.StartNewCoinFountain(Transform, _clickedEntry.CollectButtonLocator.position, CurrencyView.GoldLocator, emissionRate: _clickedEntry.RewardAmount, particleType: ParticleAttractor.ParticleType.Coin, onInitialParticleDeath: OnInitialParticleDeath);
                TelemetryService.CollectDirective(_clickedEntry.DirectiveID);
            }
            else
            {
                // A failed collect shows a message with no callbacks attached.
                MessageBox.Show(
                    title: "Failed to collect",
                    message: "Please try again later!",
                    MessageBoxType.Confirm,
                    confirmText: "CONFIRM",
                    cancelText: "CANCEL",
                    confirmCallback: null,
                    cancelCallback: null);
            }

            _onAPIResponse?.Invoke();
            _onAPIResponse = null;

            // In both outcomes, the spinner is hidden and the entry released after all other
            // handling.
            _clickedEntry.SetCollectSpinner(Spinner, newIsActive: false);
            _clickedEntry = null;
        }

        private void OnSkipResponse(DirectiveResponse response)
        {
            // A skip leaves the notification unchanged. On failure it shows a message, and in both
            // outcomes the skip spinner is hidden and the entry released.
            _isWaitingForAPIResponse = false;

            if (!response.Success)
            {
                MessageBox.Show(
                    title: "Failed to skip",
                    message: "Please try again later!",
                    MessageBoxType.Confirm,
                    confirmText: "CONFIRM",
                    cancelText: "CANCEL",
                    confirmCallback: null,
                    cancelCallback: null);
            }

            _onAPIResponse?.Invoke();
            _onAPIResponse = null;

            _clickedEntry.SetSkipSpinner(Spinner, newIsActive: false);
            _clickedEntry = null;
        }
    }
}
