/*
 * Fills one friend row in a clan or friends list. Populate writes the alias, looks up the badge
 * sprite by ID, hands the clan tag to ClanTag, and then calls SetOnline. SetOnline can also be
 * called alone to refresh just the status image. Each unassigned serialized reference is skipped
 * on its own.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using SBM;

using Source.Game.Atlases;
using Source.Game.UI.Menus.Clan;

using Source.Core.Util;
using Source.Core.WebServices.Data;

namespace Source.Game.UI 
{
    /// <summary>
    /// Sigle instance of a clan friend used in the list of clan/friends UI.
    /// </summary>
    public sealed class FriendUI : SBMBehaviour
    {
        #region Fields

        [SerializeField]
        private Image _badgeImage;

        [SerializeField]
        private Image _onlineStatusImage;

        [SerializeField]
        private TMP_Text _nameText;

        [SerializeField]
        private ClanTag _clanTag;

        [SerializeField]
        private CustomColors _customColors;

        #endregion // Fields

        #region Monobehaviour

        /// <summary>
        /// Monobehaviour override.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
        }
        #endregion // Monobehaviour

        #region Public Methods

        public void Populate(IBadgeAtlas badgeAtlas, ClanAtlas clanAtlas, ProfileData profile, ClanData clanData, bool online, bool inGame)
        {
            if (_nameText!= null)
            {
                _nameText.text = profile.Alias;
            }

            if (_badgeImage != null)
            {
                // The sprite comes from the passed-in atlas, keyed by the profile's badge ID, so
                // badgeAtlas must be non-null whenever a badge image is assigned.
                _badgeImage.sprite = badgeAtlas.GetSprite(profile.BadgeID);
            }

            if (_clanTag != null)
            {
                _clanTag.Populate(clanAtlas, _customColors, clanData);
            }
            SetOnline(online, inGame);
        }

        public void SetOnline(bool online, bool inGame)
        {
            if (_onlineStatusImage != null)
            {
                // The image is visible when either flag is true. In-game is checked first, so
                // (true, true) gets the in-game color. When both flags are false the image is only
                // disabled and keeps its last color.
                _onlineStatusImage.enabled = online || inGame;

                if (inGame)
                {
                    _onlineStatusImage.color = _customColors.FriendInGameColor;
                }
                else if (online)
                {
                    _onlineStatusImage.color = _customColors.FriendOnlineColor;
                }
            }
        }
        #endregion // Public Methods
    }
}
