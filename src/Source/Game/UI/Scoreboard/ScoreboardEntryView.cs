/*
 * Renders one pooled row of the scoreboard: a badge icon, a rank number and image, a name, score,
 * kills, deaths, assists, ready and host marks, and a clan tag. Each numeric setter stores its
 * value in a cached field and then writes the text or sprite, so a row can be read back later
 * (ScoreboardView.Extract relies on this). Init must run after each spawn and before BadgeID, Rank
 * or SetClan are set, because those setters read the atlases and colours that Init supplies. Most
 * UI references are null-checked, so a prefab missing a label still works for the other fields.
 */
using Source.Core.Util;
using Source.Game.Atlases;
using Source.Game.UI.Menus.Clan;
using SBM.DependencyInjection.Factories;
using SBM.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Scoreboard
{
    /// <summary>
    /// Pooled through a factory: ScoreboardView spawns rows, calls Init on each one, and despawns
    /// them, so a row can be reused for another player with stale values until they are
    /// overwritten.
    /// </summary>
    public sealed class ScoreboardEntryView : MonoPoolable
    {
        private IBadgeAtlas _badgeAtlas;

        private IRankAtlas _rankAtlas;
        private ClanAtlas _clanAtlas;

        private CustomColors _customColors;

        /// <summary>
        /// These hold the last value set on each numeric property, so the getters return the number
        /// itself and never parse the displayed text.
        /// </summary>
        private int _cachedBadgeID;
        private int _cachedRank;
        private int _cachedScore;
        private int _cachedKills;
        private int _cachedAssists;
        private int _cachedDeaths;

        [SerializeField]
        private Image _background;

        [SerializeField]
        private Image _icon;

        [SerializeField]
        private Image _isReadyCheckMark;

        [SerializeField]
        private Image _isHostCheckMark;

        [SerializeField]
        private TMP_Text _rankText;

        [SerializeField]
        private Image _rankImage;

        [SerializeField]
        private TMP_Text _name;

        [SerializeField]
        private TMP_Text _score;

        [SerializeField]
        private TMP_Text _kills;

        [SerializeField]
        private TMP_Text _deaths;

        [SerializeField]
        private TMP_Text _assists;

        [SerializeField]
        private ClanTag _clanTag;
        
        /// <summary>
        /// Stores the lookup services used by the setters below; without this call BadgeID, Rank
        /// and SetClan would dereference null fields.
        /// </summary>
        public void Init(IBadgeAtlas badgeAtlas, IRankAtlas rankAtlas, ClanAtlas clanAtlas, CustomColors customColors)
        {
            _badgeAtlas = badgeAtlas;
            _rankAtlas = rankAtlas;
            _clanAtlas = clanAtlas;
            _customColors = customColors;
        }

        public int BadgeID
        {
            get { return _cachedBadgeID; }
            set
            {
                _cachedBadgeID = value;
                // The badge sprite is looked up directly by ID, and the icon is hidden when the
                // atlas has no sprite for it.
                var sprite = _badgeAtlas.GetSprite(value);
                _icon.enabled = (sprite != null);
                if(_icon != null)
                {
                    _icon.sprite = sprite;
                }
            }
        }

        public int Rank
        {
            get { return _cachedRank; }
            set
            {
                _cachedRank = value;
                if(_rankText != null)
                {
                    // A rank of 0 shows no number; ScoreboardPlayerBinding passes 0 when ranks are
                    // not shown.
                    if(value == 0)
                    {
                        _rankText.text = string.Empty;
                    }
                    else
                    {
                        _rankText.text = LUTUtility.GetIntStringFromLUT(value);
                    }
                }

                // The rank image follows the same rule as the badge: a null sprite from the atlas
                // hides the image, so rank 0 shows no image as well if the atlas has no sprite for
                // it.
                var sprite = _rankAtlas.GetSprite(value);
                _rankImage.enabled = (sprite != null);
                if(_rankImage != null)
                {
                    _rankImage.sprite = sprite;
                }
            }
        }

        public string Title
        {
            // The name has no cached field; it is read back from the label and is null when there
            // is no label.
            get { return _name == null ? null : _name.text; }
            set
            {
                if (_name != null)
                {
                    _name.text = value;
                }
            }
        }

        public int Score
        {
            get { return _cachedScore; }
            set
            {
                _cachedScore = value;
                if (_score != null)
                {
                    _score.text = LUTUtility.GetIntStringFromLUT(value);
                }
            }
        }

        public int Kills
        {
            get { return _cachedKills; }
            set
            {
                _cachedKills = value;
                if (_kills != null)
                {
                    _kills.text = LUTUtility.GetIntStringFromLUT(value);
                }
            }
        }

        public int Deaths
        {
            get { return _cachedDeaths; }
            set
            {
                _cachedDeaths = value;
                if(_deaths != null)
                {
                    _deaths.text = LUTUtility.GetIntStringFromLUT(value);
                }
            }
        }

        public int Assists
        {
            get { return _cachedAssists; }
            set
            {
                _cachedAssists = value;
                if(_assists != null)
                {
                    _assists.text = LUTUtility.GetIntStringFromLUT(value);
                }
            }
        }
        
        public Color BackgroundColor
        {
            get { return _background == null ? default : _background.color; }
            set
            {
                if (_background != null)
                {
                    _background.color = value;
                }
            }
        }

        public Color TextColor
        {
            // Only the name label's colour is reported, because the setter gives all five labels
            // the same colour.
            get { return _name == null ? default : _name.color; }
            set
            {
                if (_name != null)
                {
                    _name.color = value;
                }

                if (_score != null)
                {
                    _score.color = value;
                }

                if (_kills != null)
                {
                    _kills.color = value;
                }

                if(_deaths != null)
                {
                    _deaths.color = value;
                }

                if(_assists != null)
                {
                    _assists.color = value;
                }
            }
        }

        /// <summary>
        /// Write-only: the value only toggles the check mark's GameObject and is not kept, so
        /// Extract cannot copy it.
        /// </summary>
        public bool IsReady
        {
            set { _isReadyCheckMark.gameObject.SetActive(value); }
        }

        public bool IsHost
        {
            set { _isHostCheckMark.gameObject.SetActive(value); }
        }
        
        /// <summary>
        /// The clan values are kept as read-only properties so that Extract can copy them into
        /// saved match stats; they change only through SetClan.
        /// </summary>
        public string ClanTag { get; private set; }

        public int ClanSymbol { get; private set; }

        public int ClanColor1 { get; private set; }

        public int ClanColor2 { get; private set; }

        public void SetClan(string clanTag, int clanTagSymbol, int clanTagColor1, int clanTagColor2)
        {
            ClanTag = clanTag;
            ClanSymbol = clanTagSymbol;
            ClanColor1 = clanTagColor1;
            ClanColor2 = clanTagColor2;

            // Redraws the tag widget with the atlas and colours passed to Init; an empty tag with
            // zero symbol and colours is what callers pass when clans are disabled.
            _clanTag.Populate(_clanAtlas, _customColors, clanTag, clanTagSymbol, clanTagColor1, clanTagColor2);
        }
    }
}
