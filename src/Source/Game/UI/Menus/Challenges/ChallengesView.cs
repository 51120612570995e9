/*
 * Shows the challenge categories, each through a ChallengeCategoryView, and tracks one selected
 * entry and at most one collect waiting for the server. Initialize pairs the category views with
 * DataService's categories. Each menu transition clears the selection and repopulates from the
 * player cache, summing the collected level counts into the "x / total" text. Collect starts a
 * spinner and a server request. The response handler stops the spinner, and on success it plays a
 * coin fountain, applies the inventory updates, raises the count and sends telemetry. It then
 * always refreshes the entry and clears the pending level.
 */
using System.Collections.Generic;
using SBM;
using SBM.DependencyInjection;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;
using Source.Game.Atlases;
using Source.Game.UI.Menus.Armory;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Menus.Challenges
{
    public class ChallengesView : MenuView
    {
        [SerializeField]
        private List<ChallengeCategoryView> _challengeCategoryViews = null;

        [SerializeField]
        private TMP_Text _challengeCompletionText = null;

        [Inject]
        private ChallengeEntryFactory ChallengeEntryFactory { get; set; } = null;
        [Inject]
        private IDataService DataService { get; set; } = null;
        [Inject]
        private Core.Caches.IPlayerCache PlayerCache { get; set; } = null;
        [Inject]
        private IClientAPIService ClientAPIService { get; set; } = null;
        [Inject]
        private Spinner Spinner { get; set; } = null;
        [Inject]
        private CurrencyView CurrencyView { get; set; } = null;

        [Inject]
        private ChallengesAtlas ChallengesAtlas { get; set; } = null;

        [Inject]
        private CoinFountainFactory CoinFountainFactory { get; set; } = null;

        [Inject]
        private TelemetryService TelemetryService { get; set; } = null;

        private ChallengeEntry _selectedEntry;
        /// <summary>
        /// This is non-null only while a collect request is waiting for its response. While it is
        /// set, further collects are blocked.
        /// </summary>
        private ChallengeEntryLevel _collectingEntryLevel;

        /// <summary>
        /// This counts collected levels across all categories. Populate rebuilds it, and each
        /// successful collect adds one.
        /// </summary>
        private int _totalCollectedChallengeLevelCount = 0;

        protected override void Awake()
        {
            base.Awake();
        }

        #region MenuView Implementation
        public override void Initialize()
        {
            base.Initialize();

            if (DataService != null)
            {
                List<ChallengeCategory> challengeCategories = DataService.ChallengeCategories;
                // If there are fewer views than categories, clones of the first view fill the gap,
                // so the list needs at least one view. Views beyond the category count are left
                // uninitialized.
                if (_challengeCategoryViews.Count < challengeCategories.Count)
                {
                    LogError($"Not enough {nameof(_challengeCategoryViews)} ({_challengeCategoryViews.Count}) " +
                        $"for the number of {nameof(challengeCategories)} ({challengeCategories.Count})");
                    while (_challengeCategoryViews.Count < challengeCategories.Count)
                    {
                        _challengeCategoryViews.Add(Instantiate(_challengeCategoryViews[0]));
                    }
                }

                // Views and categories are paired by their index.
                for (int i = 0; i < challengeCategories.Count; i++)
                {
                    _challengeCategoryViews[i].Init(this, challengeCategories[i].Name);
                }
            }
        }
        #endregion

        protected override void OnDestroy()
        {
            base.OnDestroy();

            ChallengeEntryFactory = null;
            DataService = null;
            PlayerCache = null;
            ClientAPIService = null;
            Spinner = null;
            CurrencyView = null;

            ChallengesAtlas = null;
        }

        private void ResetState()
        {
            _selectedEntry = null;
            _collectingEntryLevel = null;
        }

        private void Populate()
        {
            // The count is reset here so that repeated menu transitions do not add up twice.
            _totalCollectedChallengeLevelCount = 0;

            List<ChallengeCategory> challengeCategories = DataService.ChallengeCategories;
            for (int i = 0; i < challengeCategories.Count; i++)
            {
                _challengeCategoryViews[i].Populate(
                    i, DataService, ChallengesAtlas, PlayerCache.UserData.Challenges, ChallengeEntryFactory,
                    out int collectedLevelCount);

                // Each category reports its collected levels through the out parameter, and those
                // counts are summed here.
                _totalCollectedChallengeLevelCount += collectedLevelCount;
            }

            UpdateChallengeCompletionText();
        }

        protected override void OnMenuTransitionIn(object menuContext)
        {
            // Clearing the selection and pending collect first means nothing stale carries into
            // the new population.
            ResetState();

            Populate();
        }

        #region Challenge Entry Interactions
        public void SelectEntry(ChallengeEntry selectedEntry)
        {
            // Only one entry is maximized at a time, so the previous entry is collapsed before the
            // new one expands.
            if (_selectedEntry != null)
            {
                _selectedEntry.SetMaximized(false);
            }
            _selectedEntry = selectedEntry;
            _selectedEntry.SetMaximized(true);
        }

        private void UpdateChallengeCompletionText()
        {
            _challengeCompletionText.text = $"{_totalCollectedChallengeLevelCount} / {DataService.TotalChallengeLevelCount}";
        }

        public void Collect(ChallengeEntryLevel collectedEntryLevel, int challengeID)
        {
            // Only one collect can be in flight, so a second request is logged and dropped.
            if (_collectingEntryLevel != null)
            {
                LogError($"Attempted {nameof(Collect)} while there was already a {nameof(_collectingEntryLevel)}");
                return;
            }

            _collectingEntryLevel = collectedEntryLevel;
            // The spinner starts before the request and is stopped in OnCollectChallenge.
            _collectingEntryLevel.SetSpinner(Spinner, true);

            // Send data to the server: Identify the challenge to be collected, call the API and wait for the response
            ClientAPIService.CollectChallenge(challengeID, OnCollectChallenge);
        }

        private void OnCollectChallenge(CollectChallengeResponse response)
        {
            // The spinner stops whether or not the request succeeded.
            _collectingEntryLevel.SetSpinner(Spinner, false);
            if (response.Success)
            {
                // Animate coins
                var coinFountainAttractor = CoinFountainFactory.Spawn();
                if (coinFountainAttractor != null)
                {
                    // The gold display refreshes when the first coin particle dies, so the total
                    // updates as the coins arrive.
                    coinFountainAttractor.InitialParticleDeathEvent += OnInitialParticleDeath;
                    coinFountainAttractor.transform.SetParent(transform);
                    coinFountainAttractor.transform.localScale = Vector3.one;
                    // The coins fly from the collect button to the gold display, with their count
                    // given by the level's reward.
                    coinFountainAttractor.StartCoinFountain(
                        _collectingEntryLevel.CollectButtonLocator.position,
                        CurrencyView.GoldLocator,
                        _collectingEntryLevel.RewardAmount,
                        ParticleAttractor.ParticleType.Coin);
                }

                PlayerCache.ProcessInventoryUpdates(response.InventoryUpdates);
                // The local count is incremented instead of repopulating every category.
                _totalCollectedChallengeLevelCount++;

                UpdateChallengeCompletionText();

                TelemetryService.CompleteChallenge(_collectingEntryLevel.ChallengeID);
            }

            // The entry refreshes after both success and failure. Only after that is the pending
            // level cleared, which allows the next Collect.
            _collectingEntryLevel.Entry.Refresh();
            _collectingEntryLevel = null;
        }

        private void OnInitialParticleDeath(ParticleAttractor attractor)
        {
            CurrencyView.Refresh(true);
            // The handler unsubscribes itself, so later particle deaths on this attractor no
            // longer refresh the currency.
            attractor.InitialParticleDeathEvent -= OnInitialParticleDeath;
        }
        #endregion
    }
}
