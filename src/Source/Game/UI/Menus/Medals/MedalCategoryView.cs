/*
 * Fills one category section of the medal menu. Given a zero-based category index, it picks the
 * visible medals whose CategoryID is that index plus one and resizes a list of pooled MedalEntry
 * children to match their count. It then fills each entry with the player's unlock amount and
 * reports the visible and earned counts back to the caller. Init must run before Populate so that
 * newly spawned entries receive the owning MedalsView for click handling. Entries persist between
 * Populate calls and are only spawned or released to close the gap. A section with no visible
 * medals, or an index past the category list, deactivates its GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Source.Game.Atlases;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using SBM;

namespace Source.Game.UI.Menus.Medals
{
    public class MedalCategoryView : SBMBehaviour
    {
        /// <summary>
        /// Pooled entries in display order; after EnsureEntryCount its length equals the category's
        /// visible medal count.
        /// </summary>
        private List<MedalEntry> _medalEntries;
        private MedalsView _medalsView;

        [SerializeField] private TextMeshProUGUI _nameText;
        [SerializeField] private Transform _entryListTransform;

        protected override void Awake()
        {
            base.Awake();
            _medalEntries = new List<MedalEntry>();
        }

        public void Init(MedalsView medalsView, string categoryName)
        {
            _medalsView = medalsView;
            _nameText.text = categoryName;
        }

        public void Populate(int categoryIndex, MedalsAtlas medalsAtlas, IDataService dataService, UserMedalData[] userMedals, MedalEntryFactory factory, out int categoryVisibleMedalCount, out int categoryEarnedMedalCount)
        {
            // When called from MedalsView.Populate, that loop's bound keeps this false; for an
            // index past the end the section hides itself and reports zero for both counts.
            if (categoryIndex >= dataService.MedalCategories.Count)
            {
                gameObject.SetActive(false);
                categoryVisibleMedalCount = 0;
                categoryEarnedMedalCount = 0;
                return;
            }

            // Category IDs are one-based, so index 0 selects medals with CategoryID 1.
            int categoryID = categoryIndex + 1;

            // Sizing must come first: PopulateEntries indexes _medalEntries by visible-medal
            // position with no bounds check.
            EnsureEntryCount(categoryID, dataService, factory);
            PopulateEntries(categoryID, medalsAtlas, dataService, userMedals, out categoryVisibleMedalCount, out categoryEarnedMedalCount);

            if (categoryVisibleMedalCount == 0)
            {
                gameObject.SetActive(false);
            }
        }

        private void EnsureEntryCount(int categoryID, IDataService dataService, MedalEntryFactory factory)
        {
            int visibleMedalCount = GetVisibleMedalCount(categoryID, dataService);

            // Example: 3 pooled entries and 5 visible medals spawn 2; 7 entries and 5 visible
            // release the last 2.
            if (_medalEntries.Count < visibleMedalCount)
            {
                int spawnCount = visibleMedalCount - _medalEntries.Count;

                for (int entryIndex = 0; entryIndex < spawnCount; entryIndex++)
                {
                    MedalEntry entry = factory.Spawn();
                    entry.Transform.SetParent(_entryListTransform, false);
                    entry.MedalsView = _medalsView;
                    _medalEntries.Add(entry);
                }
            }
            else if (_medalEntries.Count > visibleMedalCount)
            {
                int releaseCount = _medalEntries.Count - visibleMedalCount;

                for (int entryIndex = 0; entryIndex < releaseCount; entryIndex++)
                {
                    // Removes from the tail so the remaining entries keep their positions.
                    int removeIndex = _medalEntries.Count - 1;
                    MedalEntry entry = _medalEntries[removeIndex];
                    entry.Release();
                    _medalEntries.RemoveAt(removeIndex);
                }
            }
        }

        private void PopulateEntries(int categoryID, MedalsAtlas medalsAtlas, IDataService dataService, UserMedalData[] userMedals, out int categoryVisibleMedalCount, out int categoryEarnedMedalCount)
        {
            List<Medal> medals = dataService.Medals;
            int entryIndex = 0;
            categoryEarnedMedalCount = 0;

            for (int medalIndex = 0; medalIndex < medals.Count; medalIndex++)
            {
                Medal medal = medals[medalIndex];

                // Uses the same filter as GetVisibleMedalCount, so entryIndex never runs past the
                // entries sized for it.
                if (medal.CategoryID == categoryID && medal.IsVisible)
                {
                    int playerUnlockCount = GetPlayerMedalUnlockCount(userMedals, medal);

                    if (playerUnlockCount > 0)
                    {
                        categoryEarnedMedalCount += 1;
                    }

                    _medalEntries[entryIndex].Populate(medalsAtlas, medal, playerUnlockCount);
                    entryIndex++;
                }
            }

            categoryVisibleMedalCount = entryIndex;
        }

        private static int GetVisibleMedalCount(int categoryID, IDataService dataService)
        {
            int count = 0;

            for (int medalIndex = 0; medalIndex < dataService.Medals.Count; medalIndex++)
            {
                Medal medal = dataService.Medals[medalIndex];
                if (medal.CategoryID == categoryID && medal.IsVisible)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Returns the Amount of the first user record whose ID matches, or 0 when none does; a
        /// medal counts as earned when this is above zero.
        /// </summary>
        private static int GetPlayerMedalUnlockCount(UserMedalData[] userMedals, Medal medal)
        {
            int playerUnlockCount = 0;

            for (int userMedalIndex = 0; userMedalIndex < userMedals.Length; userMedalIndex++)
            {
                UserMedalData userMedal = userMedals[userMedalIndex];

                if (medal.ID == userMedal.ID)
                {
                    playerUnlockCount = userMedal.Amount;
                    break;
                }
            }

            return playerUnlockCount;
        }
    }
}
