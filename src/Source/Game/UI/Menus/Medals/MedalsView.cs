/*
 * Drives the medal menu screen. On each transition in, it clears any selection and then asks every
 * category view to refresh itself from the injected data service and the player's cached medal
 * records. It sums the returned visible and earned counts into a completion label. Category views
 * are named once in Initialize, and their list order must match DataService.MedalCategories,
 * because both loops pair them by index. Clicking a tile calls SelectEntry, which moves the glow
 * to that tile and fills the detail panel; the first selection after a reset swaps the instruction
 * text for the detail fields.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Signals;
using Object = UnityEngine.Object;

namespace Source.Game.UI.Menus.Medals
{
    public class MedalsView : MenuView
    {
        /// <summary>
        /// The tile currently glowing; null means the instruction text is shown instead of the
        /// details.
        /// </summary>
        private MedalEntry _selectedEntry;
        private Sprite _defaultSelectedMedalSprite;
        private float _defaultSelectedMedalAlpha;

        [SerializeField] private List<MedalCategoryView> _medalCategoryViews;
        [SerializeField] private TextMeshProUGUI _instructionsText;
        [SerializeField] private Image _selectedMedalImage;
        [SerializeField] private TextMeshProUGUI _selectedMedalTitleText;
        [SerializeField] private TextMeshProUGUI _selectedMedalDescriptionText;
        [SerializeField] private TextMeshProUGUI _selectedMedalCountText;
        [SerializeField] private TextMeshProUGUI _medalCompletionText;

        [Inject] private MedalEntryFactory MedalEntryFactory { get; set; }
        [Inject] private IDataService DataService { get; set; }
        [Inject] private IPlayerCache PlayerCache { get; set; }
        [Inject] private MedalsAtlas MedalsAtlas { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // Captures the panel's starting sprite and alpha so ResetState can restore them.
            if(_selectedMedalImage != null)
            {
                _defaultSelectedMedalSprite = _selectedMedalImage.sprite;
                _defaultSelectedMedalAlpha = _selectedMedalImage.color.a;
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            if(DataService != null)
            {
                List<MedalCategory> medalCategories = DataService.MedalCategories;

                // Requires _medalCategoryViews to have at least as many elements as there are
                // categories; extra views are left unnamed.
                for(int categoryIndex = 0; categoryIndex < medalCategories.Count; categoryIndex++)
                {
                    _medalCategoryViews[categoryIndex].Init(this, medalCategories[categoryIndex].Name);
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            MedalEntryFactory = null;
            DataService = null;
            PlayerCache = null;
            MedalsAtlas = null;
        }

        private void ResetState()
        {
            // Drops the selection, then returns the detail panel to its placeholder state.
            if (_selectedEntry != null)
            {
                _selectedEntry.SetGlow(false);
                _selectedEntry = null;
            }

            _selectedMedalImage.sprite = _defaultSelectedMedalSprite;
            _selectedMedalImage.SetAlpha(_defaultSelectedMedalAlpha);

            _instructionsText.enabled = true;
            _selectedMedalTitleText.enabled = false;
            _selectedMedalDescriptionText.enabled = false;
            _selectedMedalCountText.enabled = false;
        }

        private void Populate()
        {
            int totalVisibleMedalCount = 0;
            int totalEarnedMedalCount = 0;

            List<MedalCategory> medalCategories = DataService.MedalCategories;

            for (int categoryIndex = 0; categoryIndex < medalCategories.Count; categoryIndex++)
            {
                // Each category view resizes its own entries and returns its counts through the
                // out parameters.
                _medalCategoryViews[categoryIndex].Populate(categoryIndex, MedalsAtlas, DataService, PlayerCache.UserData.Medals, MedalEntryFactory, out int categoryVisibleMedalCount, out int categoryEarnedMedalCount);

                totalVisibleMedalCount += categoryVisibleMedalCount;
                totalEarnedMedalCount += categoryEarnedMedalCount;
            }

            // For example, 12 earned out of 40 visible reads "12 / 40".
            _medalCompletionText.text = string.Format("{0} / {1}", totalEarnedMedalCount, totalVisibleMedalCount);
        }

        protected override void OnMenuTransitionIn(object menuContext)
        {
            // Reset runs before Populate so the glow is cleared while the selected tile is still
            // tracked, since Populate may release surplus tiles.
            ResetState();
            Populate();
        }

        public void SelectEntry(MedalEntry selectedEntry, int medalID, int medalCount)
        {
            // Switching between tiles only moves the glow; the detail fields are already visible.
            if (_selectedEntry != null)
            {
                _selectedEntry.SetGlow(false);
            }
            else
            {
                _instructionsText.enabled = false;
                _selectedMedalTitleText.enabled = true;
                _selectedMedalDescriptionText.enabled = true;
                _selectedMedalCountText.enabled = true;
                // Replaces the default alpha saved in Awake with full opacity while a medal is
                // selected.
                _selectedMedalImage.SetAlpha(1f);
            }

            Medal medal = DataService.GetMedal(medalID);
            _selectedEntry = selectedEntry;
            _selectedEntry.SetGlow(true);

            // Mirrors MedalEntry.Populate: an unearned mystery medal shows placeholder text and
            // the missing-medal sprite.
            if(medal.IsMystery && medalCount == 0)
            {
                _selectedMedalTitleText.text = "MYSTERY MEDAL";
                _selectedMedalDescriptionText.text = "Earn this medal in-game to find out more.";
                _selectedMedalImage.sprite = MedalsAtlas.GetSprite("MedalMissing");
            }
            else
            {
                _selectedMedalTitleText.text = medal.Name;
                _selectedMedalDescriptionText.text = medal.Description;
                _selectedMedalImage.sprite = MedalsAtlas.GetSprite(medal.Asset);
            }

            // The count is shown here even when it is zero, unlike on the tile.
            _selectedMedalCountText.text = "x" + SBM.Utility.LUTUtility.GetIntStringFromLUT(medalCount);
        }
    }
}
