/*
 * Shows one gold reward as the amount with a leading plus sign, so 250 becomes "+250"; nothing
 * happens when no text is assigned.
 */
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Menus.SeasonStart
{
    public sealed class SeasonGoldReward : SBM.SBMBehaviour
    {
#pragma warning disable 649 // Field is never assigned to
        [SerializeField] private TMP_Text _goldText;
#pragma warning restore 649 // Field is never assigned to

        public void Populate(int goldAmount)
        {
            if (_goldText != null)
            {
                _goldText.text = "+" + goldAmount;
            }
        }
    }
}
