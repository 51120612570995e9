/*
 * Shows the lobby career summary for the last match: header texts and mode icon, five stat boxes,
 * and plain text counts for gold, deaths, assists and accuracy. Every box receives the same three
 * serialized colors. Awake only logs unassigned references, and Populate copies values from a
 * LobbySummaryData in one pass.
 */
using SBM;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Lobby
{
    public class LobbyCareerSummaryView : SBMBehaviour
    {
        /// <summary>
        /// Header attributes only group the fields in the inspector.
        /// </summary>
        [Header("Header")]

        [SerializeField]
        private Image _modeIcon;
        [SerializeField]
        private TMP_Text _matchResult;
        [SerializeField]
        private TMP_Text _gameMode;
        [SerializeField]
        private TMP_Text _map;

        [Header("Text")]

        [SerializeField]
        private TMP_Text _gold;
        [SerializeField]
        private TMP_Text _deaths;
        [SerializeField]
        private TMP_Text _assists;
        [SerializeField]
        private TMP_Text _accuracy;

        [Header("Boxes")]

        [SerializeField]
        private CareerSummaryBoxView _score;
        [SerializeField]
        private CareerSummaryBoxView _kills;
        [SerializeField]
        private CareerSummaryBoxView _killDeathRatio;
        [SerializeField]
        private CareerSummaryBoxView _streak;
        [SerializeField]
        private CareerSummaryBoxView _medals;

        [Header("Colors")]

        [SerializeField]
        private Color _bestCircleColor;
        [SerializeField]
        private Color _improvementColor;
        [SerializeField]
        private Color _worseColor;

        protected override void Awake()
        {
            base.Awake();

            if (_modeIcon == null)
                _logger.LogError("_modeIcon is null!");
            if (_matchResult == null)
                _logger.LogError("_matchResult is null!");
            if (_gameMode == null)
                _logger.LogError("_gameMode is null!");
            if (_map == null)
                _logger.LogError("_map is null!");

            if (_score == null)
                _logger.LogError("_score is null");
            if (_kills == null)
                _logger.LogError("_kills is null");
            if (_killDeathRatio == null)
                _logger.LogError("_killDeathRatio is null");
            if (_streak == null)
                _logger.LogError("_topStreak is null");
            if (_medals == null)
                _logger.LogError("_medals is null");

            if (_gold == null)
                _logger.LogError("_gold is null");
            if (_deaths == null)
                _logger.LogError("_deaths is null");
            if (_assists == null)
                _logger.LogError("_assists is null");
            if (_accuracy == null)
                _logger.LogError("_accuracy is null");
        }

        public void Populate(LobbySummaryData data)
        {
            // The header is all-or-nothing. If any of the four header references or the three
            // strings is null, no header field, including the icon, is updated, and all keep
            // whatever they showed before.
            if (_modeIcon != null && _matchResult != null && _gameMode != null && _map != null && data.MatchResult is not null && data.GameMode is not null && data.MapName is not null)
            {
                _matchResult.text = data.MatchResult.ToUpper();
                _modeIcon.sprite = data.ModeIcon;
                _gameMode.text = data.GameMode.ToUpper();
                _map.text = data.MapName.ToUpper();
            }

            // Each box must be assigned here; unlike the header and text fields, the boxes are not
            // checked before use.
            _score.Populate(data.Score, _bestCircleColor, _improvementColor, _worseColor);
            _kills.Populate(data.Kills, _bestCircleColor, _improvementColor, _worseColor);
            _killDeathRatio.Populate(data.KillDeathRatio, _bestCircleColor, _improvementColor, _worseColor);
            _streak.Populate(data.Streak, _bestCircleColor, _improvementColor, _worseColor);
            _medals.Populate(data.Medals, _bestCircleColor, _improvementColor, _worseColor);
            // The four text fields are likewise updated together or not at all.
            if (_gold != null && _deaths != null && _assists != null && _accuracy != null)
            {
                _gold.text = data.Gold.ToString();
                _deaths.text = data.Deaths.ToString();
                _assists.text = data.Assists.ToString();
                // Accuracy is shown as its default string with a percent sign appended; for
                // example, a value of 42 becomes "42%".
                _accuracy.text = data.Accuracy.ToString() + "%";
            }
        }
    }
}
