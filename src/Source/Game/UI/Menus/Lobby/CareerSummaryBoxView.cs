/*
 * Fills a summary box that compares the round's value with the career value. It sets both as text,
 * colours the round value, colours a circle, shows an up arrow when the round improved and shows a
 * best-score layout on a new best. Populate does nothing unless all five serialized references are
 * assigned.
 */
using SBM;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Lobby
{
    public class CareerSummaryBoxView : SBMBehaviour
    {
        private const string CareerAverageText = "CAREER AVG: ";

        [SerializeField] private TMP_Text _round = null;
        [SerializeField] private TMP_Text _career = null;
        [SerializeField] private Image _arrow = null;
        [SerializeField] private Image _circle = null;
        [SerializeField] private GameObject _bestLayout = null;

        public void Populate(LobbySummaryBoxData data, Color bestCircleColor, Color improvementColor, Color worseColor)
        {
            if (_round != null && _career != null && _arrow != null && _circle != null && _bestLayout != null)
            {
                // The "0.##" format prints at most two decimals and drops trailing zeros: 3.456
                // becomes "3.46" and 7 becomes "7".
                _round.text = data.Round.ToString("0.##");
                _career.text = CareerAverageText + data.Career.ToString("0.##");
                // Improvement is measured against PreviousCareer, not the updated Career. For
                // example, a round of 10 against a previous career of 8 is an improvement.
                bool improved = data.Round > data.PreviousCareer;
                _round.color = improved ? improvementColor : Color.white;

                // A new best takes priority over the other cases. Otherwise a round below the
                // career value gives the worse colour: round 5 against career 6 is worse, and
                // round 6 against career 6 is white.
                if (data.NewBest)
                {
                    _circle.color = bestCircleColor;
                }
                else if (data.Round < data.Career)
                {
                    _circle.color = worseColor;
                }
                else
                {
                    _circle.color = Color.white;
                }

                SetArrowOrientation(_arrow, improved, improvementColor);

                _bestLayout.SetActive(data.NewBest);
            }
        }

        /// <summary>
        /// The arrow is shown only for an improvement, with its rotation reset to identity and its
        /// colour set; in every other case it is hidden.
        /// </summary>
        private void SetArrowOrientation(Image arrow, bool improved, Color improvementColor)
        {
            if (arrow != null)
            {
                if (improved)
                {
                    arrow.enabled = true;
                    arrow.transform.rotation = Quaternion.identity;
                    arrow.color = improvementColor;
                }
                else
                {
                    arrow.enabled = false;
                }
            }
        }
    }
}
