/*
 * Pooled row for a clan list that Populate fills from a ClanData and a rank. Its two buttons raise
 * ViewClanPressed and MaximizeToggled for whoever subscribed, and that subscriber decides what
 * happens. The expanded state lives in IsMaximized and is shown through the animator's Opened
 * bool. SetMaximized sets both, OnEnable forces the animator closed for rows that are not
 * maximized, and Release clears the flag when the row returns to the pool. Ranks 1 to 3 get gold,
 * silver and bronze tints with gradients.
 */
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using TMPro;
using SBM.DependencyInjection.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Clan
{
    public sealed class ClanEntry : MonoPoolable, IMaximizableListElement
    {
        /// <summary>
        /// Capacity shown after the member count, so a clan with 12 members renders "12/20".
        /// </summary>
        private const int MaxClanMembers = 20;
        
        /// <summary>
        /// Animator parameter hash computed once and shared by all rows.
        /// </summary>
        private static readonly int OpenedParam = Animator.StringToHash("Opened");
        
        [SerializeField]
        private Animator _animator;
        
        [SerializeField]
        private TMP_Text _leaderboardPlaceText;
        
        [SerializeField]
        private Transform _placeUp;
        
        [SerializeField]
        private Transform _placeDown;
        
        [SerializeField]
        private Transform _placeEqual;
        
        [SerializeField]
        private TMP_Text _placeUpText;
        
        [SerializeField]
        private TMP_Text _placeDownText;
        
        [SerializeField]
        private TMP_Text _nameText;
        
        [SerializeField]
        private TMP_Text _membersText;
        
        [SerializeField]
        private TMP_Text _minValorText;
        
        [SerializeField]
        private TMP_Text _valorText;

        [SerializeField]
        private PressedButton _viewClanButton;

        [SerializeField]
        private SpinnerTarget _viewClanSpinnerTarget;

        [SerializeField]
        private ClanTag _clanTag;
        
        [SerializeField]
        private PressedButton _maximizeButton;

        [SerializeField]
        private Image _backgroundImage;

        [SerializeField]
        private Image[] _gradients;

        [SerializeField]
        private CustomColors _customColors;

        /// <summary>
        /// Clan last passed to Populate, kept so listeners of ViewClanPressed can read which clan
        /// the row shows.
        /// </summary>
        public ClanData ClanData { get; private set; }
        
        /// <summary>
        /// Exposed so the handler of ViewClanPressed can show a spinner on this row's button.
        /// </summary>
        public SpinnerTarget SpinnerTarget => _viewClanSpinnerTarget;
        
        public bool IsMaximized { get; set; }
        
        public event PressedHandler MaximizeToggled;
        public event ClanEntryHandler ViewClanPressed;

        public delegate void ClanEntryHandler(ClanEntry entry);

        protected override void Awake()
        {
            base.Awake();
            
            if (_viewClanButton != null)
            {
                _viewClanButton.onClick.AddListener(OnViewClanPressed);
            }
            
            if (_maximizeButton != null)
            {
                _maximizeButton.onClick.AddListener(OnMaximizeToggled);
            }
        }

        /// <summary>
        /// A pooled row may be enabled again with its animator left open, so rows that are not
        /// maximized are forced closed and appear collapsed.
        /// </summary>
        private void OnEnable()
        {
            if (!IsMaximized && isActiveAndEnabled && _animator != null)
            {
                _animator.SetBool(OpenedParam, false);
            }
        }

        /// <summary>
        /// Clears the expanded flag so a reused row does not start maximized.
        /// </summary>
        public override void Release()
        {
            base.Release();
            
            IsMaximized = false;
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (_viewClanButton != null)
            {
                _viewClanButton.onClick.RemoveListener(OnViewClanPressed);
            }
            
            if (_maximizeButton != null)
            {
                _maximizeButton.onClick.RemoveListener(OnMaximizeToggled);
            }
        }
        
        /// <summary>
        /// A null clanData clears ClanData but leaves the previous texts and colors on the row. The
        /// rank movement arrows are always hidden here.
        /// </summary>
        public void Populate(ClanAtlas clanAtlas, ClanData clanData, int rank, bool isLocalUser)
        {
            ClanData = clanData;
            
            if (clanData != null)
            {
                if (_leaderboardPlaceText != null)
                {
                    _leaderboardPlaceText.text = rank.ToString();
                }

                if (_placeUp != null)
                {
                    _placeUp.gameObject.SetActive(false);
                }

                if (_placeDown != null)
                {
                    _placeDown.gameObject.SetActive(false);
                }
                
                if (_placeEqual != null)
                {
                    _placeEqual.gameObject.SetActive(false);
                }

                if (_nameText != null && _customColors != null)
                {
                    _nameText.text = clanData.Name;
                    // The local player's own clan is highlighted; all others are white.
                    _nameText.color = isLocalUser ? _customColors.LeaderboardHighlightColor : Color.white;
                }

                if (_membersText != null)
                {
                    _membersText.text = $"{clanData.MemberAmount}/{MaxClanMembers}";
                }

                if (_minValorText != null)
                {
                    _minValorText.text = clanData.MinValor.ToString();
                }

                if (_valorText != null)
                {
                    _valorText.text = clanData.Valor.ToString();
                }

                // Ranks 1 to 3 get medal tints with gradients on. Any other rank, including 0 or a
                // negative one, gets the plain color with gradients hidden.
                if (_customColors != null)
                {
                    if (rank == 1)
                    {
                        SetRankColor(_customColors.LeaderboardGoldColor, true);
                    }
                    else if (rank == 2)
                    {
                        SetRankColor(_customColors.LeaderboardSilverColor, true);
                    }
                    else if (rank == 3)
                    {
                        SetRankColor(_customColors.LeaderboardBronzeColor, true);
                    }
                    else
                    {
                        SetRankColor(_customColors.LeaderboardUnexpandedColor, false);
                    }
                }

                if (_clanTag != null)
                {
                    _clanTag.Populate(clanAtlas, _customColors, clanData);
                }
            }
        }
        
        /// <summary>
        /// The flag is updated even while the row is inactive. The animator is set only while the
        /// row is active, and OnEnable later handles the closed case.
        /// </summary>
        public void SetMaximized(bool maximized)
        {
            IsMaximized = maximized;

            if (isActiveAndEnabled && _animator != null)
            {
                _animator.SetBool(OpenedParam, maximized);
            }
        }

        /// <summary>
        /// Applies the rank color's RGB but keeps each image's own alpha, so a background at alpha
        /// 0.5 stays at 0.5 in gold. Gradients are shown or hidden together, and hidden ones keep
        /// their old color.
        /// </summary>
        private void SetRankColor(Color color, bool enableGradients)
        {
            Color colorA = _backgroundImage != null ? new Color(color.r, color.g, color.b, _backgroundImage.color.a) : color;
            if (_backgroundImage != null)
            {
                _backgroundImage.color = colorA;
            }
            
            for (int i = 0; i < _gradients.Length; i++)
            {
                _gradients[i].gameObject.SetActive(enableGradients);

                if (enableGradients)
                {
                    colorA = new Color(color.r, color.g, color.b, _gradients[i].color.a);
                    _gradients[i].color = colorA;
                }
            }
        }
        
        /// <summary>
        /// Forwards the press with this row so one handler can serve all pooled rows.
        /// </summary>
        private void OnViewClanPressed()
        {
            ViewClanPressed?.Invoke(this);
        }
        
        private void OnMaximizeToggled()
        {
            MaximizeToggled?.Invoke(this);
        }
    }
}
