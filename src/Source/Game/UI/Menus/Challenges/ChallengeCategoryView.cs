/*
 * Heads one challenge category in a list and manages the pooled challenge entries that follow it
 * as siblings under the same parent, not as its children. Populate maps the zero-based index to a
 * category ID and resizes the entry pool to the number of challenges in that category. It then
 * fills the entries in data order while summing the player's collected levels. The category hides
 * itself when its index is past the known categories or it has no challenges, and Init must run
 * first so new entries get the challenges view.
 */
using System.Collections.Generic;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using UnityEngine;
using Source.Game.Atlases;
using TMPro;
using SBM;

namespace Source.Game.UI.Menus.Challenges
{
    public class ChallengeCategoryView : SBMBehaviour
    {
        [SerializeField] private TMP_Text _nameText;

        private List<ChallengeEntry> _challengeEntries;
        private ChallengesView _challengesView;

        private Transform _parentTransform;

        protected override void Awake()
        {
            base.Awake();

            // Entries are parented here rather than under this object so they sit alongside the
            // category headers in the same list layout.
            _parentTransform = _transform.parent;
            _challengeEntries = new List<ChallengeEntry>();
        }

        public void Init(ChallengesView challengesView, string categoryName)
        {
            _challengesView = challengesView;
            _nameText.text = categoryName;
        }

        public void Populate(
            int categoryIndex, 
            IDataService dataService,
            ChallengesAtlas challengesAtlas, 
            UserChallengeData[] userChallenges,
            ChallengeEntryFactory factory,
            out int collectedChallengeLevelCount)
        {
            // Category IDs are one-based: index 0 maps to ID 1.
            int categoryID = categoryIndex + 1;

            // Disable category if the index corresponds to a category that doesn't exist
            if (dataService.ChallengeCategories.Count <= categoryIndex)
            {
                gameObject.SetActive(false);

                collectedChallengeLevelCount = 0;
                return;
            }

            EnsureEntryCount(categoryID, dataService, factory);

            PopulateEntries(
                categoryID, 
                dataService,
                challengesAtlas, 
                userChallenges,
                out collectedChallengeLevelCount,
                out int entryCount);

            // Disable category if it has no challenges
            if (entryCount == 0)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Grows or shrinks the entry list to match the category's challenge count so
        /// PopulateEntries can index it without going out of range.
        /// </summary>
        private void EnsureEntryCount(int categoryID, IDataService dataService, ChallengeEntryFactory factory)
        {
            int challengesInCategoryCount = GetVisibleChallengeCount(categoryID, dataService);
            int categorySiblingIndex = _transform.GetSiblingIndex();

            if (_challengeEntries.Count < challengesInCategoryCount)
            {
                int countDelta = challengesInCategoryCount - _challengeEntries.Count;
                for (int i = 0; i < countDelta; i++)
                {
                    ChallengeEntry challengeEntry = factory.Spawn();
                    challengeEntry.Transform.SetParent(_parentTransform, false);
                    // New entries go directly after the header; with the header at sibling index
                    // 4, three new entries land at 5, 6 and 7, ahead of any entries already there.
                    challengeEntry.Transform.SetSiblingIndex(categorySiblingIndex + 1 + i);
                    challengeEntry.ChallengesView = _challengesView;
                    _challengeEntries.Add(challengeEntry);
                }
            }
            else if(_challengeEntries.Count > challengesInCategoryCount)
            {
                int countDelta = _challengeEntries.Count - challengesInCategoryCount;
                for (int i = 0; i < countDelta; i++)
                {
                    // Removes from the end so the remaining entries keep their order.
                    int entryIndex = _challengeEntries.Count - 1;

                    ChallengeEntry challengeEntry = _challengeEntries[entryIndex];
                    challengeEntry.Release();
                    _challengeEntries.RemoveAt(entryIndex);
                }
            }
        }

        private void PopulateEntries(
            int categoryID,
            IDataService dataService,
            ChallengesAtlas challengesAtlas, 
            UserChallengeData[] userChallenges,
            out int collectedChallengeLevelCount,
            out int populatedEntryCount)
        {
            List<Challenge> challenges = dataService.Challenges;
            collectedChallengeLevelCount = 0;

            populatedEntryCount = 0;

            for (int i = 0; i < challenges.Count; i++)
            {
                Challenge challenge = challenges[i];

                if (challenge.CategoryID != categoryID)
                {
                    continue;
                }

                UserChallengeData userChallengeData = GetPlayerChallengeData(userChallenges, challenge);
                // Challenges the player has no data for add 0; levels 3 and 5 plus one missing
                // record give 8.
                collectedChallengeLevelCount += userChallengeData?.LastLevelCollected ?? 0;

                _challengeEntries[populatedEntryCount].Populate(challengesAtlas, challenge, userChallengeData);
                ++populatedEntryCount;
            }
        }

        private static int GetVisibleChallengeCount(int categoryID, IDataService dataService)
        {
            int count = 0;

            for (int c = 0; c < dataService.Challenges.Count; ++c)
            {
                Challenge challenge = dataService.Challenges[c];

                if (challenge.CategoryID != categoryID)
                {
                    continue;
                }

                ++count;
            }

            return count;
        }

        /// <summary>
        /// Linear search returning the first user record whose ID matches the challenge, or null
        /// when none does.
        /// </summary>
        private static UserChallengeData GetPlayerChallengeData(UserChallengeData[] userChallenges, Challenge challenge)
        {
            for (int i = 0; i < userChallenges.Length; ++i)
            {
                UserChallengeData userChallenge = userChallenges[i];

                if (challenge.ID != userChallenge.ID)
                {
                    continue;
                }

                return userChallenge;
            }

            return null;
        }
    }
}
