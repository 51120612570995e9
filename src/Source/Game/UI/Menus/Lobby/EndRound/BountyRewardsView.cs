/*
 * Shows the bounty reward panel. It sets the collect button's caption, spawns the bounty box
 * animator under a locator the first time it is needed, and passes the rarity to that animator. In
 * Awake the collect, purchase and skip buttons are all wired to the same handler, so a click on
 * any of them raises BountyCollected.
 */
using SBM;
using Source.Core.WebServices.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public sealed class BountyRewardsView : MonoBehaviour
    {
        public delegate void BountyRewardsHandler();

        private const string CollectText = "Collect";
        private const string ContinueText = "Continue";
        /// <summary>
        /// The parameter name is hashed once and reused for every SetFloat call.
        /// </summary>
        private readonly static int RarityParam = Animator.StringToHash("Rarity");

        [SerializeField] private Animator _bountyPrefab = null;
        [SerializeField] private TMP_Text _rarityText = null;
        [SerializeField] private TMP_Text _collectButtonText = null;
        [SerializeField] private PressedButton _collectButton = null;
        [SerializeField] private PressedButton _purchaseButton = null;
        [SerializeField] private PressedButton _skipButton = null;
        [SerializeField] private Transform _bountyLocator = null;

        private Animator _bountyBoxAnimator = null;

        public event BountyRewardsHandler BountyCollected;
        public event BountyRewardsHandler BountyPurchaseRequested;
        public event BountyRewardsHandler BountySkipped;

        /// <summary>
        /// This is the spawned bounty box animator. It stays null until Populate has instantiated
        /// the prefab.
        /// </summary>
        public Animator Animator => _bountyBoxAnimator;

        private void Awake()
        {
            if (_collectButton != null)
            {
                _collectButton.onClick.AddListener(OnBountyCollected);
            }

            if (_purchaseButton != null)
            {
                _purchaseButton.onClick.AddListener(OnBountyCollected);
            }

            if (_skipButton != null)
            {
                _skipButton.onClick.AddListener(OnBountyCollected);
            }

            if (_rarityText != null)
            {
                _rarityText.text = string.Empty;
            }
        }

        /// <summary>
        /// The caption reads "Collect" only when the round was won and the bounty was killed; in
        /// every other case it reads "Continue".
        /// </summary>
        public void Populate(bool wonRound, bool killedBounty, BountyRarity rarity)
        {
            if (wonRound && killedBounty)
            {
                _collectButtonText.text = CollectText;
            }
            else
            {
                _collectButtonText.text = ContinueText;
            }

            // The prefab is instantiated only once. Later Populate calls reuse the same instance
            // and only update its rarity.
            if (_bountyBoxAnimator == null && _bountyPrefab != null && _bountyLocator != null)
            {
                _bountyBoxAnimator = Instantiate(_bountyPrefab, _bountyLocator);
            }

            if (_bountyBoxAnimator != null)
            {
                // The rarity's integer value is shifted down by one before it goes to the
                // animator: a value of 1 gives 0, 3 gives 2, and a default rarity of 0 gives -1.
                _bountyBoxAnimator.SetFloat(RarityParam, ((int)rarity) - 1);
            }
        }

        private void OnBountyCollected()
        {
            BountyCollected?.Invoke();
        }

        private void OnBountyPurchaseRequested()
        {
            BountyPurchaseRequested?.Invoke();
        }

        private void OnBountySkipped()
        {
            BountySkipped?.Invoke();
        }
    }
}
