/*
 * Slides a side tray in and out and switches which of three content panels it shows. Nav
 * selections arrive through NavSelectedSignal. Picking the current nav while the tray is open
 * closes it; otherwise the tray opens if it is closed and shows the panel and header for that nav.
 * Open and close state is shared through OmniMenuStateSignal: the tray fires request, Opened and
 * Closed states on it, and it closes itself when another listener fires CloseRequested. Tick must
 * run each frame to advance the injected tween, whose 0..1 value positions the tray; when the
 * tween ends, the tray snaps to its final position and is hidden if closed.
 */
using Source.Core.Audio;
using Source.Core.Tweens;
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Signals;
using SBM.Tickers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.OmniMenu
{
    public class OmniTray : SBMBehaviour, IInitialize, ITickable
    {
        /// <summary>
        /// Length passed to the tween for both the opening and the closing slide.
        /// </summary>
        const float TweenDuration = 0.3f;

        const string BountyHeader = "BOUNTIES";
        const string MessagesHeader = "MESSAGES";
        const string FriendsHeader = "FRIENDS";

        NavSelectedSignal _navSelectedSignal = null;
        OmniMenuStateSignal _omniStateSignal = null;

        /// <summary>
        /// _isOpen holds the target state and flips as soon as a slide starts, not when it
        /// finishes. _nav is the last nav shown and is used to detect a repeat selection.
        /// </summary>
        bool _isOpen = false;
        OmniNav _nav;

        ITween<float> _tween = null;
        /// <summary>
        /// True while Tick should copy tween values onto the tray. It is cleared once the tween
        /// stops running.
        /// </summary>
        bool _tweening = false;

        [SerializeField]
        RectTransform _tray = null;

        [SerializeField]
        ScrollRect _scrollRect = null;

        [SerializeField]
        RectTransform _guidedPlayContent = null;

        [SerializeField]
        RectTransform _inboxContent = null;

        [SerializeField]
        RectTransform _friendsContent = null;

        [SerializeField]
        TMP_Text _headerText = null;

        [SerializeField]
        AudioEvent _slideOpenAudioEvent = null;

        [SerializeField]
        AudioEvent _slideClosedAudioEvent = null;

        [Inject]
        public NavSelectedSignal NavSelectedSignal { set { _navSelectedSignal = value; } }

        [Inject]
        public OmniMenuStateSignal OmniMenuStateSignal { set { _omniStateSignal = value; } }

        [Inject]
        public ITween<float> PositionTween { private get { return _tween; } set { _tween = value; } }

        [Inject]
        IAudioService AudioService { get; set; }

        public void Initialize()
        {
            if (_navSelectedSignal == null)
            {
                this.LogError("NavSelectedSignal is null. GameObject: {0}", name);
            }
            else
            {
                _navSelectedSignal.Register(NavSelectedHandler);
            }

            if (_omniStateSignal == null)
            {
                this.LogError("OmniMenuStateSignal is null. GameObject:D {0}", name);
            }
            else
            {
                _omniStateSignal.Register(OmniStateSignalHandler);
            }

            // The tray starts hidden; OpenTray activates it again.
            if (_tray != null)
            {
                _tray.gameObject.SetActive(false);
            }
            else
            {
                this.LogError("Tray is null. GameObject: {0}", name);
            }

            if (_guidedPlayContent == null)
            {
                this.LogError("Guided Play Content is null. GameObject: {0}", name);
            }

            if (_inboxContent == null)
            {
                this.LogError("Inbox Content is null. GameObject: {0}", name);
            }

            if (_friendsContent == null)
            {
                this.LogError("Friends Content is null. GameObject: {0}", name);
            }

            if (_scrollRect == null)
            {
                this.LogError("ScrollRect is null. GameObject: {0}", name);
            }

            if (_headerText == null)
            {
                this.LogError("_headerText is null. GameObject: {0}", name);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_navSelectedSignal != null)
            {
                _navSelectedSignal.UnRegister(NavSelectedHandler);
            }

            if (_omniStateSignal != null)
            {
                _omniStateSignal.UnRegister(OmniStateSignalHandler);
            }

            _navSelectedSignal = null;
            _omniStateSignal = null;
            _tween = null;
        }

        public void Tick()
        {
            if (_tween != null)
            {
                // The tween is updated on every tick, even when no slide is in progress.
                _tween.Update();

                if (_tweening)
                {
                    // While the tween runs, its value drives the anchors. On any other state, the
                    // tray snaps to 1 (open) or 0 (closed). It is deactivated only at this point,
                    // so it stays visible for the whole slide-out.
                    if (_tween.State == TweenState.Running)
                    {
                        TweenTray(_tween.Value);
                    }
                    else
                    {
                        TweenTray(_isOpen ? 1 : 0);
                        _tweening = false;

                        if (!_isOpen)
                        {
                            _tray.gameObject.SetActive(false);                           
                        }
                    }
                }
            }
        }

        void NavSelectedHandler(OmniNav nav)
        {
            // A repeat selection of the shown nav while open acts as a toggle and returns without
            // touching the content. This branch and the open branch both require the state signal.
            if (_isOpen && _nav == nav && _omniStateSignal != null)
            {
                _omniStateSignal.Fire(OmniMenuState.CloseRequested);

                CloseTray();
                return;
            }

            // A different nav while already open skips this step and only swaps the content below.
            if (!_isOpen && _omniStateSignal != null)
            {
                _omniStateSignal.Fire(OmniMenuState.OpenRequested);

                OpenTray();
            }

            _nav = nav;

            if (_scrollRect != null)
            {
                // Every selection scrolls back to the top; 1 is the top for a vertical normalized
                // position.
                _scrollRect.verticalNormalizedPosition = 1f;
            }

            // The panels switch only when every panel and the header are assigned. Each case
            // leaves exactly one panel active.
            if (_guidedPlayContent != null && _inboxContent != null && _friendsContent != null &&
                _friendsContent != null && _headerText != null)
            {
                switch (nav)
                {
                    case OmniNav.GuidedPlay:
                        _guidedPlayContent.gameObject.SetActive(true);
                        _inboxContent.gameObject.SetActive(false);
                        _friendsContent.gameObject.SetActive(false);
                        _headerText.text = BountyHeader;
                        break;

                    case OmniNav.Inbox:
                        _guidedPlayContent.gameObject.SetActive(false);
                        _inboxContent.gameObject.SetActive(true);
                        _friendsContent.gameObject.SetActive(false);
                        _headerText.text = MessagesHeader;
                        break;

                    case OmniNav.Friends:
                        _guidedPlayContent.gameObject.SetActive(false);
                        _inboxContent.gameObject.SetActive(false);
                        _friendsContent.gameObject.SetActive(true);
                        _headerText.text = FriendsHeader;
                        break;

                    default:
                        this.LogError("Unsupported OmniMenuState: " + nav);
                        break;
                }
            }
        }

        void OpenTray()
        {
            if (_tray != null)
            {
                _tray.gameObject.SetActive(true);
            }

            // The tray is placed fully off-screen before the tween starts, so the first visible
            // frame does not show a stale position.
            TweenTray(0);

            if (_tween != null)
            {
                _tween.Start(0f, 1f, EasingTypes.CubicOut, TweenDuration);
            }

            if (_omniStateSignal != null)
            {
                _omniStateSignal.Fire(OmniMenuState.Opened);
            }

            if (_slideOpenAudioEvent != null)
            {
                AudioService.Play(_slideOpenAudioEvent);
            }

            // Setting these flags hands the motion over to Tick.
            _tweening = true;
            _isOpen = true;
        }

        void CloseTray()
        {
            // Runs the slide in reverse, from 1 to 0 with an ease-in curve, starting from the
            // fully open position.
            _tween.Start(1f, 0f, EasingTypes.CubicIn, TweenDuration);
            TweenTray(1f);

            if (_omniStateSignal != null)
            {
                _omniStateSignal.Fire(OmniMenuState.Closed);
            }

            if(_slideClosedAudioEvent != null)
            {
                AudioService.Play(_slideClosedAudioEvent);
            }

            _tweening = true;
            _isOpen = false;
        }

        /// <summary>
        /// Maps the ratio to horizontal anchors. Ratio 1 gives anchors 0..1, so the tray fills its
        /// parent; ratio 0 gives 1..2, fully past the right edge; ratio 0.5 gives 0.5..1.5, so half
        /// of it is visible.
        /// </summary>
        void TweenTray(float ratio)
        {
            if (_tray != null)
            {
                _tray.anchorMin = new Vector2(1f - ratio, 0);
                _tray.anchorMax = new Vector2(2f - ratio, 1);
            }
        }

        /// <summary>
        /// Lets other listeners on the state signal close the tray by firing CloseRequested; other
        /// states are ignored.
        /// </summary>
        void OmniStateSignalHandler(OmniMenuState state)
        {
            if (state == OmniMenuState.CloseRequested)
            {
                CloseTray();
            }
        }
    }
}
