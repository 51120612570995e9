/*
 * Displays one map-and-mode option in a lobby vote, with its vote count and a highlight for the
 * local player's vote, and forwards clicks on its button as the VotePressed event. Awake
 * subscribes to the button and OnDestroy unsubscribes. SetMap fills in the names and sprites, and
 * SetVotes updates the count panel and background. Any serialized reference left unassigned is
 * skipped rather than throwing.
 */
using SBM;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Lobby
{
    public sealed class MapVoteButton : SBMBehaviour
    {
        public delegate void MapVotePressedHandler(MapVoteButton button);

        /// <summary>
        /// Handlers receive the sender, so a single handler can tell several buttons apart.
        /// </summary>
        public event MapVotePressedHandler VotePressed;

        [SerializeField] 
        private PressedButton _button;

        [SerializeField] 
        private GameObject _votePanel;

        [SerializeField]
        private TMP_Text _voteCount;

        [SerializeField] 
        private Image _mapImage;

        [SerializeField]
        private TMP_Text _mapText;

        [SerializeField] 
        private Image _modeImage;

        [SerializeField]
        private TMP_Text _modeText;

        [SerializeField] 
        private Image _voteBackground;

        /// <summary>
        /// Applied to the background only while SetVotes is told the local player voted here.
        /// </summary>
        [SerializeField] 
        private Color _highlightColor;

        protected override void Awake()
        {
            base.Awake();

            if(_button != null)
            {
                _button.onClick.AddListener(OnVotePressed);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if(_button != null)
            {
                // Removes the same method group added in Awake, so the subscription does not
                // outlive this component.
                _button.onClick.RemoveListener(OnVotePressed);
            }
        }

        public void SetMap(string mapName, Sprite mapSprite, string modeName, Sprite modeSprite)
        {
            if(_mapText != null)
            {
                _mapText.text = mapName;
            }

            if(_mapImage != null)
            {
                _mapImage.sprite = mapSprite;
            }

            if(_modeText != null)
            {
                _modeText.text = modeName;
            }

            if(_modeImage != null)
            {
                _modeImage.sprite = modeSprite;
            }
        }

        /// <summary>
        /// A vote count of zero or less hides the panel but leaves the old count text in place, so
        /// 3 then 0 hides a label still reading "3".
        /// </summary>
        public void SetVotes(int votes, bool localVote)
        {
            if (_votePanel != null)
            {
                if (votes > 0)
                {
                    _votePanel.SetActive(true);

                    if (_voteCount != null)
                    {
                        _voteCount.text = votes.ToString();
                    }
                }
                else
                {
                    _votePanel.SetActive(false);
                }
            }

            if(_voteBackground != null)
            {
                if(localVote)
                {
                    _voteBackground.color = _highlightColor;
                }
                else
                {
                    // Any non-local state resets to white, not to whatever color the image started
                    // with.
                    _voteBackground.color = Color.white;
                }
            }
        }

        private void OnVotePressed()
        {
            // With no subscribers, a click does nothing.
            VotePressed?.Invoke(this);
        }
    }
}
