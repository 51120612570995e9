/*
 * Lets the player edit a clan tag's symbol and two colors with three image carousels, showing a
 * live preview and saving the choices to the clan only on confirm. Initialize fills the symbol
 * carousel with atlas sprites 1 through Count-2 and both color carousels with the clan color list.
 * Opening the menu copies the clan's tag values into working fields, and Populate moves each
 * carousel to match. Carousel change callbacks update those fields and redraw the preview and
 * strikethrough markers. Confirm rejects equal colors; otherwise it writes the three values back
 * to the ClanData and pops the menu.
 */
namespace Source.Game.UI.Menus.Clan
{
    using System;
    using Source.Core.Util;
    using Source.Core.WebServices.Data;
    using Source.Game.Atlases;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using SBM.DependencyInjection;

    public sealed class ClanTagEditMenu : MenuView, IDisposable
    {
        private ClanData _clan;
        private Sprite[] _symbolSprites;
        /// <summary>
        /// Holds an atlas index, which is the carousel position plus one, not the carousel position
        /// itself.
        /// </summary>
        private int _tagSymbol;
        private int _tagColor1;
        private int _tagColor2;
        [SerializeField] private ClanTag _previewClanTag;
        [SerializeField] private PressedButton _confirmButton;
        [SerializeField] private ImageCarousel _symbolCarousel;
        [SerializeField] private ImageCarousel _primaryColorCarousel;
        [SerializeField] private ImageCarousel _secondaryColorCarousel;
        [SerializeField] private Image _primaryColorStrikethrough;
        [SerializeField] private Image _secondaryColorStrikethrough;

        [Inject] private ClanAtlas ClanAtlas { get; set; }
        [Inject] private CustomColors CustomColors { get; set; }
        [Inject] private BlockingMessage BlockingMessage { get; set; }

        protected override void Awake()
        {
            base.Awake();

            if (_confirmButton != null)
            {
                _confirmButton.onClick.AddListener(OnConfirmPressed);
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            // The atlas holds two sprites that are not offered as symbols, so with Count 10 the
            // array gets 8 sprites, taken from atlas indices 1 through 8.
            int clanSymbolSpriteCount = ClanAtlas.Count - 2;
            _symbolSprites = new Sprite[clanSymbolSpriteCount];
            for (int i = 0; i < clanSymbolSpriteCount; ++i)
            {
                _symbolSprites[i] = ClanAtlas.GetSprite(i + 1); // The clan tag symbols index starts at 1, not 0
            }

            if (_symbolCarousel != null)
            {
                _symbolCarousel.Init(_symbolSprites, OnSymbolChanged, OnSymbolCarouselFocused);
            }

            if (_primaryColorCarousel != null)
            {
                _primaryColorCarousel.Init(CustomColors.ClanColors, OnPrimaryColorChanged, OnPrimaryColorCarouselFocused);
            }

            if (_secondaryColorCarousel != null)
            {
                _secondaryColorCarousel.Init(CustomColors.ClanColors, OnSecondaryColorChanged, OnSecondaryColorCarouselFocused);
            }
        }

        protected override void OnMenuTransitionIn(object menuContext)
        {
            // Any context that is not a ClanData leaves _clan null and returns before Populate, so
            // the carousels keep their previous positions.
            _clan = menuContext as ClanData;
            if (_clan == null)
            {
                LogError("A ClanData is required to open this menu");
                return;
            }

            // These are working copies; the ClanData itself changes only in OnConfirmPressed, so
            // leaving the menu without confirming discards the edits.
            _tagSymbol = _clan.TagSymbol;
            _tagColor1 = _clan.TagColor1;
            _tagColor2 = _clan.TagColor2;

            Populate();
        }

        public void Dispose()
        {
            if (_confirmButton != null)
            {
                _confirmButton.onClick.RemoveListener(OnConfirmPressed);
            }

            ClanAtlas = null;
            CustomColors = null;
        }

        private void Populate()
        {
            if (_symbolCarousel != null)
            {
                // Subtracting one maps an atlas index back to a carousel position, e.g. symbol 3
                // goes to position 2; the clamp puts a clan whose symbol is 0 at position 0.
                int symbolIndex = Mathf.Max(0, _tagSymbol - 1); // The first clan tag symbol index is reserved for the standard clan tag
                _symbolCarousel.SetIndex(symbolIndex);
            }

            if (_primaryColorCarousel != null)
            {
                _primaryColorCarousel.SetIndex(_tagColor1);
            }

            if (_secondaryColorCarousel != null)
            {
                _secondaryColorCarousel.SetIndex(_tagColor2);
            }

            RefreshClanTag();
        }

        private void RefreshClanTag()
        {
            if (_previewClanTag != null)
            {
                _previewClanTag.Populate(
                    ClanAtlas,
                    CustomColors,
                    _clan.tag,
                    _tagSymbol,
                    _tagColor1,
                    _tagColor2);
            }
        }

        /// <summary>
        /// Both markers show only while the two colors are equal, which is the same case that makes
        /// OnConfirmPressed refuse to save.
        /// </summary>
        private void RefreshStrikethrough()
        {
            if (_primaryColorStrikethrough != null)
            {
                _primaryColorStrikethrough.gameObject.SetActive(_tagColor1 == _tagColor2);
            }

            if (_secondaryColorStrikethrough != null)
            {
                _secondaryColorStrikethrough.gameObject.SetActive(_tagColor1 == _tagColor2);
            }
        }

        private void OnSymbolChanged(int index)
        {
            // The reverse of the mapping in Populate: carousel position 0 stores symbol 1, so
            // picking a symbol can never store 0.
            _tagSymbol = index + 1; // The first clan tag symbol index is reserved for the standard clan tag
            RefreshClanTag();
        }

        private void OnPrimaryColorChanged(int index)
        {
            _tagColor1 = index;
            RefreshStrikethrough();
            RefreshClanTag();
        }

        private void OnSecondaryColorChanged(int index)
        {
            _tagColor2 = index;
            RefreshStrikethrough();
            RefreshClanTag();
        }

        private void OnConfirmPressed()
        {
            // Identical colors are refused before any field of the ClanData is written, so a
            // rejected confirm leaves the clan untouched.
            if (_tagColor1 == _tagColor2)
            {
                BlockingMessage.Display("You cannot choose two of the same color", 1.5f);
                return;
            }

            _clan.TagSymbol = _tagSymbol;
            _clan.TagColor1 = _tagColor1;
            _clan.TagColor2 = _tagColor2;
            _requestActiveMenuSignal.Fire(
                ScreenTransitionType.Pop,
                ScreenId.Back,
                true);
        }

        private void OnSymbolCarouselFocused()
        {
            if (_symbolCarousel != null)
            {
                // Each focus handler turns off the other two carousels and highlights its own, so
                // only the most recently focused one stays highlighted.
                _primaryColorCarousel.SetHighlighted(false);
                _secondaryColorCarousel.SetHighlighted(false);
                _symbolCarousel.SetHighlighted(true);
            }
        }

        private void OnPrimaryColorCarouselFocused()
        {
            if (_primaryColorCarousel != null)
            {
                _primaryColorCarousel.SetHighlighted(true);
                _secondaryColorCarousel.SetHighlighted(false);
                _symbolCarousel.SetHighlighted(false);
            }
        }

        private void OnSecondaryColorCarouselFocused()
        {
            if (_secondaryColorCarousel != null)
            {
                _primaryColorCarousel.SetHighlighted(false);
                _secondaryColorCarousel.SetHighlighted(true);
                _symbolCarousel.SetHighlighted(false);
            }
        }
    }
}
