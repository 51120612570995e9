using SBM;
using SBM.DependencyInjection;
using Source.Core.Audio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.Home
{
    public sealed class NewsFeedView : SBMBehaviour, IInitialize, IPointerDownHandler
    {
        /// <summary>
        /// URL for Reddit
        /// </summary>
        private const string RedditURL = "https://reddit.com/r/zalbenex";

        /// <summary>
        /// URL for Twitter
        /// </summary>
        private const string TwitterURL = "https://twitter.com/zalbenex";

        /// <summary>
        /// URL for Discord
        /// </summary>
        private const string DiscordURL = "https://discord.gg/zalbenex";

        /// <summary>
        /// URL for Facebook
        /// </summary>
        private const string FacebookURL = "https://facebook.com/zalbenex";

        /// <summary>
        /// Show animator param
        /// </summary>
        private static readonly int ShowParam = Animator.StringToHash("Show");

        /// <summary>
        /// Reference to the news button
        /// </summary>
        [SerializeField]
        private PressedButton _newsButton;

        /// <summary>
        /// Reference to the news animator
        /// </summary>
        [SerializeField]
        private Animator _slideAnimator;

        /// <summary>
        /// Audio event triggered when the news opens
        /// </summary>
        [SerializeField]
        private AudioEvent _newsOpenAudioEvent;

        /// <summary>
        /// Audio event triggered when the news closes
        /// </summary>
        [SerializeField]
        private AudioEvent _newsCloseAudioEvent;

        /// <summary>
        /// Audio event triggered when an item is selected
        /// </summary>
        [SerializeField]
        private AudioEvent _selectAudioEvent;

        /// <summary>
        /// Button event to go to reddit
        /// </summary>
        [SerializeField]
        private Button _redditButton;

        /// <summary>
        /// Button event to go to twitter
        /// </summary>
        [SerializeField]
        private Button _twitterButton;

        /// <summary>
        /// Button event to go to discord
        /// </summary>
        [SerializeField]
        private Button _discordButton;

        /// <summary>
        /// Button event to go to facebook
        /// </summary>
        [SerializeField]
        private Button _facebookButton;

        /// <summary>
        /// Rectangle closer
        /// </summary>
        [SerializeField]
        private GameObject _rectCloser;

        /// <summary>
        /// Indicates whether or not this panel is open
        /// </summary>
        private bool _open;

        /// <summary>
        /// Reference to the audio service singleton
        /// </summary>
        [Inject]
        private IAudioService AudioService { get; set; }

        /// <summary>
        /// Initialize the behavior of this view
        /// </summary>
        public void Initialize()
        {
            if (_newsButton != null)
            {
                _newsButton.onClick.AddListener(OnNewsPressed);
            }
            else
            {
                LogError($"{nameof(_newsButton)} is null!");
            }

            if (_redditButton != null)
            {
                _redditButton.onClick.AddListener(OnRedditPressed);
            }

            if (_twitterButton != null)
            {
                _twitterButton.onClick.AddListener(OnTwitterPressed);
            }

            if (_discordButton != null)
            {
                _discordButton.onClick.AddListener(OnDiscordPressed);
            }

            if (_facebookButton != null)
            {
                _facebookButton.onClick.AddListener(OnFacebookPressed);
            }

            _rectCloser.SetActive(false);
        }

        /// <summary>
        /// Called when this object is destroyed
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_newsButton != null)
            {
                _newsButton.onClick.RemoveListener(OnNewsPressed);
            }
        }

        /// <summary>
        /// Called when the news button is pressed
        /// </summary>
        private void OnNewsPressed()
        {
            _open = !_open;
            _slideAnimator.SetBool(ShowParam, _open);
            
            if (_open)
            {
                AudioService.Play(_newsOpenAudioEvent);
                _newsButton.transition = Selectable.Transition.None;
                _rectCloser.SetActive(true);
            }
            else
            {
                AudioService.Play(_newsCloseAudioEvent);
                _newsButton.transition = Selectable.Transition.SpriteSwap;
                EventSystem.current.SetSelectedGameObject(null);
                _rectCloser.SetActive(false);
            }
        }

        /// <summary>
        /// Reddit button callback
        /// </summary>
        private void OnRedditPressed()
        {
            Application.OpenURL(RedditURL);
            AudioService.Play(_selectAudioEvent);
        }

        /// <summary>
        /// Twitter Button callback
        /// </summary>
        private void OnTwitterPressed()
        {
            Application.OpenURL(TwitterURL);
            AudioService.Play(_selectAudioEvent);
        }

        /// <summary>
        /// Discord button callback
        /// </summary>
        private void OnDiscordPressed()
        {
            Application.OpenURL(DiscordURL);
            AudioService.Play(_selectAudioEvent);
        }

        private void OnFacebookPressed()
        {
            Application.OpenURL(FacebookURL);
            AudioService.Play(_selectAudioEvent);
        }

        /// <summary>
        /// Pointer down callback used to close the view
        /// </summary>
        /// <param name="eventData">Data for the current pointer</param>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (_open &&
                eventData.pointerEnter == _rectCloser)
            {
                OnNewsPressed();
            }
        }
    }
}
