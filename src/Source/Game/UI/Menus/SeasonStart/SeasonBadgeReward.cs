/*
 * Fills one badge entry in the season rewards list with a sprite and a caption, skipping the image
 * or text when its reference is unassigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.SeasonStart
{
    public sealed class SeasonBadgeReward : SBM.SBMBehaviour
    {
#pragma warning disable 649 // Field is never assigned to
        [SerializeField] private Image _badgeImage;
        [SerializeField] private TMP_Text _badgeText;
#pragma warning restore 649 // Field is never assigned to

        public void Populate(Sprite sprite, string text)
        {
            if (_badgeImage != null)
            {
                _badgeImage.sprite = sprite;
            }
            if (_badgeText != null)
            {
                _badgeText.text = text;
            }
        }
    }
}
