/*
 * One pooled challenge row with a drawer of per-level widgets. Populate stores the challenge and
 * the player's data, collapses the drawer and initializes each level with its one-based level
 * number. SetMaximized opens or closes the drawer and refreshes the levels. Selection and collect
 * clicks are passed to the owning challenges view, which must be assigned first.
 */
using System.Diagnostics;
using System.Linq;
using Source.Core.UI;
using Source.Core.WebServices.Data;
using SBM.DependencyInjection.Factories;
using UnityEngine;
using UnityEngine.UI;
using Source.Game.Atlases;

namespace Source.Game.UI.Menus.Challenges
{
    public class ChallengeEntry : MonoPoolable
    {
        private static readonly int IsDrawerOpenParam = Animator.StringToHash("DrawerOpen");

        /// <summary>
        /// Expected number of level widgets, checked by AssertEntryLevelCount.
        /// </summary>
        public const int LevelsPerChallenge = 5;

        [SerializeField] private ChallengeEntryLevel[] _challengeLevels;
        [SerializeField] private Animator _animator;
        [SerializeField] private Button _selectionButton;
        [SerializeField] private EmptyGraphic _selectionGraphic;

        public ChallengesView ChallengesView { get; set; }

        private bool _isMaximized;
        private UserChallengeData _userChallenge;
        private Challenge _challenge;

        protected override void Awake()
        {
            base.Awake();

            if (_selectionButton != null)
            {
                _selectionButton.onClick.AddListener(OnSelected);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_selectionButton != null)
            {
                _selectionButton.onClick.RemoveListener(OnSelected);
            }
        }

        public void Populate(ChallengesAtlas challengesAtlas, Challenge challenge, UserChallengeData userChallenge)
        {
            _challenge = challenge;
            _userChallenge = userChallenge;

            SetMaximized(false);

            for (int i = 0; i < _challengeLevels.Length; ++i)
            {
                _challengeLevels[i].Init(this, challengesAtlas, _challenge, _userChallenge, i + 1);
            }
        }

        public void Refresh()
        {
            for (int i = 0; i < _challengeLevels.Length; ++i)
            {
                _challengeLevels[i].Refresh(_challenge, _userChallenge, _isMaximized);
            }
        }

        /// <summary>
        /// Returns early when the state is unchanged, so repeated calls do not retrigger the
        /// animator. While open, the selection button and its graphic are disabled so taps on the
        /// open drawer do not select it again.
        /// </summary>
        public void SetMaximized(bool newIsMaximized)
        {
            if (_isMaximized == newIsMaximized)
            {
                return;
            }

            _isMaximized = newIsMaximized;

            _selectionButton.enabled = !_isMaximized;
            _selectionGraphic.enabled = !_isMaximized;

            _animator.SetBool(IsDrawerOpenParam, _isMaximized);

            for (int i = 0; i < _challengeLevels.Length; ++i)
            {
                _challengeLevels[i].Refresh(_challenge, _userChallenge, _isMaximized);
            }
        }

        private void OnSelected()
        {
            ChallengesView.SelectEntry(this);
        }

        public void OnCollect(ChallengeEntryLevel collectedLevel)
        {
            ChallengesView.Collect(collectedLevel, _challenge.ID);
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are removed unless DEBUG is
        /// defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void AssertEntryLevelCount()
        {
            if (_challengeLevels != null)
            {
                if (_challengeLevels.Length != LevelsPerChallenge)
                {
                    LogError($"{nameof(_challengeLevels)}.{nameof(_challengeLevels.Length)} != {nameof(LevelsPerChallenge)}");
                }
                else if (_challengeLevels.Any(entry => entry == null))
                {
                    LogError($"{nameof(_challengeLevels)}.Any(entry => entry == null)");
                }
            }
        }
    }

    public sealed class ChallengeEntryFactory : MonoFactory<ChallengeEntry>
    {
        /// <summary>
        /// The factory starts with 10 pooled entries unless another size is given.
        /// </summary>
        public ChallengeEntryFactory(ChallengeEntry prefab, int initialSize = 10)
            : base(prefab, initialSize)
        {
        }
    }
}
