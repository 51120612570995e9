/*
 * Runs the badge collection menu. On each transition in, it clears the previous selection and
 * equipped markers, repopulates every category view from the data service and player cache, writes
 * the earned/total completion text, and then selects the currently equipped badge. Selecting an
 * unlocked badge that is not equipped shows a spinner and sends an edit request. A successful
 * response moves the equipped frame and writes the new ID into the cached profile. The category
 * view list is matched to the data service categories by index.
 */
using System.Collections.Generic;
using SBM.DependencyInjection;
using Source.Core;
using Source.Core.Caches;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using TMPro;
using Source.Game.Atlases;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Badges
{
    public class BadgesView : MenuView
    {
        /// <summary>
        /// Entry with the selection glow; at most one glows at a time.
        /// </summary>
        private BadgeEntry _selectedEntry;
        /// <summary>
        /// Entry with the equipped frame; at most one is marked.
        /// </summary>
        private BadgeEntry _equippedEntry;
        
        [Inject]
        private BadgeEntryFactory BadgeEntryFactory { get; set; }
        
        [Inject]
        private IDataService DataService { get; set; }
        
        [Inject]
        private IPlayerCache PlayerCache { get; set; }
        
        [Inject]
        private IBadgeAtlas BadgeAtlas { get; set; }
        
        [Inject]
        private IClientAPIService ClientAPIService { get; set; }

        [Inject]
        private Spinner Spinner { get; set; }
        
        [Inject]
        private CustomColors CustomColors { get; set; }

        [SerializeField]
        private List<BadgeCategoryView> _badgeCategoryViews;

        [SerializeField]
        private Image _selectedBadgeImage;
        
        [SerializeField]
        private TextMeshProUGUI _selectedBadgeTitleText;
        
        [SerializeField]
        private TextMeshProUGUI _selectedBadgeRarityText;
        
        [SerializeField]
        private TextMeshProUGUI _badgeCompletionText;

        public override void Initialize()
        {
            base.Initialize();

            if (DataService != null)
            {
                List<BadgeCategory> categories = DataService.BadgeCategtories;
                // Category i is bound to the i-th serialized category view, so that list needs at
                // least as many views as there are categories.
                for (int i = 0; i < categories.Count; i++)
                {
                    BadgeCategory category = categories[i];
                    _badgeCategoryViews[i].Init(this, category.Name);
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Clears the injected references when the menu is destroyed.
            BadgeEntryFactory = null;
            DataService = null;
            PlayerCache = null;
            BadgeAtlas = null;
            ClientAPIService = null;
            Spinner = null;
            CustomColors = null;
        }

        /// <summary>
        /// Entries are pooled and can be refilled with different badges, so the stale glow and
        /// frame are cleared before repopulating.
        /// </summary>
        private void ResetState()
        {
            if (_selectedEntry != null)
            {
                _selectedEntry.SetGlow(false);
                _selectedEntry = null;
            }

            if (_equippedEntry != null)
            {
                _equippedEntry.SetEquipped(false);
                _equippedEntry = null;
            }
        }

        private void Populate()
        {
            int totalBadgeCount = 0;
            int earnedBadgeCount = 0;
            Color lockedTintColor = CustomColors.BadgeLockedTintColor;
            List<BadgeCategory> categories = DataService.BadgeCategtories;

            for (int i = 0; i < categories.Count; i++)
            {
                // Each category returns its visible and earned counts through out parameters, and
                // these are summed over all categories.
                _badgeCategoryViews[i].Populate(i, BadgeAtlas, DataService, PlayerCache.UserData.Badges, BadgeEntryFactory, out int categoryTotal, out int categoryEarned, lockedTintColor);
                totalBadgeCount += categoryTotal;
                earnedBadgeCount += categoryEarned;
            }

            // For example, 12 earned out of 40 visible shows "12 / 40".
            _badgeCompletionText.text = $"{earnedBadgeCount} / {totalBadgeCount}";
        }

        protected override void OnMenuTransitionIn(object menuContext)
        {
            ResetState();
            Populate();
            // This must follow Populate because it looks up entries that Populate creates.
            SelectEquippedBadge(PlayerCache.UserData.Profile.BadgeID);
        }

        public void SelectEntry(BadgeEntry selectedEntry, int badgeID, bool isBadgeUnlocked)
        {
            // Removes the glow from the previous selection before moving it to the new entry.
            if (_selectedEntry != null)
            {
                _selectedEntry.SetGlow(false);
            }

            Badge selectedBadge = DataService.GetBadge(badgeID);
            _selectedEntry = selectedEntry;
            _selectedEntry.SetGlow(true);

            // A locked mystery badge shows a fixed title, a hint and the placeholder sprite
            // instead of its real details.
            if (selectedBadge.IsMystery && !isBadgeUnlocked)
            {
                _selectedBadgeTitleText.text = "MYSTERY BADGE";
                _selectedBadgeRarityText.text = "Earn this badge in-game to find out more.";
                _selectedBadgeImage.sprite = BadgeAtlas.GetSprite("BadgeMissing");
            }
            else
            {
                _selectedBadgeTitleText.text = selectedBadge.Name;
                _selectedBadgeRarityText.text = selectedBadge.Description;
                _selectedBadgeImage.sprite = BadgeAtlas.GetSprite(selectedBadge.Asset);
            }

            int equippedBadgeID = PlayerCache.UserData.Profile.BadgeID;
            
            // Selecting the badge that is already equipped only marks it, with no request.
            // Selecting a locked, unequipped badge only shows its details.
            if (_selectedEntry.BadgeID == equippedBadgeID)
            {
                SetBadgeAsEquipped(_selectedEntry);
            }
            else if (isBadgeUnlocked) // user earned badge
            {
                _selectedEntry.SetSpinner(Spinner, true);
                // The entry is captured in a local so the response updates the entry that made the
                // request, even if the selection has changed by then.
                BadgeEntry requestedEntry = _selectedEntry;
                ClientAPIService.EditBadge(badgeID, response => OnEditBadge(requestedEntry, response));
            }
        }

        /// <summary>
        /// Moves the equipped frame from the previous equipped entry to the given one.
        /// </summary>
        private void SetBadgeAsEquipped(BadgeEntry entry)
        {
            if (_equippedEntry != null)
            {
                _equippedEntry.SetEquipped(false);
            }

            _equippedEntry = entry;
            entry.SetEquipped(true);
        }

        private void SelectEquippedBadge(int equippedBadgeID)
        {
            Badge badge = DataService.GetBadge(equippedBadgeID);
            // Category IDs are one-based, so a badge in category 3 goes to view index 2. Equip
            // then clicks the entry, and SelectEntry sees that its ID matches the equipped ID, so
            // it marks the entry without sending a request.
            int categoryIndex = (badge.CategoryID - 1);
            _badgeCategoryViews[categoryIndex].Equip(equippedBadgeID);
        }

        private void OnEditBadge(BadgeEntry entry, EditBadgeResponse response)
        {
            // On failure the equipped marker and the cached profile stay as they were. The spinner
            // is stopped in both cases.
            if (response.Success)
            {
                SetBadgeAsEquipped(entry);
                PlayerCache.UserData.Profile.BadgeID = response.BadgeData.BadgeID;
            }

            entry.SetSpinner(Spinner, false);
        }
    }
}
