/*
 * Drives the scoreboard header: a countdown timer, the game-mode name and icon, and the map name.
 * The numeric timer overload rounds up to whole seconds and rewrites the label only when that
 * second changes, so it can be called every frame cheaply.
 */
using SBM;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Scoreboard
{
    public sealed class ScoreboardHeaderView : SBMBehaviour
    {
        private ScoreboardViewLayout _layout;

        [SerializeField]
        private TMP_Text _timer;

        [SerializeField]
        private Image _gameModeIcon;

        [SerializeField]
        private TMP_Text _gameMode;

        [SerializeField]
        private TMP_Text _map;

        /// <summary>
        /// Starts at -1 so that the first numeric SetTimer call with a non-negative time always
        /// writes the label.
        /// </summary>
        private int _prevTime = -1;
        
        public void SetTimer(double seconds)
        {
            if (_timer != null)
            {
                // Rounding up keeps the timer from showing 0:00 while time remains; for example,
                // 59.2 seconds becomes 60, and any value from 59.01 to 60.0 shows the same text.
                var ceilSeconds = Mathf.CeilToInt((float)seconds);
                if (_prevTime != ceilSeconds)
                {
                    _prevTime = ceilSeconds;
                    var text = SBM.Utility.LUTUtility.GetMinuteAndSecondsString(ceilSeconds);
                    _timer.text = text;
                }
            }
        }

        public void SetTimer(string text)
        {
            if(_timer != null)
            {
                _timer.text = text;
            }
        }

        public void SetGameMode(string mode, Sprite icon, string map)
        {
            if(_gameMode != null)
            {
                _gameMode.text = mode;
            }

            if(_gameModeIcon != null)
            {
                _gameModeIcon.sprite = icon;
            }

            if(_map != null)
            {
                _map.text = map;
            }
        }

        internal void ShowRoundOver()
        {
            gameObject.SetActive(true);
            // Shows the header even if it was hidden and replaces the countdown with fixed results
            // text.
            _timer.text = "RESULTS";
        }
    }
}
