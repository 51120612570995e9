/*
 * Shows bounty chest slots in a menu, keeps each slot's layout and countdown in step with server
 * time, and handles presses that start decrypting, buy a chest early or collect a finished one.
 * Awake subscribes to each entry's press event. OnEnable fills the entries with slots from the
 * view model and picks their layouts. Tick rebuilds layouts when server time becomes available or
 * is lost, and otherwise only refreshes countdowns. A press records the slot in _pressedSlotID,
 * which blocks further presses until the matching response handler resets it. When a bounty award
 * signal arrives, a coroutine flies a box into the slot's entry, refreshes the layouts and may ask
 * the menu to close.
 */
using SBM;
using SBM.DependencyInjection;
using SBM.Tickers;
using Source.Core.Caches;
using Source.Core.LocalNotifications;
using Source.Core.Overlays;
using Source.Core.Tweens;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Menus;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.OmniMenu
{
    public sealed class BountyCollection : SBMBehaviour, IInitialize, ITickable
    {
        /// <summary>
        /// Timings in seconds: the flight tween length, the spin at the start locator before the
        /// flight, and the wait after landing before the menu is asked to close.
        /// </summary>
        private const float AnimateBountyDuration = 0.9f;
        private const float AnimateBountyStartDelay = 0.8f;
        private const float AnimateBountyEndDelay = 0.5f;

        /// <summary>
        /// Platform error code that OnBuyBountyNow answers with a dedicated paragon message instead
        /// of the generic server error.
        /// </summary>
        private const int NotEnoughParagonErrorCode = 2005;

        /// <summary>
        /// Hashed once so the bounty box Animator's Rarity float can be set without a string lookup
        /// on each award.
        /// </summary>
        private static readonly int RarityParam = Animator.StringToHash("Rarity");

        /// <summary>
        /// Title and body passed to the local notification that ScheduleBountyNotification queues
        /// for when a decrypting chest becomes ready.
        /// </summary>
        private const string BountyNotificationTitle = "Bounty";
        private const string BountyNotificationDescription = "One of your bounty chests is ready to open!";

        #region References
        private ServerTime _serverTime;
        private UnityEngine.Transform _bountyBoxTransform;
        /// <summary>
        /// Last known result of TryGetServerTime. Tick compares each new result against it, so a
        /// full layout rebuild happens only when availability changes.
        /// </summary>
        private bool _hasServerTime;

        // Animation
        [SerializeField]
        private BountyEntry[] _entries;
        [SerializeField]
        private Animator _bountyBox;
        [SerializeField]
        private Transform _animateStartLocator;

        /// <summary>
        /// _animateTween runs from 0 to 1, drives the scale lerp and decides when the flight ends.
        /// The X, Y and Z tweens move each position component separately, so Y can use a different
        /// easing.
        /// </summary>
        private ITween<float> _animateTween;
        private ITween<float> _animateXTween;
        private ITween<float> _animateYTween;
        private ITween<float> _animateZTween;

        private BountyAwardSignal _bountyAwardSignal;
        private NavSelectedSignal _navSelectedSignal;
        private OmniMenuStateSignal _omniMenuStateSignal;

        #endregion References

        private IDataService _dataService;
        private IMessageBox _messageBox;
        private LocalNotificationService _localNotificationService;
        private Source.Game.UI.Signals.RequestActiveMenuSignal _requestActiveMenuSignal;
        private Source.Core.Caches.Pathing _pathing;
        private IBountyCollectionViewModel _bountyCollectionViewModel;
        private SpinnerBlocker _blocker;

        /// <summary>
        /// A value of -1 means no server request is pending. Any other value is the slot whose
        /// response is awaited, and presses are ignored until a handler resets it. _pressedPackID
        /// keeps the pack for the open-context step after a collect.
        /// </summary>
        private int _pressedSlotID = -1;
        private int _pressedPackID = -1;

        #region Initialization
        [Inject]
        private ServerTime ServerTime { set { _serverTime = value; } }

        [Inject]
        private ITween<float> AnimateTween { set { _animateTween = value; } }

        [Inject]
        private ITween<float> AnimateXTween { set { _animateXTween = value; } }

        [Inject]
        private ITween<float> AnimateYTween { set { _animateYTween = value; } }

        [Inject]
        private ITween<float> AnimateZTween { set { _animateZTween = value; } }

        [Inject]
        private BountyAwardSignal BountyAwardSignal { set { _bountyAwardSignal = value; } }

        [Inject]
        private NavSelectedSignal NavSelectedSignal { set { _navSelectedSignal = value; } }

        [Inject]
        private OmniMenuStateSignal OmniMenuStateSignal { set { _omniMenuStateSignal = value; } }

        [Inject]
        private IDataService DataService { set { _dataService = value; } }

        [Inject]
        private IMessageBox MessageBox { get { return _messageBox; } set { _messageBox = value; } }

        [Inject]
        private LocalNotificationService LocalNotificationService { set { _localNotificationService = value; } }

        [Inject]
        private Source.Game.UI.Signals.RequestActiveMenuSignal RequestActiveMenuSignal { set { _requestActiveMenuSignal = value; } }

        [Inject]
        private Source.Core.Caches.Pathing Pathing { set { _pathing = value; } }

        [Inject]
        private Spinner Spinner { get; set; }

        [Inject]
        private Source.Game.UI.Menus.Armory.CurrencyView CurrencyView { get; set; }

        [Inject]
        private IBountyCollectionViewModel BountyCollectionViewModel { set { _bountyCollectionViewModel = value; } }

        [Inject]
        private SpinnerBlocker Blocker { set { _blocker = value; } }

        /// <summary>
        /// Each subscription made here is removed in OnDestroy. The box stays hidden until an award
        /// animation shows it, and its transform is cached for the coroutine.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            //Register interactions
            for (int i = 0; i < _entries.Length; ++i)
            {
                _entries[i].BountyEntryPressed += OnBountyEntryPressed;
            }

            if (_bountyBox != null)
            {
                _bountyBox.gameObject.SetActive(false);
                _bountyBoxTransform = _bountyBox.transform;
            }
        }

        /// <summary>
        /// Registers for award signals. Without an injected signal, no award animation ever starts.
        /// </summary>
        public void Initialize()
        {
            if (_bountyAwardSignal == null)
            {
                return;
            }

            _bountyAwardSignal.Register(OnAnimateBounty);
        }

        /// <summary>
        /// Repopulates every time the menu is shown, so the slots reflect the current cache.
        /// </summary>
        private void OnEnable()
        {
            Populate();
        }

        /// <summary>
        /// Hides the input blocker when the menu is disabled, so it is not left up if the animation
        /// coroutine is cut short.
        /// </summary>
        private void OnDisable()
        {
            if (_blocker != null)
            {
                _blocker.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Locked layouts depend on whether server time is available, so a change in availability
        /// triggers a full rebuild. While time stays available, only the countdowns of Decrypting
        /// entries are updated.
        /// </summary>
        public void Tick()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            long now;
            bool hasServerTime = _serverTime.TryGetServerTime(out now);

            if (_hasServerTime != hasServerTime)
            {
                _hasServerTime = hasServerTime;
                RefreshLayouts();
            }
            else if (_hasServerTime)
            {
                UpdateClocks(now);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            for (int i = 0; i < _entries.Length; ++i)
            {
                _entries[i].BountyEntryPressed -= OnBountyEntryPressed;
            }

            if (_bountyAwardSignal != null)
            {
                _bountyAwardSignal.UnRegister(OnAnimateBounty);
            }
            
            _serverTime = null;
            _bountyAwardSignal = null;
            _navSelectedSignal = null;
            _omniMenuStateSignal = null;
            _messageBox = null;
            _localNotificationService = null;
            _requestActiveMenuSignal = null;
            _pathing = null;
            Spinner = null;
            CurrencyView = null;
        }
        #endregion Initialization

        #region Animation
        /// <summary>
        /// The GuidedPlay nav selection is fired first. The animation runs only if this component
        /// is active and enabled; otherwise no animation runs and the blocker is not shown.
        /// </summary>
        public void OnAnimateBounty(int slotID)
        {
            _navSelectedSignal.Fire(OmniNav.GuidedPlay);

            if (isActiveAndEnabled)
            {
                StartCoroutine(AnimateBountyCoroutine(slotID));
            }
        }
        #endregion Animation

        /// <summary>
        /// Slot IDs are 1-based, so entry i shows slot i + 1. With three entries, slots 1, 2 and 3
        /// are fetched. Layouts are rebuilt afterwards even if the view model is missing.
        /// </summary>
        private void Populate()
        {
            if (_bountyCollectionViewModel != null)
            {
                for (int i = 0; i < _entries.Length; ++i)
                {
                    int slotID = i + 1;
                    _entries[i].BountySlot = _bountyCollectionViewModel.GetBountySlot(slotID);
                }
            }

            RefreshLayouts();
        }

        /// <summary>
        /// Picks a layout for each entry from its slot and server time. It does nothing when no
        /// ServerTime was injected.
        /// </summary>
        private void RefreshLayouts()
        {
            if (_serverTime == null)
            {
                return;
            }

            long now;
            _hasServerTime = _serverTime.TryGetServerTime(out now);

            // First pass: find out whether any full slot is decrypting, because while one is, the
            // other full slots cannot start and are shown as Locked.
            bool hasDecryption = false;
            if (_hasServerTime == true)
            {
                for (int i = 0; i < _entries.Length; ++i)
                {
                    BountySlot slot = _entries[i].BountySlot;
                    if (slot != null && slot.IsFull == true && slot.IsDecrypting == true)
                    {
                        hasDecryption = true;
                        break;
                    }
                }
            }
            
            for (int i = 0; i < _entries.Length; ++i)
            {
                BountyEntry entry = _entries[i];
                BountySlot slot = _entries[i].BountySlot;

                // Entries without a slot keep whatever layout they had.
                if (slot == null)
                {
                    continue;
                }

                if (slot.IsFull == false)
                {
                    entry.SetLayout(BountyEntryLayout.Empty);
                    continue;
                }

                // These stay 0 when the pack is not found, so the entry is laid out with zero cost
                // and durations.
                int costPerInterval = 0;
                int openDuration = 0;
                int minutesPerInterval = 0;

                if (slot.IsFull == true)
                {
                    var pack = _dataService.GetPack(slot.PackID);

                    if( pack != null )
                    {
                        costPerInterval = pack.CostPerInterval;
                        openDuration = pack.OpenTimeInMinutes;
                        minutesPerInterval = pack.MinutesPerInterval;
                    }
                }

                // Without server time, every full slot is Locked, because a countdown cannot be
                // computed.
                if (_hasServerTime == false)
                {
                    entry.SetLayout(BountyEntryLayout.Locked, costPerInterval, openDuration, minutesPerInterval);
                }
                else if( slot.IsDecrypting == false )
                {
                    if (hasDecryption == true)
                    {
                        entry.SetLayout(BountyEntryLayout.Locked, costPerInterval, openDuration, minutesPerInterval);
                    }
                    else
                    {
                        entry.SetLayout(BountyEntryLayout.AvailableToDecrypt, costPerInterval, openDuration, minutesPerInterval);
                    }
                }
                else
                {
                    // The countdown is applied at once, and it may switch the entry straight to
                    // Decrypted if the ready time has already passed.
                    entry.SetLayout(BountyEntryLayout.Decrypting, costPerInterval, openDuration, minutesPerInterval);
                    UpdateCountdown(entry, now);
                }
            }
        }

        /// <summary>
        /// Only Decrypting entries are touched. Once an entry flips to Decrypted, later ticks skip
        /// it until the next layout rebuild.
        /// </summary>
        private void UpdateClocks(long now)
        {
            for (int i = 0; i < _entries.Length; ++i)
            {
                if (_entries[i].Layout != BountyEntryLayout.Decrypting)
                {
                    continue;
                }

                UpdateCountdown(_entries[i], now);
            }
        }

        /// <summary>
        /// The remaining time is ReadyBy minus now, treated as seconds. For example, ReadyBy 1000
        /// and now 940 show 60. From now 1000 onward, the entry becomes Decrypted.
        /// </summary>
        private static void UpdateCountdown(BountyEntry entry, long now)
        {
            BountySlot slot = entry.BountySlot;

            int secondsLeft = (int)(slot.ReadyBy - now);

            if (secondsLeft > 0)
            {
                entry.SetCountdown(secondsLeft);
            }
            else
            {
                entry.SetLayout(BountyEntryLayout.Decrypted);
            }
        }

        /// <summary>
        /// Clears the spinner on every entry, because the entry that showed it is not recorded.
        /// </summary>
        private void StopSpinners()
        {
            for (int i = 0; i < _entries.Length; ++i)
            {
                _entries[i].SetSpinner(Spinner, false);
            }
        }

        #region Animate Bounty
        private void HideBlocker()
        {
            if (_blocker != null)
            {
                _blocker.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Animate one of the bounties to the bounty box
        /// </summary>
        /// <param name="slotID">SlotID from the API, this is a 1 based index</param>
        private IEnumerator AnimateBountyCoroutine(int slotID)
        {
            // Slot is 1 based index
            int index = slotID - 1;
            
            // The blocker goes up before validation. Each guard below hides it again before
            // exiting.
            if (_blocker != null)
            {
                _blocker.SetActive(true, string.Empty);
            }

            if (index >= _entries.Length)
            {
                HideBlocker();
                yield break;
            }

            if (_bountyBox == null || _bountyBoxTransform == null)
            {
                HideBlocker();
                yield break;
            }

            if( _navSelectedSignal == null || _omniMenuStateSignal == null )
            {
                HideBlocker();
                yield break;
            }

            if (_animateTween == null || _animateStartLocator == null || _animateXTween == null || _animateYTween == null)
            {
                HideBlocker();
                yield break;
            }   

            BountyEntry entry = _entries[index];

            //Set start origin of the box
            Vector3 start = _animateStartLocator.position;
            // The start scale is the box's resting scale multiplied component-wise by the
            // locator's local scale, and the flight lerps back to the resting scale. A resting
            // scale of (1,1,1) with a locator at (0.5,0.5,0.5) starts at half size.
            Vector3 origScale = _bountyBoxTransform.localScale;
            origScale.Scale(_animateStartLocator.localScale);
            Vector3 endScale = _bountyBoxTransform.localScale;
            
            // The slot is shown empty while the box flies into it. The layout is rebuilt from the
            // cache after landing.
            entry.SetLayout(BountyEntryLayout.Empty);
            _bountyBox.gameObject.SetActive(true);

            _bountyBoxTransform.position = start;
            _bountyBoxTransform.localScale = origScale;
            
            _bountyBoxTransform.rotation = Quaternion.Euler(-10, 0, 0);

            if( entry.BountySlot != null )
            {
                Pack pack = _dataService.GetPack(entry.BountySlot.PackID);

                if( pack != null )
                {
                    // The rarity enum value minus one is used as the animator's rarity index. For
                    // example, a rarity value of 3 sets 2.
                    _bountyBox.SetFloat(RarityParam, (int)pack.Rarity - 1);
                }
            }

            // For the start delay, the box tracks the locator's current position and spins about Y
            // at 100 degrees per second.
            float start2 = Time.time;
            while (Time.time - start2 < AnimateBountyStartDelay)
            {
                _bountyBoxTransform.position = _animateStartLocator.position;
                _bountyBoxTransform.Rotate(new Vector3(0, -100, 0) * Time.deltaTime);
                yield return null;
            }

            // The target is read after the delay, so it uses the entry locator's position at that
            // moment.
            Vector3 finish = entry.BountyBoxLocator.position;

            //Tween cube to bounty box
            _animateTween.Start(0.0f, 1.0f, EasingTypes.BackIn, AnimateBountyDuration);
            // Y eases with CubicOut while X and Z use BackIn, so the box arcs instead of moving in
            // a straight line. All four tweens share one duration.
            _animateXTween.Start(start.x, finish.x, EasingTypes.BackIn, AnimateBountyDuration);
            _animateYTween.Start(start.y, finish.y, EasingTypes.CubicOut, AnimateBountyDuration);
            _animateZTween.Start(start.z, finish.z, EasingTypes.BackIn, AnimateBountyDuration);

            // The tweens are updated by hand each frame. The loop ends when the 0-to-1 tween stops
            // running, and the others share its duration.
            while (_animateTween.State == TweenState.Running)
            {
                _animateTween.Update();
                _animateXTween.Update();
                _animateYTween.Update();
                _animateZTween.Update();

                _bountyBoxTransform.position = new Vector3(_animateXTween.Value, _animateYTween.Value, _animateZTween.Value);
                _bountyBoxTransform.localScale = Vector3.Lerp(origScale,endScale,_animateTween.Value);
                _bountyBoxTransform.Rotate(new Vector3(0, -100, 0) * Time.deltaTime);

                yield return null;
            }

            _bountyBox.gameObject.SetActive(false);

            // Rebuilds the layouts from cached slot data, replacing the temporary Empty layout set
            // before the flight.
            RefreshLayouts();

            if (index < _entries.Length)
            {
                BountyEntryLayout entryLayout = _entries[index].Layout;
                // If the new chest is already Decrypted, or Locked because another chest is
                // decrypting or server time is missing, the menu is asked to close after a short
                // pause.
                if (entryLayout == BountyEntryLayout.Decrypted || entryLayout == BountyEntryLayout.Locked)
                {
                    float start3 = Time.time;
                    while (Time.time - start3 < AnimateBountyEndDelay)
                    {
                        yield return null;
                    }

                    _omniMenuStateSignal.Fire(OmniMenuState.CloseRequested);
                }
            }
            
            if (_blocker != null)
            {
                _blocker.gameObject.SetActive(false);
            }
        }
        #endregion Animate Bounty

        /// <summary>
        /// Reads the slot again through the view model using _pressedSlotID. It must run before the
        /// handler resets that field to -1. The notification is scheduled only for a full,
        /// decrypting slot with time still left.
        /// </summary>
        private void ScheduleBountyNotification()
        {
            if( _localNotificationService != null && _bountyCollectionViewModel != null )
            {
                long now;
                bool gotTime = _serverTime.TryGetServerTime(out now);
                if (gotTime == true)
                {
                    BountySlot slot = _bountyCollectionViewModel.GetBountySlot(_pressedSlotID);
                    if (slot != null && slot.IsFull == true && slot.IsDecrypting == true)
                    {
                        int secondsUntilUnlock = (int)(slot.ReadyBy - now);

                        if (secondsUntilUnlock > 0)
                        {
                            _localNotificationService.ScheduleNotification(LocalNotificationType.BountyReady, BountyNotificationTitle, BountyNotificationDescription, secondsUntilUnlock);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels by notification type, so any pending bounty-ready notification is removed.
        /// </summary>
        private void CancelBountyNotification()
        {
            if( _localNotificationService != null )
            {
                _localNotificationService.CancelNotification(LocalNotificationType.BountyReady);
            }
        }

        #region Event Handlers
        /// <summary>
        /// Only one request can be pending at a time. The spinner is shown on the pressed entry,
        /// and the entry's current layout decides which server call is made.
        /// </summary>
        public void OnBountyEntryPressed(BountyEntry entry)
        {
            if (_pressedSlotID != -1)
            {
                return;
            }
            
            entry.SetSpinner(Spinner, true);

            switch (entry.Layout)
            {
                case BountyEntryLayout.AvailableToDecrypt:
                    _pressedSlotID = entry.BountySlot.SlotID;
                    // Starts decrypting the chest. OnStartBounty refreshes layouts and schedules
                    // the ready notification.
                    _bountyCollectionViewModel.UnlockBounty(_pressedSlotID, OnStartBounty);
                    break;

                case BountyEntryLayout.Decrypting:
                    _pressedSlotID = entry.BountySlot.SlotID;
                    _pressedPackID = entry.BountySlot.PackID;
                    // Buys the chest before its timer ends. The pack ID is kept so the open screen
                    // can show the box rarity and reward.
                    _bountyCollectionViewModel.CollectBountyWithCurrency(_pressedSlotID, OnBuyBountyNow);
                    break;

                case BountyEntryLayout.Decrypted:
                    _pressedSlotID = entry.BountySlot.SlotID;
                    _pressedPackID = entry.BountySlot.PackID;
                    // Collects a chest whose timer has finished. OnOpenBounty then opens the
                    // reward screen.
                    _bountyCollectionViewModel.CollectBounty(_pressedSlotID, OnOpenBounty);
                    break;

                default:
                    LogError("Unsupported bounty pressed event layout: " + entry.Layout);
                    break;
            }
        }

        /// <summary>
        /// The spinners are stopped and _pressedSlotID is reset whether the request succeeded or
        /// failed. The reset comes last because ScheduleBountyNotification still needs the slot ID.
        /// </summary>
        private void OnStartBounty(UnlockBountyResponse response)
        {
            StopSpinners();

            if (response.Success == true)
            {
                RefreshLayouts();

                ScheduleBountyNotification();
            }
            else if(_messageBox != null)
            {
                _messageBox.ShowServerError(response);
            }

            _pressedSlotID = -1;
        }

        private void OnBuyBountyNow(UnlockBountyResponse response)
        {
            StopSpinners();

            if (response.Success == true)
            {
                RefreshLayouts();

                CancelBountyNotification();

                // The open screen is pushed only when a reward could be parsed from the inventory
                // updates. The currency view is refreshed because currency was spent.
                if( _bountyCollectionViewModel.SetBountyOpenContext(_pressedPackID, response.InventoryUpdates))
                {
                    CurrencyView.Refresh(false);
                    _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.BountyBoxOpen);
                }
            }
            else if( response != null && response.Error != null && response.Error.PlatformCode == NotEnoughParagonErrorCode )
            {
                // The not-enough-paragon error code gets a specific message. All other failures
                // fall through to the generic server error display.
                _messageBox.Show("Paragon",
                    "You do not have enough paragon to open this bounty.",
                    MessageBoxType.Confirm, "CONFIRM", "CANCEL");
            }
            else if (_messageBox != null)
            {
                _messageBox.ShowServerError(response);
            }

            _pressedSlotID = -1;
        }

        /// <summary>
        /// Same flow as OnBuyBountyNow, except no currency is spent, so the currency view is not
        /// refreshed.
        /// </summary>
        private void OnOpenBounty(UnlockBountyResponse response)
        {
            StopSpinners();

            if (response.Success == true)
            {
                RefreshLayouts();

                CancelBountyNotification();

                if (_bountyCollectionViewModel.SetBountyOpenContext(_pressedPackID, response.InventoryUpdates))
                {
                    _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.BountyBoxOpen);
                }
            }
            else if (_messageBox != null)
            {
                _messageBox.ShowServerError(response);
            }

            _pressedSlotID = -1;
        }
        #endregion Event Handlers
    }
}
