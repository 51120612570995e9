/*
 * Draws a clan tag badge: the background is tinted by a primary color index, and the symbol icon
 * and the tag text are both tinted by a secondary index. If there is no clan data, or the tag text
 * is empty while _showTagWhenTextEmpty is off, it switches to the blank tag sprite and hides the
 * icon and text.
 */
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Clan
{
    public sealed class ClanTag : SBM.SBMBehaviour
    {
        private const string ClanTagBlank = "ClanTagBlank";

        [SerializeField] private Image _background;
        [SerializeField] private Image _icon;
        [SerializeField] private TMPro.TMP_Text _text;
        [SerializeField] private bool _showTagWhenTextEmpty;

        private Sprite _originalSprite;

        protected override void Awake()
        {
            base.Awake();

            if (_background != null)
            {
                // The starting background sprite is saved so that Populate can restore it after
                // SetEmpty has swapped in the blank sprite.
                _originalSprite = _background.sprite;
            }
        }

        public void Populate(ClanAtlas clanAtlas, CustomColors customColors, ClanData clanData)
        {
            if (clanData != null)
            {
                Populate(clanAtlas, customColors, clanData.tag, clanData.TagSymbol, clanData.TagColor1, clanData.TagColor2);
            }
            else
            {
                SetEmpty(clanAtlas);
            }
        }

        public void Populate(ClanAtlas clanAtlas, CustomColors customColors, string tag, int symbol, int primaryColor, int secondaryColor)
        {
            if (!string.IsNullOrEmpty(tag) || _showTagWhenTextEmpty)
            {
                _background.sprite = _originalSprite;
                _background.color = ToColor(customColors, primaryColor);

                _icon.enabled = true;
                _icon.sprite = clanAtlas.GetSprite(symbol);
                _icon.color = ToColor(customColors, secondaryColor);

                _text.enabled = true;
                _text.text = tag;
                // The text reuses the icon's resolved color, so both always match the secondary
                // index.
                _text.color = _icon.color;
            }
            else
            {
                SetEmpty(clanAtlas);
            }
        }

        private void SetEmpty(ClanAtlas clanAtlas)
        {
            _background.sprite = clanAtlas.GetSprite(ClanTagBlank);
            _background.color = Color.white;

            _icon.enabled = false;
            _text.enabled = false;
        }

        /// <summary>
        /// Looks up the index in the custom clan color table. An index equal to or past the table's
        /// length logs an error and falls back to white; for example, index 8 with 8 colors gives
        /// white.
        /// </summary>
        private Color ToColor(CustomColors customColors, int colorIndex)
        {
            if (colorIndex < customColors.ClanColors.Length)
            {
                return customColors.ClanColors[colorIndex];
            }
            else
            {
                LogError("Could not find clan color index: " + colorIndex);
            }

            return Color.white;
        }
    }
}
