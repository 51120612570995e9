/*
 * Runs the end-of-round rewards screen. When the menu becomes active, it reads the round stats and
 * the current profile from the view model and fills the valor, rank, blueprint, loadout and bounty
 * sub-views. It also sets animator bools that choose which reward sequences play. The avatar is
 * loaded a frame later and plugged into the play-animation animator list, then the Play trigger
 * starts the sequence. Complete pops back to the lobby and, when a bounty was won, fires the award
 * signal. It is reached from a bounty button press or from the sequence-done event.
 * BountyCollectContext carries the award flag from Populate to Complete.
 */
using NorviRio.Core;
using Source.Core.ZalbenexClientService;
using Source.Core.Audio;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.UI.Signals;
using SBM;
using SBM.DependencyInjection;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public sealed class EndRoundRewardsView : MenuView
    {
        /// <summary>
        /// Main lasts until the first collect press on a won bounty; ReadyToComplete makes the next
        /// press finish the screen.
        /// </summary>
        private enum AnimationState { Main, ReadyToComplete }

        private readonly static int PlayParam = Animator.StringToHash("Play");
        private readonly static int RankUpParam = Animator.StringToHash("RankUp");
        private readonly static int BountyParam = Animator.StringToHash("Bounty");
        private readonly static int BountyWinParam = Animator.StringToHash("BountyWin");
        private readonly static int RoundWinParam = Animator.StringToHash("RoundWin");
        private readonly static int SkipParam = Animator.StringToHash("Skip");
        private readonly static int BlueprintParam = Animator.StringToHash("Blueprint");
        private readonly static int ClaimParam = Animator.StringToHash("Claim");

        [SerializeField] private Animator _animator = null;
        [SerializeField] private PressedButton _skipButton = null;
        [SerializeField] private Transform _avatarLocator = null;
        [SerializeField] private AE_PlayAnimation _playAnimation = null;
        [SerializeField] private AE_SequenceDone _sequenceDone = null;
        [SerializeField] private ValorContentsView _valorContentsView = null;
        [SerializeField] private RankContentsView _rankContentsView = null;
        [SerializeField] private BlueprintUnlockedView _blueprintUnlockedView = null;
        [SerializeField] private LoadoutContentsView _loadoutContentsView = null;
        [SerializeField] private BountyRewardsView _bountyRewardsView = null;
        [SerializeField] private AudioEvent _cancelBountyAudio = null;

        private RequestActiveMenuSignal _setActiveMenuSignal = null;
        private RoundEndStats _roundStats = null;
        private IDataService _dataService = null;
        private IVisualDataService _visualDataService = null;
        private IAudioService _audioService = null;

        private BountyCollectContext _bountyCollectContext = null;
        private BountyAwardSignal _bountyAwardSignal = null;
        private IEndRoundRewardsViewModel _viewModel = null;

        /// <summary>
        /// A value of -1 means no newly filled bounty slot was found; Populate resets it and sets
        /// it for each showing.
        /// </summary>
        private int _bountySlotID = 0;
        private AnimationState _state = AnimationState.Main;
        /// <summary>
        /// Together with _bountyWon, this flag decides whether the end of the animation sequence
        /// closes the screen by itself.
        /// </summary>
        private bool _noBounty = false;
        private bool _bountyWon = false;

        [Inject]
        public RequestActiveMenuSignal SetActiveMenuSignal
        {
            set => _setActiveMenuSignal = value;
        }

        [Inject]
        public IDataService DataService
        {
            set => _dataService = value;
        }

        [Inject]
        public IVisualDataService VisualDataService
        {
            set => _visualDataService = value;
        }

        [Inject]
        public BountyCollectContext BountyCollectContext
        {
            set => _bountyCollectContext = value;
        }

        [Inject]
        public BountyAwardSignal BountyAwardSignal
        {
            set => _bountyAwardSignal = value;
        }

        [Inject]
        public IEndRoundRewardsViewModel IEndRoundRewardsViewModel
        {
            set => _viewModel = value;
        }

        [Inject]
        public IAudioService AudioService
        {
            set => _audioService = value;
        }

        protected override void Awake()
        {
            base.Awake();

            if (_animator == null)
            {
                LogError("_animator is null!");
            }

            if (_skipButton == null)
            {
                LogError("_skipButton is null!");
            }

            if (_valorContentsView == null)
            {
                LogError("_valorContentsView is null!");
            }

            if (_rankContentsView == null)
            {
                LogError("_rankContentsView is null!");
            }

            if (_blueprintUnlockedView == null)
            {
                LogError("_blueprintUnlockedView is null!");
            }

            if (_loadoutContentsView == null)
            {
                LogError("_loadoutContentsView is null!");
            }

            if (_bountyRewardsView == null)
            {
                LogError("_bountyRewardsView is null!");
            }

            if (_skipButton != null)
            {
                _skipButton.onClick.AddListener(Skip);
            }
            else
            {
                LogError("_skipButton is null!");
            }

            // All three bounty button events go to one handler, so collect, skip and purchase move
            // through the same claim-then-complete steps.
            if (_bountyRewardsView != null)
            {
                _bountyRewardsView.BountyCollected += OnCollectPressed;
                _bountyRewardsView.BountySkipped += OnCollectPressed;
                _bountyRewardsView.BountyPurchaseRequested += OnCollectPressed;
            }
            else
            {
                LogError("_bountyRewardsView is null!");
            }

            if (_sequenceDone != null)
            {
                _sequenceDone.SequenceDone += OnSequenceDone;
            }
            else
            {
                LogError("_sequenceDone is null!");
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            if (_setActiveMenuSignal == null)
            {
                LogError("_setActiveMenuSignal is null!");
            }

            if (_viewModel == null)
            {
                LogError("_viewModel is null!");
            }

            if (_dataService == null)
            {
                LogError("_dataService is null!");
            }

            if (_visualDataService == null)
            {
                LogError("_visualDataService is null!");
            }

            if (_bountyCollectContext == null)
            {
                LogError("_bountyCollectContext is null!");
            }

            if (_bountyAwardSignal == null)
            {
                _logger.LogError("_bountyAwardSignal is null!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_skipButton != null)
            {
                _skipButton.onClick.RemoveListener(Skip);
            }

            if (_bountyRewardsView != null)
            {
                _bountyRewardsView.BountyCollected -= OnCollectPressed;
            }

            if (_sequenceDone != null)
            {
                _sequenceDone.SequenceDone -= OnSequenceDone;
            }

            _setActiveMenuSignal = null;
            _roundStats = null;
            _dataService = null;
            _visualDataService = null;
            _bountyCollectContext = null;
        }

        /// <summary>
        /// The state is reset on every activation so a claim from an earlier showing does not skip
        /// the Claim step. The stats are re-read from the view model each time.
        /// </summary>
        protected override void OnMenuActive()
        {
            _state = AnimationState.Main;

            if (_viewModel != null)
            {
                _roundStats = _viewModel.RoundEndStats;
            }

            Populate();
        }

        /// <summary>
        /// This destroys the avatar that OnMenuAvatarLoaded registered, so each showing spawns a
        /// fresh one.
        /// </summary>
        protected override void OnMenuTransitionOut()
        {
            DestroyAllRegistered3dElements();
        }

        private void Populate()
        {
            // The avatar load starts before the view model and stats are checked, so the Play
            // trigger still fires when those are missing.
            CreateAvatar();

            if (_viewModel != null && _roundStats != null)
            {
                // Valor
                if (_valorContentsView != null)
                {
                    int currentValor = _viewModel.Valor;
                    // The previous valor is derived from the round's delta: current 150 with a
                    // delta of 20 gives 130, and current 100 with a delta of -10 gives 110.
                    int previousValor = currentValor - _roundStats.ValorDelta;
                    _valorContentsView.Populate(previousValor, currentValor);
                }

                // Rank
                int newLevelID = _viewModel.LevelID;

                if (_rankContentsView != null)
                {
                    int oldLevelID = _roundStats.PreviousLevelID;
                    int oldXP = _roundStats.PreviousXP;
                    int newXP = _viewModel.XP;

                    _rankContentsView.Populate(oldLevelID, newLevelID, oldXP, newXP);

                    if (_animator != null)
                    {
                        // RankUp is true only when the level ID increased, for example from 4 to
                        // 5.
                        _animator.SetBool(RankUpParam, oldLevelID < newLevelID);
                    }
                }

                // Blueprint
                if (_blueprintUnlockedView != null)
                {
                    // The blueprint is matched against the current level whether or not the level
                    // changed this round.
                    WeaponType blueprint = GetBlueprintToShow(newLevelID, _dataService.WeaponTypes);
                    bool hasBlueprint = blueprint != null;

                    if (hasBlueprint)
                    {
                        Weapon baseWeapon = _dataService.GetBaseWeapon(blueprint.ID);
                        _blueprintUnlockedView.Populate(blueprint, baseWeapon);
                    }

                    _animator.SetBool(BlueprintParam, hasBlueprint);
                }

                // Loadouts
                if (_loadoutContentsView != null)
                {
                    LoadoutInfo[] loadouts = _viewModel.Loadouts;
                    // The loadout view gets both the weapon types from before the round (from the
                    // stats) and the current ones (from the view model), so it can compare them.
                    _loadoutContentsView.Populate(loadouts, _roundStats.PreviousWeaponTypes, _viewModel.WeaponTypes, newLevelID);
                }


                // Bounty
                if (_bountyRewardsView != null)
                {
                    bool hasBounty = _roundStats.HasBounty;
                    bool roundWon = _roundStats.RoundResult == RoundResult.Won;
                    bool bountyWon = _roundStats.KilledBounty;

                    // _bountyWon needs both a won round and a killed bounty.
                    _noBounty = !hasBounty;
                    _bountyWon = roundWon && bountyWon;

                    if (_animator != null)
                    {
                        _animator.SetBool(BountyParam, hasBounty);
                        // BountyWin follows KilledBounty alone. A killed bounty in a lost round
                        // sets BountyWin to true while _bountyWon stays false.
                        _animator.SetBool(BountyWinParam, bountyWon);
                        _animator.SetBool(RoundWinParam, roundWon);
                    }

                    // The award flag is set only when the round was won and the bounty was killed;
                    // Complete reads it and clears it.
                    _bountyCollectContext.HasBountyToAward = roundWon && bountyWon;
                        
                    _bountySlotID = -1;

                    if (hasBounty)
                    {
                        // The bounty view is filled when either the round was won or the bounty
                        // was killed; when neither happened it is not touched.
                        if (roundWon || bountyWon)
                        {
                            // The rarity stays 0 when there is no newly filled slot or its pack is
                            // missing, which the bounty view turns into a Rarity value of -1.
                            BountyRarity rarity = 0;

                            BountySlot filledBountySlot = _viewModel.NewBounty;
                            if (filledBountySlot != null)
                            {
                                _bountySlotID = filledBountySlot.SlotID;

                                Pack pack = _dataService.GetPack(filledBountySlot.PackID);
                                if (pack != null)
                                {
                                    rarity = pack.Rarity;
                                }
                                else
                                {
                                    LogError("PackID could not be found: " + filledBountySlot.PackID);
                                }
                            }

                            _bountyRewardsView.Populate(roundWon, bountyWon, rarity);

                            // The spawned bounty box animator takes index 5 of the play-animation
                            // list (the avatar takes index 3), and only when the list has more
                            // than five entries.
                            Animator[] animators = _playAnimation.Animator;
                            if (5 < animators.Length)
                            {
                                animators[5] = _bountyRewardsView.Animator;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A linear scan returns the first weapon type whose LevelID equals the level, or null when
        /// none does. With two matches for level 7, the earlier one in the list wins.
        /// </summary>
        private WeaponType GetBlueprintToShow(int level, List<WeaponType> weapons)
        {
            WeaponType blueprint = null;

            for (int i = 0; i < weapons.Count; i++)
            {
                WeaponType weapon = weapons[i];

                if (weapon.LevelID == level)
                {
                    blueprint = weapon;
                    break;
                }
            }

            return blueprint;
        }

        private void Skip()
        {
            _animator.SetTrigger(SkipParam);
        }

        private void CreateAvatar()
        {
            StartCoroutine(InvokeLoadAvatar());
        }

        private IEnumerator InvokeLoadAvatar()
        {
            //A coroutine trigger to avoid signals nested in signals
            yield return null;
            // The high-res avatar prefab is requested one frame after activation; the result
            // arrives in OnMenuAvatarLoaded.
            _visualDataService.LoadAvatar(_viewModel.LocalPlayerAvatarID, AssetType.PrefabHighRes, OnMenuAvatarLoaded);
        }

        /// <summary>
        /// Complete pops to the lobby first, then handles the award, then stops the cancel-bounty
        /// audio.
        /// </summary>
        private void Complete()
        {
            if (_setActiveMenuSignal != null)
            {
                _setActiveMenuSignal.Fire(ScreenTransitionType.Pop, ScreenId.Lobby, false);
            }

            if (_bountyCollectContext.HasBountyToAward)
            {
                // The flag is cleared before the signal fires, so a second call to Complete does
                // not award the same slot again.
                _bountyCollectContext.HasBountyToAward = false;

                // When NewBounty found no slot, the flag is still cleared but no award signal
                // fires.
                if (_bountySlotID != -1)
                {
                    _bountyAwardSignal.Fire(_bountySlotID);
                }
            }

            if (_audioService != null && _cancelBountyAudio != null)
            {
                _audioService.StopAll(_cancelBountyAudio);
            }
        }

        private void OnMenuAvatarLoaded(GameObject avatarPrefab)
        {
            if (_viewModel != null && _visualDataService != null)
            {
                // The avatar is parented under the locator and its local position is zeroed, so it
                // sits exactly at the locator.
                GameObject avatarInstance = Instantiate(avatarPrefab, _avatarLocator);

                MenuAvatarView menuAvatarView = avatarInstance.GetComponent<MenuAvatarView>();
                Weapon weapon = _dataService.GetWeapon(_viewModel.LocalPlayerWeaponID);
                WeaponVisualData weaponVisualData = _visualDataService.GetWeapon(_viewModel.LocalPlayerWeaponID);
                StartCoroutine(menuAvatarView.LoadWeapon(weapon, weaponVisualData));
                menuAvatarView.Transform.localPosition = Vector3.zero;

                if (_playAnimation != null)
                {
                    Animator[] animators = _playAnimation.Animator;
                    if (3 < animators.Length)
                    {
                        // The avatar's animator goes into index 3 of the list, but only when the
                        // list has more than three entries.
                        animators[3] = menuAvatarView.GetComponent<Animator>();
                    }
                }

                // Registering the avatar lets OnMenuTransitionOut destroy it.
                Register3DElement(menuAvatarView.gameObject);
            }

            // Play fires even when the avatar could not be created, so the sequence is not held
            // back.
            if (_animator != null)
            {
                _animator.SetTrigger(PlayParam);
            }
        }

        /// <summary>
        /// With a won bounty, the first press fires Claim and the second press completes the
        /// screen. Without one, the first press completes it straight away.
        /// </summary>
        private void OnCollectPressed()
        {
            if (_bountyWon)
            {
                if (_state == AnimationState.Main)
                {
                    _state = AnimationState.ReadyToComplete;

                    if (_animator != null)
                    {
                        _animator.SetTrigger(ClaimParam);
                    }
                }
                else if (_state == AnimationState.ReadyToComplete)
                {
                    Complete();
                }
            }
            else
            {
                Complete();
            }
        }

        /// <summary>
        /// The sequence ending closes the screen only when a bounty was won or there was none. A
        /// bounty that was present but not won waits for a button press instead.
        /// </summary>
        private void OnSequenceDone()
        {
            if (_bountyWon || _noBounty)
            {
                Complete();
            }
        }
    }
}
