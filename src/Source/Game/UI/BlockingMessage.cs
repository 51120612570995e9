/*
 * Shows a text on a root object and hides it again once its time runs out. Display fills the text,
 * activates this object and the root, and restarts the countdown. Update subtracts unscaled frame
 * time while the message is visible, and calls Hide once the count reaches zero or below.
 * DisplayServerError turns a web response into one of three texts and hands that text to Display.
 */
using SBM;
using Source.Core.WebServices.Responses;
using TMPro;
using UnityEngine;

namespace Source.Game.UI
{
    /// <summary>
    /// A short message over the menus that blocks input while it shows, and hides itself after its duration.
    /// </summary>
    public class BlockingMessage : SBMBehaviour
    {
        private const float DefaultDuration = 2.0f;

        [SerializeField] private GameObject _root;
        [SerializeField] private TMP_Text _messageText;

        /// <summary>
        /// Seconds left before Hide; only counted down while _visible is true.
        /// </summary>
        private float _timeLeft;
        private bool _visible;

        protected override void Awake()
        {
            base.Awake();

            // With no root assigned, the whole object is shown and hidden.
            if (_root == null)
            {
                _root = gameObject;
            }

            if (_messageText == null)
            {
                LogError("Message text reference not set! GameObject: {0}", name);
            }
        }

        /// <summary>
        /// A call while a message shows replaces its text and restarts the countdown from the new
        /// duration.
        /// </summary>
        public void Display(string message, float duration = DefaultDuration)
        {
            _timeLeft = duration;
            _visible = true;

            if (_messageText != null)
            {
                _messageText.text = message;
            }

            // The root may be this object; keep this behaviour running to count the duration down.
            gameObject.SetActive(true);
            _root.SetActive(true);
        }

        public void DisplayServerError(Response response, float duration = DefaultDuration)
        {
            string message;

            // The server's own error text wins; a response with data but no error gets a generic
            // text, and a null response or one without data reads as unreachable.
            if (response != null && response.Error != null)
            {
                message = response.Error.Message;
            }
            else if (response != null && response.HasData)
            {
                message = "An error occurred";
            }
            else
            {
                message = "Couldn't contact the server!";
            }

            Display(message, duration);
        }

        private void Hide()
        {
            _visible = false;
            _timeLeft = 0.0f;
            _root.SetActive(false);
        }

        private void Update()
        {
            if (!_visible)
            {
                return;
            }

            // Unscaled time keeps the countdown running when the game's time scale is zero; e.g. a
            // 1.5 s message at 60 fps hides after about 90 frames.
            _timeLeft -= Time.unscaledDeltaTime;

            if (_timeLeft <= 0.0f)
            {
                Hide();
            }
        }
    }
}
