/*
 * Drives one bounty slot's widget. A layout chosen by the caller sets the timer text, whether the
 * button can be pressed, and the animator flags. SetCountdown refreshes the instant-unlock cost
 * and the clock from a remaining-seconds value. The cost rounds the remaining time up to whole
 * intervals and multiplies by the per-interval cost, then is coloured by whether the player's
 * paragon covers it. The last cost and seconds shown are cached so the text is only rewritten on
 * change. The four-argument SetLayout stores the timing settings the other methods read, and
 * presses are forwarded through BountyEntryPressed.
 */
using System;
using SBM;
using SBM.DependencyInjection;
using SBM.Utility;
using Source.Core;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Source.Game.UI.OmniMenu
{
    /// <summary>
    /// The BountyEntry is the object that represents a single bounty slot in the UI. It displays info about the bounty and allows the player to interact with it.
    /// </summary>
    public sealed class BountyEntry : SBMBehaviour
    {
        /// <summary>
        /// Shown in the timer text for the Empty layout, as ReadyText is for Decrypted.
        /// </summary>
        private const string OpenSlotText = "OPEN SLOT";
        private const string ReadyText = "READY";

        /// <summary>
        /// Stored so SetInstantBuyCost can compare the cost against the player's paragon.
        /// </summary>
        [Inject]
        private IBountyCollectionViewModel BountyCollectionViewModel { set { _bountyCollectionViewModel = value; } }

        /// <summary>
        /// Used in SetLayout to look up the slot's pack for the animator rarity value.
        /// </summary>
        [Inject]
        private IDataService DataService { set { _dataService = value; } }

        /// <summary>
        /// The BountySlot that this entry is managing
        /// </summary>
        public BountySlot BountySlot
        {
            get { return _bountySlot; }
            set { _bountySlot = value; }
        }

        /// <summary>
        /// The current layout of this entry in the UI
        /// </summary>
        public BountyEntryLayout Layout { get { return _layout; } }

        /// <summary>
        /// The transform of the bounty box in the BountySelection scene
        /// </summary>
        public Transform BountyBoxLocator { get { return _bountyBoxLocator; } }
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private PressedButton _button;
        [SerializeField]
        private SpinnerTarget _spinnerTarget;

        [SerializeField]
        private TMP_Text _timerText;
        [SerializeField]
        private TMP_Text _costText;
        [SerializeField]
        private Image _paragonImage;
        [SerializeField]
        private Transform _bountyBoxLocator;
        /// <summary>
        /// Colour for the cost text and paragon icon when the player's paragon is below the
        /// instant-unlock cost.
        /// </summary>
        [SerializeField]
        private Color _cantBuyColor = Color.red;
        [SerializeField]
        private Color _paragonColor;

        /// <summary>
        /// Fired when this entry has been pressed
        /// </summary>
        public event BountyEntryPressedHandler BountyEntryPressed;
        public delegate void BountyEntryPressedHandler(BountyEntry entry);

        private BountyEntryLayout _layout;
        private BountySlot _bountySlot;
        /// <summary>
        /// Set only by the four-argument SetLayout; they stay 0 until then, which makes
        /// GetUnlockNowCost return 0.
        /// </summary>
        private int _costPerInterval;
        private int _openTimeInMinutes;
        private int _minutesPerInterval;
        private IBountyCollectionViewModel _bountyCollectionViewModel;
        private IDataService _dataService;

        /// <summary>
        /// Hashed once so the animator parameters aren't looked up by string on every layout
        /// change.
        /// </summary>
        private static readonly int LockedParam = Animator.StringToHash("Locked");
        private static readonly int AvailableToDecryptParam = Animator.StringToHash("Unlockable");
        private static readonly int DecryptingParam = Animator.StringToHash("Decrypting");
        private static readonly int DecryptedParam = Animator.StringToHash("Open");
        private static readonly int RarityParam = Animator.StringToHash("Rarity");

        /// <summary>
        /// Logs each missing inspector reference and wires the button click to OnPressed; later
        /// methods still null-check most of these references.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
                   
            if (_timerText == null)
            {
                LogError("_timerText is null!");
            }

            if (_costText == null)
            {
                LogError("_costText is null!");
            }

            if (_animator == null)
            {
                LogError("_animator is null!");
            }

            if (_animator == null)
            {
                LogError("_animator is null!");
            }
            
            if (_spinnerTarget == null)
            {
                LogError("_spinner is null!");
            }

            if (_paragonImage == null)
            {
                LogError("_paragonImage is null!");
            }
            
            if (_button != null)
            {
                _button.onClick.AddListener(OnPressed);
            }
            else
            {
                LogError("_button is null!");
            }
        }

        /// <summary>
        /// Removes the listener added in Awake so the button keeps no reference to this destroyed
        /// entry.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // Always be a good netizen and clean up after yourself
            if (_button != null)
            {
                _button.onClick.RemoveListener(OnPressed);
            }
        }

        /// <summary>
        /// Sets the entry's layout to the desired layout type
        /// </summary>
        /// <param name="layout"></param>
        /// <param name="costPerInterval"></param>
        /// <param name="openTimeInMinutes"></param>
        /// <param name="minutesPerInterval"></param>
        public void SetLayout(BountyEntryLayout layout, int costPerInterval, int openTimeInMinutes, int minutesPerInterval)
        {
            // The settings are stored before applying the layout because the Locked and
            // AvailableToDecrypt cases call SetCountdown, which reads them.
            _costPerInterval = costPerInterval;
            _openTimeInMinutes = openTimeInMinutes;
            _minutesPerInterval = minutesPerInterval;
            SetLayout(layout);
        }
        
        /// <summary>
        /// Sets the entry's layout to the desired layout type
        /// </summary>
        /// <param name="layout"></param>
        public void SetLayout(BountyEntryLayout layout)
        {
            // Stored even when the text update below is skipped, so the button and animator always
            // follow the new layout.
            _layout = layout;
            
            // Timer text is only touched once a BountySlot has been assigned.
            if (_timerText != null && _bountySlot != null)
            {
                switch (layout)
                {
                    case BountyEntryLayout.Empty:
                        _timerText.text = OpenSlotText;
                        // Resetting both caches to 0 makes the next SetCountdown rewrite the text
                        // unless its value is also 0.
                        _lastSecondsLeft = 0;
                        _lastCost = 0;
                        break;
                    case BountyEntryLayout.Locked:
                    case BountyEntryLayout.AvailableToDecrypt:
                        // Convert Minutes to Seconds
                        SetCountdown(_openTimeInMinutes * 60);
                        break;
                    // Decrypting leaves the text to later SetCountdown calls that carry the live
                    // remaining time.
                    case BountyEntryLayout.Decrypting:
                        break;
                    case BountyEntryLayout.Decrypted:
                        _timerText.text = ReadyText;
                        _lastSecondsLeft = 0;
                        _lastCost = 0;
                        break;
                    default:
                        LogError("Unsupported layout type: " + layout);
                        break;
                }
            }

            if (_button != null)
            {
                // Only AvailableToDecrypt, Decrypting and Decrypted can be pressed; Empty and
                // Locked can't.
                _button.interactable = _layout == BountyEntryLayout.AvailableToDecrypt || 
                                       _layout == BountyEntryLayout.Decrypting ||
                                       _layout == BountyEntryLayout.Decrypted;
            }

            // Skipped until the animator is initialized, so a layout applied before then sets no
            // animator flags.
            if (_animator != null && _animator.isInitialized)
            {
                // Each of the four non-empty layouts turns on exactly its own flag; Empty leaves
                // all four false.
                _animator.SetBool(LockedParam, _layout == BountyEntryLayout.Locked);
                _animator.SetBool(AvailableToDecryptParam, _layout == BountyEntryLayout.AvailableToDecrypt);
                _animator.SetBool(DecryptingParam, _layout == BountyEntryLayout.Decrypting);
                _animator.SetBool(DecryptedParam, _layout == BountyEntryLayout.Decrypted);

                var pack = _dataService.GetPack(_bountySlot.PackID);
                if (pack != null)
                {
                    // Rarity is shifted down by one, so a rarity of 1 becomes 0.
                    _animator.SetFloat(RarityParam, (float)pack.Rarity - 1);
                }
            }
        }

        /// <summary>
        /// Cost is written before the clock; each skips its write when the value matches the last
        /// one shown.
        /// </summary>
        public void SetCountdown(int secondsToUnlock)
        {
            SetInstantBuyCost(secondsToUnlock);
            SetHeaderClock(secondsToUnlock);
        }

        public void SetSpinner(Spinner spinner, bool newIsSpinnerActive)
        {
            if (_spinnerTarget != null)
            {                
                // Points the shared spinner at this entry's target; nothing happens when the
                // target is missing.
                spinner.SetIsSpinning(newIsSpinnerActive, _spinnerTarget, true);
            }
        }

        /// <summary>
        /// Starts at -1 so the first computed cost differs and is written.
        /// </summary>
        private int _lastCost = -1;
        
        private void SetInstantBuyCost(int totalSecondsLeft)
        {
            if (_costText.text != null)
            {
                // Cap our time to avoid exceeding
                totalSecondsLeft = Mathf.Min(totalSecondsLeft, _openTimeInMinutes * 60);
                // The time was just capped to the full open time, e.g. 5000 seconds with 60
                // minutes open becomes 3600 before pricing.
                int cost = GetUnlockNowCost(totalSecondsLeft, _costPerInterval, _minutesPerInterval);
                if (cost != _lastCost)
                {
                    _lastCost = cost;
                
                    // A lookup-table string is preferred; when it is null or empty the plain
                    // integer text is used.
                    string intString = LUTUtility.GetIntStringFromLUT(cost);
                    if (String.IsNullOrEmpty(intString))
                    {
                        intString = cost.ToString();
                    }

                    _costText.text = intString;

                    //if we have paragon, color by if we can afford it
                    if (_bountyCollectionViewModel != null)
                    {
                        // Example: cost 20 with 15 paragon uses _cantBuyColor; with 20 or more
                        // paragon it uses _paragonColor, for both text and icon.
                        Color color = cost <= _bountyCollectionViewModel.PlayerParagon ? _paragonColor : _cantBuyColor;
                        _costText.color = color;
                        _paragonImage.color = color;
                    }
                }
            }
        }

        /// <summary>
        /// Starts at -1 so the first clock value is always written.
        /// </summary>
        private int _lastSecondsLeft = -1;
        void SetHeaderClock(int totalSecondsLeft)
        {
            if (_timerText != null && _lastSecondsLeft != totalSecondsLeft)
            {
                _lastSecondsLeft = totalSecondsLeft;
                
                _timerText.text = UIUtilities.ToDisplayTime(_lastSecondsLeft);
            }
        }

        /// <summary>
        /// Rounds the remaining time up to whole intervals: 3600 seconds at 15 minutes per interval
        /// and 5 per interval is 4 intervals, cost 20; 61 seconds is still 1 interval, cost 5; 0
        /// seconds costs 0.
        /// </summary>
        private static int GetUnlockNowCost(int secondsToUnlock, int costPerInterval, int minutesPerInterval)
        {
            // Avoid dividing by zero
            if (minutesPerInterval == 0)
            {
                // This is also the result whenever the interval settings have not been set yet.
                return 0;
            }
            
            float minutesToUnlock = (secondsToUnlock / 60.0f);
            int intervalsToUnlock = (int)Mathf.Ceil(minutesToUnlock / minutesPerInterval);
            int totalCost = intervalsToUnlock * costPerInterval;
            
            return totalCost;
        }

        private void OnPressed()
        {
            // Does nothing when no handler is subscribed.
            if (BountyEntryPressed != null)
            {
                BountyEntryPressed.Invoke(this);
            }
        }
    }
}
