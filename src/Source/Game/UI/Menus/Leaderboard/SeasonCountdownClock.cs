/*
 * Shows the time left until a season's end date, recomputed only when the caller passes a new
 * timestamp. Populate supplies the season, and UpdateClock clears the text for a zero timestamp or
 * a season that has ended.
 */
using Source.Core.Util;
using Source.Core.WebServices.Responses.User;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Menus.Leaderboard
{
    public sealed class SeasonCountdownClock : SBM.SBMBehaviour
    {
        [SerializeField]
        private TMP_Text _timeText;
        
        private SeasonData _seasonData = null;

        /// <summary>
        /// Starts at -1 so the first UpdateClock call, even one with 0, is not skipped.
        /// </summary>
        private long _lastTimestamp = -1;

        protected override void Awake()
        {
            base.Awake();
            if (_timeText != null)
            {
                _timeText.text = string.Empty;
            }
            else
            {
                LogError($"{nameof(_timeText)} is null!");
            }
        }

        public void Populate(SeasonData seasonData)
        {
            _seasonData = seasonData;
        }

        public void UpdateClock(long now)
        {
            if (_timeText != null && _lastTimestamp != now)
            {
                _lastTimestamp = now;

                if (now == 0)
                {
                    _timeText.text = string.Empty;
                }
                else if (_seasonData != null)
                {
                    // For example, EndDate 1000 and now 400 give 600 to format, while now 1000 or
                    // later gives zero or less and clears the text. With no season set, the
                    // timestamp is still recorded and the text stays as it was.
                    int timeRemaining = (int) (_seasonData.EndDate - now);

                    if (timeRemaining > 0)
                    {
                        _timeText.text = UIUtilities.ToDisplayTime(timeRemaining);
                    }
                    else
                    {
                        _timeText.text = string.Empty;
                    }
                }
            }
        }
    }
}
