/*
 * Drives one category section of the badge screen, keeping a reused list of badge entries sized to
 * the badges in its category that are either visible or owned by the player. Init is called once
 * to link the owning view and set the title. Each later call to Populate first grows or shrinks
 * the entry list, then fills the entries in catalog order and reports how many were shown and how
 * many are earned. Equip finds an entry by badge ID and runs its click handler, so the owning view
 * handles selection and equip marking just as for a tap.
 */
using System.Collections.Generic;
using SBM;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using TMPro;
using Source.Game.Atlases;
using Color = UnityEngine.Color;
using Transform = UnityEngine.Transform;
using UnityEngine;

namespace Source.Game.UI.Menus.Badges
{
    public class BadgeCategoryView : SBMBehaviour
    {
        /// <summary>
        /// Entries currently spawned for this category, in display order; their count is kept equal
        /// to the visible badge count before they are filled.
        /// </summary>
        private List<BadgeEntry> _badgeEntries;
        /// <summary>
        /// Owning view, handed to every spawned entry so their clicks reach it.
        /// </summary>
        private BadgesView _badgesView;
        
        [SerializeField]
        private TextMeshProUGUI _nameText;

        [SerializeField]
        private Transform _entryListTransform;

        protected override void Awake()
        {
            base.Awake();
            _badgeEntries = new List<BadgeEntry>();
        }

        public void Init(BadgesView badgesView, string categoryName)
        {
            _badgesView = badgesView;
            _nameText.text = categoryName;
        }

        public void Populate(int categoryIndex,
                             IBadgeAtlas badgeAtlas,
                             IDataService dataService,
                             UserBadgeData[] userBadges,
                             BadgeEntryFactory factory,
                             out int categoryVisibleBadgeCount,
                             out int categoryEarnedBadgeCount,
                             Color lockedTintColor)
        {
            // Hides the section when the category index has no matching category in the data
            // service.
            if (dataService.BadgeCategtories.Count <= categoryIndex)
            {
                gameObject.SetActive(false);
            }

            // Category IDs are treated as one-based, so index 0 maps to category ID 1.
            int categoryID = categoryIndex + 1;
            // Resizing must come first, because PopulateEntries indexes the entry list without
            // bounds checks.
            EnsureEntryCount(categoryID, dataService, factory, userBadges);
            PopulateEntries(categoryID, badgeAtlas, dataService, userBadges, out categoryVisibleBadgeCount, out categoryEarnedBadgeCount, lockedTintColor);

            // A category with nothing visible or earned is hidden, for example one holding only
            // invisible badges the player lacks.
            if (categoryVisibleBadgeCount == 0)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Matches the entry count to the visible badge count by spawning from the factory or
        /// releasing from the tail; with 3 entries and 5 visible badges it spawns 2, and with 5
        /// entries and 2 visible it releases 3.
        /// </summary>
        private void EnsureEntryCount(int categoryID, IDataService dataService, BadgeEntryFactory factory, UserBadgeData[] userBadges)
        {
            int totalVisibleBadges = GetVisibleBadgeCount(categoryID, dataService, userBadges);

            if (_badgeEntries.Count < totalVisibleBadges)
            {
                int diff = (totalVisibleBadges - _badgeEntries.Count);

                for (int i = 0; i < diff; i++)
                {
                    BadgeEntry badgeEntry = factory.Spawn();
                    // Passing false keeps the entry's local layout values instead of preserving
                    // its world position under the new parent.
                    badgeEntry.Transform.SetParent(_entryListTransform, false);
                    badgeEntry.BadgesView = _badgesView;
                    _badgeEntries.Add(badgeEntry);
                }
            }
            else if (_badgeEntries.Count > totalVisibleBadges)
            {
                int diff = (_badgeEntries.Count - totalVisibleBadges);

                for (int i = 0; i < diff; i++)
                {
                    // Removing from the end keeps the indices of the remaining entries unchanged.
                    int finalIndex = (_badgeEntries.Count - 1);
                    BadgeEntry badgeEntry = _badgeEntries[finalIndex];
                    badgeEntry.Release();
                    _badgeEntries.RemoveAt(finalIndex);
                }
            }
        }

        /// <summary>
        /// Walks the whole badge catalog and fills the next entry for each badge in this category
        /// that is visible or unlocked, so the order matches the catalog order. The filter must
        /// match GetVisibleBadgeCount; otherwise the number of filled entries and the number of
        /// spawned entries would differ.
        /// </summary>
        private void PopulateEntries(int categoryID,
                                     IBadgeAtlas badgeAtlas,
                                     IDataService dataService,
                                     UserBadgeData[] userBadges,
                                     out int categoryVisibleBadgeCount,
                                     out int categoryEarnedBadgeCount,
                                     Color lockedTintColor)
        {
            List<Badge> badges = dataService.Badges;

            int badgeEntryIndex = 0;
            categoryEarnedBadgeCount = 0;

            for (int badgeIndex = 0; badgeIndex < badges.Count; badgeIndex++)
            {
                Badge badge = badges[badgeIndex];
                
                if(badge.CategoryID != categoryID)
                    continue;
                
                bool isBadgeUnlocked = GetHasPlayerUnlockedBadge(userBadges, badge);

                // An invisible badge still shows once the player owns it.
                if (!badge.IsVisible && !isBadgeUnlocked)
                    continue;

                if (isBadgeUnlocked)
                {
                    categoryEarnedBadgeCount++;
                }
                
                _badgeEntries[badgeEntryIndex].Populate(badgeAtlas, badge, isBadgeUnlocked, lockedTintColor);
                badgeEntryIndex++;
            }

            // The number of filled entries is the visible count; with 4 catalog badges in the
            // category, one of them invisible and not owned, it is 3.
            categoryVisibleBadgeCount = badgeEntryIndex;
        }

        /// <summary>
        /// Counts with the same rule PopulateEntries uses: the badge is in this category and is
        /// either visible or owned.
        /// </summary>
        private static int GetVisibleBadgeCount(int categoryID, IDataService dataService, UserBadgeData[] userBadges)
        {
            int badgeCount = 0;

            for (int i = 0; i < dataService.Badges.Count; i++)
            {
                Badge badge = dataService.Badges[i];
                bool isBadgeUnlocked = GetHasPlayerUnlockedBadge(userBadges, badge);

                if (badge.CategoryID != categoryID)
                    continue;
                
                if (badge.IsVisible || isBadgeUnlocked)
                {
                    badgeCount++;
                }
            }

            return badgeCount;
        }

        /// <summary>
        /// Does a linear search of the player's badge records, and the first record with a matching
        /// ID decides through its IsOwned flag. A badge with no record counts as not unlocked.
        /// </summary>
        private static bool GetHasPlayerUnlockedBadge(UserBadgeData[] userBadges, Badge badge)
        {
            for (int i = 0; i < userBadges.Length; i++)
            {
                UserBadgeData userBadge = userBadges[i];

                if (badge.ID == userBadge.ID)
                {
                    return userBadge.IsOwned;
                }
            }

            return false;
        }

        /// <summary>
        /// Clicks the first entry showing the given badge ID and does nothing if no entry has it.
        /// </summary>
        public void Equip(int badgeID)
        {
            for (int i = 0; i < _badgeEntries.Count; i++)
            {
                BadgeEntry badgeEntry = _badgeEntries[i];
                if (badgeEntry.BadgeID == badgeID)
                {
                    badgeEntry.OnClicked();
                    break;
                }
            }
        }
    }
}
