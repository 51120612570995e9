using SBM;
using TMPro;
using UnityEngine;

namespace Source.Game.UI
{
    /// <summary>
    /// A full-screen blocker shown while the Spinner runs, so nothing else can be pressed; it can show a
    /// message ("Please Wait...") when ShowSpinnerBlockerMessage is set.
    /// </summary>
    public class SpinnerBlocker : SBMBehaviour
    {
        [SerializeField] private TMP_Text _messageText;

        public bool ShowSpinnerBlockerMessage { get; set; } = true;

        public void SetActive(bool active, string message)
        {
            if (_messageText != null)
            {
                _messageText.text = message;
                _messageText.gameObject.SetActive(active && ShowSpinnerBlockerMessage && !string.IsNullOrEmpty(message));
            }

            gameObject.SetActive(active);
        }
    }
}
