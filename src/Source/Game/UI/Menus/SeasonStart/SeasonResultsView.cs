/*
 * Shows last season's results when this menu transitions in: the previous top winners from the
 * cached leaderboard, the player's season name, placement and valor, and one spawned entry per
 * badge or gold reward. The leaderboard and season contexts must be injected, and leaderboard data
 * cached, before the transition; otherwise only an error is logged. Reward entries are
 * instantiated under the rewards container, tracked, and destroyed on transition out, so each
 * showing starts empty. The continue button pops the season start screen.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Source.Game.UI.Menus.Leaderboard;
using Source.Core.WebServices.Responses.User;
using Source.Game.Atlases;
using SBM.DependencyInjection;

namespace Source.Game.UI.Menus.SeasonStart
{
    public sealed class SeasonResultsView : MenuView
    {
        private ILeaderboardContext _leaderboardContext;
        private ISeasonContext _seasonContext;
        private IBadgeAtlas _badgeAtlas;

        /// <summary>
        /// Holds every reward object that Populate spawns, so OnMenuTransitionOut can destroy them;
        /// without it, entries would pile up with each showing.
        /// </summary>
        private List<GameObject> _rewardEntries;

        [Header("Prefabs")]
#pragma warning disable 649 // Field is never assigned to
        [SerializeField] private SeasonBadgeReward _badgePrefab;
        [SerializeField] private SeasonGoldReward _goldPrefab;
        [Header("References")]
        [SerializeField] private TMP_Text _seasonDateText;
        [SerializeField] private TMP_Text _placementText;
        [SerializeField] private TMP_Text _valorText;
        [SerializeField] private SeasonTopEntry[] _topEntries;
        [SerializeField] private GameObject _noRewardText;
        [SerializeField] private Transform _rewardsContent;
        [SerializeField] private PressedButton _continueButton;
#pragma warning restore 649 // Field is never assigned to

        /// <summary> <inheritdoc cref="MenuView.Awake()"/> </summary>
        protected override void Awake()
        {
            base.Awake();
            // Created in Awake so OnMenuTransitionOut can clear it even if Populate never ran.
            _rewardEntries = new List<GameObject>();

            if (_continueButton != null)
            {
                _continueButton.onClick.AddListener(OnContinuePressed);
            }
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void OnMenuTransitionIn(object menuContext)
        {
            if (_leaderboardContext != null && _seasonContext != null
                && _leaderboardContext.CachedLeaderboardData != null)
            {
                // Top winners come from the current season's leaderboard data, while the player's
                // own results come from the last season's pending reward payload.
                Populate(_leaderboardContext.CachedLeaderboardData.SeasonData, _seasonContext.LastSeasonData);
            }
            else
            {
                LogError("Season Results View was started without the proper contexts: {0} {1}", _leaderboardContext, _seasonContext);
            }
        }

        protected override void OnMenuTransitionOut()
        {
            // Destroys the spawned objects and then empties the list, so the next transition in
            // starts with no rewards.
            for (int x = 0; x < _rewardEntries.Count; x++)
            {
                Destroy(_rewardEntries[x]);
            }
            _rewardEntries.Clear();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_continueButton != null)
            {
                _continueButton.onClick.RemoveListener(OnContinuePressed);
            }
            _leaderboardContext = null;
            _badgeAtlas = null;
        }

        private void Populate(SeasonData currentSeason, PendingRewardPayload lastSeason)
        {
            if (_topEntries != null && currentSeason.PreviousWinners != null)
            {
                // Fills as many slots as there are both slots and winners. With 5 slots and 3
                // winners, slots 0 to 2 are shown and filled and slots 3 and 4 are hidden; winners
                // beyond the slot count are ignored.
                int entryCount = Mathf.Min(_topEntries.Length, currentSeason.PreviousWinners.Length);
                for (int x = 0; x < entryCount; x++)
                {
                    _topEntries[x].gameObject.SetActive(true);
                    _topEntries[x].Populate(currentSeason.PreviousWinners[x]);
                }
                for (int x = entryCount; x < _topEntries.Length; x++)
                {
                    _topEntries[x].gameObject.SetActive(false);
                }
            }
            else
            {
                LogError("Previous winners are null!");
            }

            if (_seasonDateText != null)
            {
                _seasonDateText.text = lastSeason.SeasonName;
            }
            if (_placementText != null)
            {
                _placementText.text = lastSeason.Ranking;
            }
            if (_valorText != null)
            {
                _valorText.text = lastSeason.Valor.ToString();
            }
            if (lastSeason.Rewards != null)
            {
                int rewardCount = lastSeason.Rewards.Length;
                for (int x = 0; x < rewardCount; x++)
                {
                    Reward reward = lastSeason.Rewards[x];
                    switch (reward.Type)
                    {
                        case "badge":
                            if (_badgePrefab != null)
                            {
                                // display the season the last player won, in case the season changed winners between sessions
                                SeasonBadgeReward entryBehaviour = Instantiate<SeasonBadgeReward>(_badgePrefab, _rewardsContent);
                                _rewardEntries.Add(entryBehaviour.gameObject);
                                // Badge sprites come from the injected atlas, keyed by the
                                // reward's ID, and the caption is the last season's name.
                                entryBehaviour.Populate(_badgeAtlas.GetSprite(reward.ID), lastSeason.SeasonName);
                            }
                            break;
                        case "gold":
                            if (_goldPrefab != null)
                            {
                                SeasonGoldReward entryBehaviour = Instantiate<SeasonGoldReward>(_goldPrefab, _rewardsContent);
                                _rewardEntries.Add(entryBehaviour.gameObject);
                                entryBehaviour.Populate(reward.Amount);
                            }
                            break;
                        // An unknown reward type is logged and skipped, but it still counts toward
                        // rewardCount for the no-reward text.
                        default:
                            LogError("Unsupported reward type:" + reward.Type);
                            break;
                    }
                }

                if (_noRewardText != null)
                {
                    // Shown only for an empty rewards array; when the array is null, an error is
                    // logged and the text keeps its previous state.
                    _noRewardText.SetActive(rewardCount == 0);
                }
            }
            else
            {
                LogError("Last season rewards are null!");
            }
        }

        private void OnContinuePressed()
        {
            if(_requestActiveMenuSignal != null)
            {
                // Pops back from the season start screen; nothing happens without the menu signal.
                _requestActiveMenuSignal.Fire(ScreenTransitionType.Pop, ScreenId.SeasonStart);
            }
        }

        /// <summary>
        /// Dependencies arrive through setter-only properties and are kept in fields. OnDestroy
        /// drops the leaderboard context and atlas references.
        /// </summary>
        [Inject]
        private ILeaderboardContext LeaderboardContext
        {
            set { _leaderboardContext = value; }
        }

        [Inject]
        private ISeasonContext SeasonContext
        {
            set { _seasonContext = value; }
        }

        [Inject]
        private IBadgeAtlas BadgeAtlas
        {
            set { _badgeAtlas = value; }
        }
    }
}
