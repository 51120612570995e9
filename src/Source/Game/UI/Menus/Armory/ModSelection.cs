/*
 * Drives the armory screen that lists the mods of one weapon type and lets the player pick one to
 * equip, craft or recycle. On transition in, LoadMods spawns a pooled ModEntry for each matching
 * Weapon, spread over several frames. Selecting an entry flies its card out of the scrolling list
 * into a crafting layout, together with the cards of its recipe ingredients, one per dependency
 * locator at most. Each moved card leaves a placeholder that keeps its list slot. Craft, recycle
 * and equip buttons post to the client API, and the response handlers update the player cache,
 * balances, currency view and XP bar. The shared _runningAnimations counter blocks new selections
 * and deselection while any card move is still running.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SBM;
using SBM.DependencyInjection;
using Source.Core;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.Overlays;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.Tweens;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.User;
using Source.Core.WebServices.Responses.User;

namespace Source.Game.UI.Menus.Armory
{
    /// <summary>
    /// A MenuView whose pointer-down handler lets a click on the bare background close the crafting
    /// layout.
    /// </summary>
    public sealed class ModSelection : MenuView, IPointerDownHandler
    {
        private const float CraftLayoutAnimationTime = 0.15f;
        /// <summary>
        /// Serves both as the length of the screen slide in LerpCoroutine and as the wait after the
        /// sidebar animator flag is set in AnimateCraftingLayout.
        /// </summary>
        private const float CraftTargetAnimationTime = 0.5f;
        /// <summary>
        /// Animator parameter names. OpenTrace and CloseTrace are fired around each dependency
        /// refresh, and SideBarOpen tracks whether the crafting sidebar is shown.
        /// </summary>
        private const string OpenTraceParam = "OpenTrace";
        private const string CloseTraceParam = "CloseTrace";
        private const string SidebarOpenParam = "SideBarOpen";
        /// <summary>
        /// Per-ingredient trace bools. Index n matches the ingredient placed at dependency locator
        /// n, and UpdateDependencies only sets one while the index is below this array's length.
        /// </summary>
        private static readonly string[] TraceParams = {
            "TraceOneEnable",
            "TraceTwoEnable",
            "TraceThreeEnable",
            "TraceFourEnable",
        };
        /// <summary>
        /// Hashed once so the rarity integer can be set on the animator without hashing the string
        /// on every selection.
        /// </summary>
        private static readonly int RarityParamHash = Animator.StringToHash("Rarity");

        /// <summary>
        /// Weapons shown in the list, kept index-aligned with _entries: LoadMods appends to both in
        /// the same step, so _mods[i] holds the data for _entries[i]. The list is static and so is
        /// shared by every ModSelection instance.
        /// </summary>
        private static readonly List<Weapon> _mods = new List<Weapon>();

        [Header("Header")]
        [SerializeField] private TMP_Text _weaponName = null;
        [SerializeField] private WeaponXPView _xpView = null;
        [SerializeField] private Transform _animationPlaceholderPrefab = null;
        [SerializeField] private TMP_Text _recycleXPText = null;
        [Header("Mod List")]
        [SerializeField] private ModListView _modListView = null;
        [SerializeField] private Transform _modListViewport = null;
        [SerializeField] private RectTransform _modListContent = null;
        [SerializeField] private AudioEvent _modEquipAudioEvent = null;
        [SerializeField] private AudioEvent _modSelect = null;
        [SerializeField] private AudioEvent _modDeselect = null;
        [Header("Crafting")]
        [SerializeField] private ModSidebarView _sidebarPrefab = null;
        [SerializeField] private Transform _sidebarLocator = null;
        [SerializeField] private Graphic _background = null;
        [SerializeField] private CraftEntry _craftEntryPrefab = null;
        [SerializeField] private GameObject _craftingLayout = null;
        [SerializeField] private Transform _craftingTargetLocator = null;
        [SerializeField] private Transform[] _craftingDependencyLocators = null;
        [SerializeField] private Animator _animator = null;
        [SerializeField] private WeaponCraftingAnimation _craftingAnimation = null;
        [SerializeField] private AudioEvent _recyclingAudioEvent = null;

        /// <summary>
        /// Handler delegates are built once in the constructor, so the same instances are passed
        /// when subscribing to and unsubscribing from particle and crafting events.
        /// </summary>
        private readonly ParticleAttractorComplete _onParticleAttractorComplete;
        private readonly InitialParticleDeath _onInitialParticleDeath;

        private ArmoryContext _context = null;
        private IDataService _dataService = null;
        private IClientAPIService _apiService = null;
        /// <summary>
        /// Every list entry currently spawned for the viewed weapon type; DestroyAllListEntries
        /// despawns and clears them.
        /// </summary>
        private List<ModEntry> _entries = null;
        /// <summary>
        /// A single craft/recycle panel created in Awake. While a mod is selected it is reparented
        /// under that entry's crafting locator.
        /// </summary>
        private CraftEntry _craftEntry;
        private ModEntryFactory _modEntryFactory = null;
        private IPlayerCache _playerCache = null;
        private CustomColors _customColors = null;
        /// <summary>
        /// Recycle XP fountains still in flight, so leaving the menu can stop them.
        /// </summary>
        private List<ParticleAttractor> _activeXPFountains = null;
        /// <summary>
        /// Entry currently shown as the crafting target. It ignores input while selected, so
        /// clicking it again does nothing.
        /// </summary>
        private ModEntry _craftingTargetEntry;
        /// <summary>
        /// Entries moved into the crafting layout because they are ingredients of the target's
        /// recipe.
        /// </summary>
        private List<ModEntry> _craftingDependencyEntries;
        /// <summary>
        /// True from OnModSelected until DeselectMod. While set, the back button closes the
        /// crafting layout instead of leaving the menu.
        /// </summary>
        private bool _isCraftingLayout;
        /// <summary>
        /// Count of MoveCoroutine runs in flight. OnModSelected and DeselectMod return early while
        /// it is non-zero. DestroyAllListEntries forces it back to zero, because coroutines halted
        /// by StopAllCoroutines never decrement it.
        /// </summary>
        private int _runningAnimations;
        /// <summary>
        /// Weapon resolved from _context.ModID. Its WeaponType decides which mods are listed and
        /// which XP bar is shown; OnLoadoutConfirmed replaces it with the newly equipped mod.
        /// </summary>
        private Weapon _modContext;
        /// <summary>
        /// Entry whose weapon matches the context's equipped weapon ID. It is used to center the
        /// list on open, and its presence makes LerpCoroutine skip the slide.
        /// </summary>
        private ModEntry _equippedEntry;
        private WeaponType _weaponType;
        private ModSidebarView _sidebarView;
        private IMessageBox _messageBox;
        private CurrencyView _currencyView;

        private CraftingAnimationComplete _craftingCompleteEvent;

        public ModSelection()
        {
            _onParticleAttractorComplete = OnCoinFountainComplete;
            _onInitialParticleDeath = OnInitialParticleDeath;
            _craftingCompleteEvent = OnCraftingAnimationComplete;
        }

        /// <summary>
        /// Injected dependencies arrive through write-only properties that copy into fields;
        /// OnDestroy nulls those fields again.
        /// </summary>
        [Inject]
        private ArmoryContext Context { set { _context = value; } }

        [Inject]
        private IDataService DataService { set { _dataService = value; } }

        [Inject]
        private IClientAPIService APIService { set { _apiService = value; } }

        [Inject]
        ModEntryFactory ModEntryFactory { set { _modEntryFactory = value; } }

        [Inject]
        private IPlayerCache PlayerCache { set { _playerCache = value; } }

        [Inject]
        private CustomColors CustomColors { set { _customColors = value; } }

        [Inject]
        private IMessageBox MessageBox { set { _messageBox = value; } }

        [Inject]
        private CurrencyView CurrencyView { set { _currencyView = value; } }

        /// <summary>
        /// The spinner is handed to the craft entry while a craft or recycle request is pending.
        /// </summary>
        [Inject]
        private Spinner Spinner { get; set; }

        [Inject]
        private CoinFountainFactory CoinFountainFactory { get; set; }

        [Inject]
        private CurrencyUpdatedSignal CurrencyUpdatedSignal { get; set; }

        [Inject]
        private IAudioService AudioService { get; set; }

        [Inject]
        private TelemetryService TelemetryService { get; set; }

        /// <summary>
        /// Creates the working lists and logs each missing serialized reference without stopping.
        /// Many of these references are null-checked again at their point of use.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _craftingDependencyEntries = new List<ModEntry>();
            _entries = new List<ModEntry>();
            _activeXPFountains = new List<ParticleAttractor>(4);

            if (_animationPlaceholderPrefab == null)
            {
                LogError("_animationPlaceholderPrefab is null!");
            }

            if (_modListView == null)
            {
                LogError("_modListView is null!");
            }

            if (_modListViewport == null)
            {
                LogError("_modListViewport is null!");
            }

            if (_craftingTargetLocator == null)
            {
                LogError("_craftingTargetLocator is null!");
            }

            if (_background == null)
            {
                LogError("_background is null!");
            }

            if (_xpView == null)
            {
                LogError("_xpView is null!");
            }

            if (_animator == null)
            {
                LogError("_animator is null!");
            }

            if (_sidebarPrefab == null)
            {
                LogError($"{nameof(_sidebarPrefab)} is null!");
            }

            if (_sidebarLocator == null)
            {
                LogError($"{nameof(_sidebarLocator)} is null!");
            }

            if (_craftEntryPrefab != null)
            {
                // The craft entry starts parented under the target locator and hidden;
                // UpdateDependencies later moves it under the selected entry and shows it.
                _craftEntry = Instantiate(_craftEntryPrefab, _craftingTargetLocator);
                _craftEntry.CraftSelected += OnCraftSelected;
                _craftEntry.RecycleSelected += OnRecycleSelected;
                _craftEntry.gameObject.SetActive(false);
            }
            else
            {
                LogError("_craftEntry is null!");
            }

            if (_craftingLayout != null)
            {
                _craftingLayout.SetActive(false);
            }
            else
            {
                LogError("_craftingLayout is null!");
            }

            // The sidebar is created only when both its prefab and its locator are assigned; its
            // equip button routes to OnModEquipped.
            if (_sidebarPrefab != null && _sidebarLocator != null)
            {
                _sidebarView = Instantiate(_sidebarPrefab, _sidebarLocator);
                _sidebarView.EquipSelected += OnModEquipped;
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            // Currency changes re-evaluate craft and recycle affordability through
            // OnCurrencyUpdated; OnDestroy undoes this registration.
            CurrencyUpdatedSignal?.Register(OnCurrencyUpdated);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Detaches the handlers from the owned sidebar and craft entry before the craft entry
            // is destroyed, so their events no longer call into this view.
            if (_sidebarView != null)
            {
                _sidebarView.EquipSelected -= OnModEquipped;
            }

            if (_craftEntry != null)
            {
                _craftEntry.CraftSelected -= OnCraftSelected;
                _craftEntry.RecycleSelected -= OnRecycleSelected;
                Destroy(_craftEntry.gameObject);
            }

            _craftingDependencyEntries.Clear();

            CurrencyUpdatedSignal?.UnRegister(OnCurrencyUpdated);

            _context = null;
            _dataService = null;
            _apiService = null;
            _modEntryFactory = null;
            _playerCache = null;
            _customColors = null;
            _messageBox = null;
            Spinner = null;
            CoinFountainFactory = null;
            CurrencyUpdatedSignal = null;
        }

        /// <summary>
        /// Resolves the viewed mod from the context and starts loading the list. If the list view,
        /// that weapon, its type or the weapon list is missing, it returns without loading anything
        /// and the list stays empty.
        /// </summary>
        protected override void OnMenuTransitionIn(object menuContext)
        {
            List<Weapon> mods = _dataService.Weapons;
            _modContext = _dataService.GetWeapon(_context.ModID);
            if (_modListView == null || _modContext == null || mods == null || _modContext.WeaponType == null)
            {
                return;
            }

            if (_weaponName != null)
            {
                _weaponName.text = _modContext.WeaponType.Name;
            }

            if (_currencyView != null)
            {
                _currencyView.Refresh(false);
            }

            // Rarity counters are filled from player cache totals before the entries load, not
            // counted from the list.
            GatherWeaponTotals();

            StartCoroutine(LoadMods(mods, _modContext.WeaponType.ID));
        }

        /// <summary>
        /// Fills the list in three passes. The first pass spawns one hidden entry per weapon of the
        /// given type and files it under its rarity. After one frame, the second pass binds weapon
        /// data, held amount and headers to each entry. The last pass reveals every card and tints
        /// it by whether the player has data for that weapon.
        /// </summary>
        private IEnumerator LoadMods(List<Weapon> weapons, int weaponTypeID)
        {
            // _mods is cleared here, but _entries is cleared in DestroyAllListEntries. Both must
            // be empty at this point for their indices to line up.
            _mods.Clear();
            for (int i = 0; i < weapons.Count; i++)
            {
                Weapon mod = weapons[i];
                if (mod.WeaponType == null || mod.WeaponType.ID != weaponTypeID)
                {
                    continue;
                }

                // Entries come from a pooled factory and go back to it in DestroyAllListEntries.
                ModEntry entry = _modEntryFactory.Spawn();
                entry.Card.Display(false);

                _modListView.Add(entry, mod.RarityID);

                _entries.Add(entry);
                _mods.Add(mod);
            }

            yield return null;

            // The binding and reveal passes run only when a player cache is injected. Without one,
            // the spawned cards stay hidden and only the list view is activated.
            if (_playerCache != null)
            {
                int entryCount = _entries.Count;
                for (int i = 0; i < entryCount; i++)
                {
                    ModEntry entry = _entries[i];
                    Weapon mod = _mods[i];
                    PlayerWeaponType playerWeaponType = _playerCache.GetWeaponType(mod.WeaponTypeID);
                    PlayerWeaponData playerWeapon = _playerCache.GetPlayerWeaponData(mod.ID);
                    entry.EntrySelected += OnModSelected;
                    if (entry.Card != null)
                    {
                        entry.Card.SetWeapon(mod);
                        if (playerWeaponType != null)
                        {
                            // A null PlayerWeaponData means the player holds none, so the amount
                            // shows 0. If the weapon type itself is missing from the cache, no
                            // amount is set at all.
                            entry.Card.SetAmount(playerWeapon != null ? playerWeapon.Amount : 0);
                        }
                    }

                    SetEquippedState(entry);

                    // Yields at i = 0, 5, 10 and so on, so binding 12 entries spreads across three
                    // extra frames.
                    if (i % 5 == 0)
                    {
                        yield return null;
                    }
                }

                for (int i = 0; i < entryCount; i++)
                {
                    ModEntry entry = _entries[i];
                    // Cards are revealed only after all of them are bound, so none appears half
                    // filled.
                    entry.Card.Display(true);
                    PlayerWeaponData playerWeaponData = _playerCache.GetPlayerWeaponData(entry.Card.Weapon.ID);
                    entry.Card.SetCardTint(playerWeaponData != null);
                }
            }

            if (_modListView != null)
            {
                _modListView.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Runs once the screen has reached center. It sets up the XP bar for the viewed weapon
        /// type without fanfare and scrolls the list to the equipped mod.
        /// </summary>
        protected override void OnMenuActive()
        {
            if (_xpView != null)
            {
                WeaponType weaponType = _dataService.GetWeaponType(_modContext.WeaponTypeID);
                _xpView.Init(weaponType);
                UpdateXPBar(false);
            }

            if (_equippedEntry != null)
            {
                CenterToItem(_equippedEntry.RectTransform);
            }
        }

        /// <summary>
        /// Tears the screen down in order. Layout controllers are re-enabled, and the selection is
        /// closed without animation (skipped while a move is running), before coroutines stop and
        /// entries return to the pool.
        /// </summary>
        protected override void OnMenuTransitionOut()
        {
            _modListView.ToggleLayoutControllers(true);
            DeselectMod(false);
            StopAllCoroutines();
            DestroyAllListEntries();

            // Walks backwards because each fountain is removed during the loop.
            // FireInitialParticleDeathEvent is called while the handlers are still attached; both
            // handlers are then detached, so no callbacks arrive after the menu has left.
            for (int i = _activeXPFountains.Count - 1; i >= 0; i--)
            {
                ParticleAttractor attractor = _activeXPFountains[i];
                attractor.StopCoinFountain();
                attractor.FireInitialParticleDeathEvent();
                attractor.ParticleAttractorCompleteEvent -= _onParticleAttractorComplete;
                attractor.InitialParticleDeathEvent -= _onInitialParticleDeath;
                _activeXPFountains.RemoveAt(i);
            }
        }

        /// <summary>
        /// Slides the screen with a quartic ease-out over CraftTargetAnimationTime. When an
        /// equipped entry already exists, the loop is skipped and the screen snaps to its target.
        /// Arriving at StageCenter activates the menu; any other target hides the panel and
        /// deactivates it.
        /// </summary>
        protected override IEnumerator LerpCoroutine(ScreenPlacement from, ScreenPlacement to)
        {
            float elapsed = 0f;
            float duration = CraftTargetAnimationTime;
            while (_equippedEntry == null && elapsed < duration)
            {
                float interpolant = Quart.EaseOut(elapsed, 0f, 1f, duration);
                PlaceScreen(from, to, interpolant);
                elapsed += Time.deltaTime;
                yield return null;
            }

            PlaceScreen(to);

            if (to == ScreenPlacement.StageCenter)
            {
                OnMenuActive();
            }
            else
            {
                ActivatePanel(false);
                OnMenuDeactivated();
            }

            _coroutine = null;
        }

        /// <summary>
        /// Fills one counter per rarity category. Totals are sorted by RarityID, so index i goes to
        /// the i-th category. If the cache returns a different number of rarities than the list
        /// view has categories, no counter is touched. Example: three categories and totals for
        /// rarities 3, 1, 2 are sorted to 1, 2, 3 and written to counters 0, 1, 2.
        /// </summary>
        private void GatherWeaponTotals()
        {
            List<PlayerWeaponRarityData> playerWeaponRarityDatas = _playerCache.GetPlayerWeaponTotals(_modContext.WeaponType.ID);
            int rarityCount = _modListView.NumberOfRarityCategories;
            if (playerWeaponRarityDatas.Count == rarityCount)
            {
                playerWeaponRarityDatas.Sort((PlayerWeaponRarityData x, PlayerWeaponRarityData y) => x.RarityID.CompareTo(y.RarityID));
                for (int i = 0; i < rarityCount; i++)
                {
                    PlayerWeaponRarityData data = playerWeaponRarityDatas[i];
                    _modListView.SetRarityCounter(i, data.Count, data.MaxNumberOfMods);
                }
            }
        }

        /// <summary>
        /// Unsubscribes each entry and returns it to the factory pool, then clears the list view
        /// and resets the move counter.
        /// </summary>
        private void DestroyAllListEntries()
        {
            for (int i = 0; i < _entries.Count; i++)
            {
                if (_entries[i] != null)
                {
                    _entries[i].EntrySelected -= OnModSelected;
                    _modEntryFactory.Despawn(_entries[i]);
                }
            }

            _entries.Clear();

            if (_modListView != null)
            {
                _modListView.Clear();
            }

            _runningAnimations = 0;
        }

        /// <summary>
        /// Closes the crafting layout and returns the target and dependency cards to their list
        /// slots. With animate they fly back through MoveToListLayout; without it they snap back
        /// through ResetEntry. Nothing happens while any move is running. Afterwards every entry's
        /// equipped and level headers are recomputed, because selection may have replaced them with
        /// ingredient headers.
        /// </summary>
        private void DeselectMod(bool animate)
        {
            if (_runningAnimations != 0)
            {
                return;
            }

            _isCraftingLayout = false;

            if (_craftingLayout != null)
            {
                _craftingLayout.SetActive(false);
            }

            if (_sidebarView != null)
            {
                _sidebarView.Display(false);
            }

            if (_craftEntry != null)
            {
                _craftEntry.Transform.SetParent(_craftingTargetLocator, false);
                _craftEntry.Display(false);
            }

            if (_modListView != null)
            {
                _modListView.gameObject.SetActive(true);
            }

            if (animate)
            {
                if (_craftingTargetEntry != null)
                {
                    StartCoroutine(MoveToListLayout(_craftingTargetEntry, false));
                }

                for (int i = 0; i < _craftingDependencyEntries.Count; i++)
                {
                    // Dependency cards drop their ingredient cost display before flying back.
                    if (_craftingDependencyEntries[i].Card != null)
                    {
                        _craftingDependencyEntries[i].Card.ClearValues();
                    }

                    StartCoroutine(MoveToListLayout(_craftingDependencyEntries[i], false));
                }
            }
            else
            {
                ResetEntry(_craftingTargetEntry);
                for (int i = 0; i < _craftingDependencyEntries.Count; i++)
                {
                    ModEntry entry = _craftingDependencyEntries[i];
                    ResetEntry(entry);
                }
            }

            for (int i = 0; i < _entries.Count; i++)
            {
                ModEntry entry = _entries[i];
                SetEquippedState(entry);
                UpdateLevelLockedState(entry);
            }

            if (_animator != null)
            {
                _animator.SetBool(SidebarOpenParam, false);
                _animator.SetTrigger(CloseTraceParam);
            }

            // The former target accepts clicks again. _craftingTargetEntry itself is kept, and
            // OnModSelected puts it back in its slot if another mod is chosen.
            if (_craftingTargetEntry != null)
            {
                _craftingTargetEntry.IgnoreInput = false;
                _craftingTargetEntry.Card.ClearValues();
            }

            if (_recycleXPText != null)
            {
                _recycleXPText.enabled = false;
            }

            AudioService.Play(_modDeselect, null, false);
        }

        /// <summary>
        /// Gives the entry the equipped header if its weapon is the context's equipped weapon, and
        /// records it as _equippedEntry. Otherwise it gives a level-required header when the
        /// weapon's level exceeds the player's level for that type. Example: weapon level 5 with
        /// player type level 3 gets the level-required header for 5. Neither branch clears an
        /// existing header.
        /// </summary>
        private void SetEquippedState(ModEntry entry)
        {
            if (entry == null || entry.Card == null || _playerCache == null)
            {
                return;
            }

            Weapon weapon = entry.Card.Weapon;
            int weaponLevel = weapon.Level;
            PlayerWeaponType playerWeaponType = _playerCache.GetWeaponType(weapon.WeaponTypeID);
            bool hasNotEnoughLevels = weaponLevel > playerWeaponType.LevelID;
            if (weapon.ID == _context.WeaponID)
            {
                entry.SetEquippedHeader();
                _equippedEntry = entry;
            }
            else if (hasNotEnoughLevels)
            {
                entry.SetLevelRequiredHeader(weaponLevel);
            }
        }

        /// <summary>
        /// Opens the sidebar through the animator, then waits CraftTargetAnimationTime.
        /// </summary>
        private IEnumerator AnimateCraftingLayout()
        {
            if (_animator == null || _craftEntry == null)
            {
                yield break;
            }

            _animator.SetBool(SidebarOpenParam, true);

            yield return new WaitForSeconds(CraftTargetAnimationTime);
        }

        /// <summary>
        /// Leaves a placeholder in the list, flies the entry inside the crafting layout to the
        /// given locator, and only then disables the list view's layout controllers.
        /// ReplacePlaceholder turns them back on.
        /// </summary>
        private IEnumerator MoveToCraftingLayout(ModEntry entry, Transform moveTo)
        {
            if (entry == null || moveTo == null || _craftingLayout == null)
            {
                yield break;
            }

            CreatePlaceholder(entry);
            yield return MoveCoroutine(entry, _craftingLayout.transform, moveTo);
            _modListView.ToggleLayoutControllers(false);
        }

        /// <summary>
        /// Returns an entry to its list slot. It clears the card's crafting values, restores list
        /// headers, and flies the card to the placeholder's position, tweening under either the
        /// crafting layout or the list viewport. It then swaps the card back into the placeholder's
        /// sibling slot. Entries without a placeholder are left where they are.
        /// </summary>
        private IEnumerator MoveToListLayout(ModEntry entry, bool tweenOnCraftingLayout)
        {
            if (entry == null || _craftingLayout == null || entry.ListPlaceholder == null)
            {
                yield break;
            }

            Transform placeholder = entry.ListPlaceholder;
            Transform parent = tweenOnCraftingLayout ? _craftingLayout.transform : _modListViewport;
            entry.Card.ClearValues();
            SetEquippedState(entry);
            UpdateLevelLockedState(entry);
            yield return MoveCoroutine(entry, parent, placeholder);
            ReplacePlaceholder(entry);
        }

        /// <summary>
        /// Moves an entry to a target position over roughly one second. Each frame lerps from the
        /// current position by a growing t, so early frames cover little and later frames catch up.
        /// The first frame uses t = 0 and moves nothing; around 0.5 s each frame covers about half
        /// of the remaining distance. The final assignment snaps exactly onto the target.
        /// </summary>
        private IEnumerator MoveCoroutine(ModEntry entry, Transform tweeningParent, Transform moveTo)
        {
            if (entry == null || tweeningParent == null || moveTo == null)
            {
                yield break;
            }

            // Incremented before the first yield and decremented only after the snap, so a
            // coroutine stopped mid-move leaves the count raised.
            _runningAnimations++;

            // Reparenting keeps the world position, so the card can fly across containers without
            // jumping.
            entry.Transform.SetParent(tweeningParent, true);
            entry.Transform.localScale = Vector3.one;

            float t = 0.0f;
            while (t <= 1.0f)
            {
                entry.Transform.position = Vector3.Lerp(entry.Transform.position, moveTo.position, t);
                t += Time.deltaTime;
                yield return null;
            }

            entry.Transform.position = moveTo.position;
            _runningAnimations--;
        }

        /// <summary>
        /// Inserts a placeholder at the entry's sibling index in its current parent, so the list
        /// keeps a gap where the card was. An entry that already has a placeholder is skipped, so
        /// reselecting never creates a second one.
        /// </summary>
        private void CreatePlaceholder(ModEntry entry)
        {
            if (_animationPlaceholderPrefab == null || entry.ListPlaceholder != null)
            {
                return;
            }

            Transform placeholder = Instantiate(_animationPlaceholderPrefab, entry.Transform.parent);
            int placeholderIndex = entry.Transform.GetSiblingIndex();

            placeholder.position = entry.transform.position;
            placeholder.SetSiblingIndex(placeholderIndex);

            entry.ListPlaceholder = placeholder;
        }

        /// <summary>
        /// Puts the entry back into the placeholder's parent at the placeholder's index, re-enables
        /// list layout and destroys the placeholder. Does nothing for an entry without a
        /// placeholder.
        /// </summary>
        private void ReplacePlaceholder(ModEntry entry)
        {
            Transform placeholder = entry.ListPlaceholder;
            if (placeholder != null)
            {
                entry.Transform.SetParent(placeholder.parent, true);
                entry.Transform.position = placeholder.position;
                entry.Transform.SetSiblingIndex(placeholder.GetSiblingIndex());
                _modListView.ToggleLayoutControllers(true);
                entry.ListPlaceholder = null;
                Destroy(placeholder.gameObject);
            }
        }

        /// <summary>
        /// Scrolls the list content from the entry's position in content space. x is the entry's
        /// horizontal fraction across the content, and y is its fraction measured down from the
        /// top. Example: with the content rect spanning x from -500 to 500 and y from -1000 to 0,
        /// an entry at local (200, -300) gives x = 0.7 and newX = -200. It gives y = 1 - 0.7 = 0.3
        /// and, with a height of 1000, newY = 300.
        /// </summary>
        public void CenterToItem(RectTransform entry)
        {
            if (entry == null || _modListContent == null)
            {
                return;
            }

            Vector3 localPoint = _modListContent.InverseTransformPoint(entry.transform.position);
            float x = Mathf.InverseLerp(_modListContent.rect.xMin, _modListContent.rect.xMax, localPoint.x);
            float y = 1f - Mathf.InverseLerp(_modListContent.rect.yMin, _modListContent.rect.yMax, localPoint.y);
            float newX = -Mathf.Lerp(_modListContent.rect.xMin, _modListContent.rect.xMax, x);
            float newY = Mathf.Lerp(0, _modListContent.rect.height, y);
            Vector3 newLocalPosition = new Vector3(newX, newY);
            _modListContent.localPosition = newLocalPosition;
        }

        /// <summary>
        /// Rebuilds the crafting view for selectedMod. Dependencies no longer in its recipe fly
        /// back to the list. List entries that are ingredients get cost colors, craftable flags and
        /// optional new balances, and are added to the dependency list. updateValues skips flying
        /// cards, showCraftingLines sets one trace bool per ingredient, and updateBalances rewrites
        /// the shown balances. A mod with RarityID 0 or below only gets the animator reset.
        /// </summary>
        private void UpdateDependencies(ModEntry entry, Weapon selectedMod, bool updateValues = false, bool showCraftingLines = false, bool updateBalances = false)
        {
            bool hasRarity = selectedMod != null && selectedMod.RarityID > 0;
            _craftEntry.Display(false);
            _animator.SetTrigger(CloseTraceParam);
            _animator.SetInteger(RarityParamHash, selectedMod.RarityID);

            bool isEquipped = _context.WeaponID == entry.Card.Weapon.ID;

            if (hasRarity)
            {
                int traceIndex = 0;
                WeaponRecipe craftingResult = _dataService.GetWeaponRecipe(selectedMod.ID);
                PlayerWeaponType playerWeaponType = _playerCache.GetWeaponType(selectedMod.WeaponTypeID);
                bool weaponLevelMet = selectedMod.Level <= playerWeaponType.LevelID;
                // Iterates backwards so Remove does not skip the next entry. The selected entry
                // itself is never sent back, even when it is not an ingredient.
                if (_craftingDependencyEntries.Count > 0)
                {
                    for (int i = _craftingDependencyEntries.Count - 1; i >= 0; i--)
                    {
                        ModEntry dependencyEntry = _craftingDependencyEntries[i];
                        WeaponIngredient weaponRecipe = EntryInRecipe(dependencyEntry.Card.Weapon, craftingResult);
                        if (weaponRecipe == null && dependencyEntry != entry)
                        {
                            StartCoroutine(MoveToListLayout(dependencyEntry, false));
                            _craftingDependencyEntries.Remove(dependencyEntry);
                        }
                    }
                }

                CurrencyData[] craftResultingCost = craftingResult.Recipe.Currencies;
                // Crafting is affordable only when the profile's Paragon and Gold both reach the
                // amounts FindCurrency reads from the recipe's currency list.
                bool hasEnoughCrafting = _playerCache.UserData.Profile.Paragon >= _playerCache.FindCurrency(craftResultingCost, CurrencyType.Paragon) &&
                    _playerCache.UserData.Profile.Gold >= _playerCache.FindCurrency(craftResultingCost, CurrencyType.Gold);
                bool hasEnoughDependencies = true;
                // Scans list entries in list order, so the n-th matching ingredient goes to
                // dependency locator n and trace n. traceIndex grows only for matching
                // ingredients, and the scan stops once it reaches the locator count. With four
                // locators, a five-ingredient recipe shows only the first four found. Any
                // ingredient the player lacks in the required amount makes hasEnoughDependencies
                // false.
                for (int i = 0; i < _entries.Count; i++)
                {
                    ModEntry dependency = _entries[i];
                    WeaponCard card = dependency.Card;
                    Weapon dependencyMod = card.Weapon;
                    WeaponIngredient weaponRecipe = EntryInRecipe(dependencyMod, craftingResult);
                    if (dependency == entry || weaponRecipe == null)
                    {
                        continue;
                    }

                    if (card != null)
                    {
                        // Each ingredient card also shows whether the player could craft that
                        // ingredient from its own recipe.
                        WeaponRecipe dependencyRecipe = _dataService.GetWeaponRecipe(weaponRecipe.ID);
                        bool hasIngredients = _playerCache.HasWeaponIngredient(weaponRecipe.ID, weaponRecipe.Amount);
                        hasEnoughDependencies &= hasIngredients;
                        card.SetCraftable(_playerCache.CanCraftWeapons(dependencyRecipe));
                        card.SetModCostColor(weaponRecipe.Amount, hasIngredients);

                        if (updateBalances)
                        {
                            int currentBalance = _playerCache.GetWeaponIngredient(weaponRecipe.ID);
                            card.SetNewBalance(currentBalance);
                        }

                        _craftingDependencyEntries.Add(dependency);
                        if (!updateValues)
                        {
                            StartCoroutine(MoveToCraftingLayout(dependency, _craftingDependencyLocators[traceIndex]));
                        }

                        if (showCraftingLines && _animator != null && traceIndex < TraceParams.Length)
                        {
                            _animator.SetBool(TraceParams[traceIndex], hasIngredients);
                        }
                    }

                    traceIndex++;
                    if (_craftingDependencyLocators.Length == traceIndex)
                    {
                        break;
                    }
                }

                bool hasEnoughToCraft = hasEnoughDependencies && hasEnoughCrafting;
                if (_craftEntry != null)
                {
                    bool ownsMod = _playerCache.GetWeaponIngredient(selectedMod.ID) > 0;
                    _craftEntry.SetGlow(hasEnoughToCraft ? _customColors.GreenModStat : _customColors.RedModStat);
                    bool isWeaponOwned = _playerCache.GetPlayerWeaponData(entry.Card.Weapon.ID) != null;
                    _craftEntry.SetWeaponOwnedState(isWeaponOwned);
                    // Sidebar state is chosen in priority order: the level requirement first, then
                    // whether the player holds any of the mod, then equipped or not. Example: a
                    // level 6 mod with player level 4 shows the level requirement even when owned.
                    if (!weaponLevelMet)
                    {
                        _sidebarView.SetLevelRequired(selectedMod.Level);
                    }
                    else if (!ownsMod)
                    {
                        _sidebarView.SetNotEquippable();
                    }
                    else
                    {
                        _sidebarView.SetEquipped(isEquipped);
                    }

                    _craftEntry.SetCraftButton(hasEnoughToCraft);
                    _craftEntry.SetCraftCost(craftResultingCost, hasEnoughToCraft);

                    // Recycling needs at least one of the mod held plus the recycle currency cost.
                    // When recycling is possible, the XP reward is also shown in the header as "+"
                    // followed by the amount.
                    CurrencyData[] recycleCost = craftingResult.RecycleCost.Currencies;
                    bool hasEnoughToRecycle = ownsMod && _playerCache.UserData.Profile.Paragon >= _playerCache.FindCurrency(recycleCost, CurrencyType.Paragon) &&
                        _playerCache.UserData.Profile.Gold >= _playerCache.FindCurrency(recycleCost, CurrencyType.Gold);

                    _craftEntry.SetRecycleButton(hasEnoughToRecycle);
                    _craftEntry.SetRecycleCost(recycleCost, hasEnoughToRecycle);
                    _craftEntry.SetXpGainAmount(craftingResult.RecycleReward);

                    if (hasEnoughToRecycle && _recycleXPText != null)
                    {
                        _recycleXPText.enabled = true;
                        _recycleXPText.text = "+" + craftingResult.RecycleReward;
                    }

                    // The shared craft entry moves under this entry's crafting locator, keeping
                    // its local layout.
                    _craftEntry.Transform.SetParent(entry.CraftingLocator, false);
                    _craftEntry.Display(true);
                }

                _animator.SetTrigger(OpenTraceParam);
                WeaponCard modCard = entry.Card;
                // The target card shows a gain of one, colored by whether crafting is affordable,
                // and a zero cost.
                modCard.SetModGain(1, hasEnoughToCraft);
                modCard.SetModCostColor(0, false);

                if (!hasEnoughDependencies)
                {
                    entry.SetNotEnoughHeader();
                }
            }
        }

        /// <summary>
        /// After a craft, updates the shown balance of every list entry that is an ingredient of
        /// the target's recipe and pulses its cost, reading balances already updated in the cache.
        /// </summary>
        private void UpdateDependencyBalances()
        {
            Weapon recipeWeapon = _craftingTargetEntry.Card.Weapon;
            for (int i = 0; i < _entries.Count; i++)
            {
                ModEntry dependency = _entries[i];
                WeaponCard card = dependency.Card;
                WeaponRecipe recipe = _dataService.GetWeaponRecipe(recipeWeapon.ID);
                Weapon dependencyMod = card.Weapon;
                WeaponIngredient weaponRecipe = EntryInRecipe(dependencyMod, recipe);
                if (weaponRecipe == null)
                {
                    continue;
                }

                int balance = _playerCache.GetWeaponIngredient(weaponRecipe.ID);
                card.SetNewBalance(balance);

                dependency.TriggerCostPulse();
            }
        }

        /// <summary>
        /// Sets the XP bar to the player's current level and XP for the viewed weapon type. fanfare
        /// selects the tween used when recycled XP arrives.
        /// </summary>
        private void UpdateXPBar(bool fanfare)
        {
            if (_xpView != null && _playerCache != null)
            {
                PlayerWeaponType playerWeaponType = _playerCache.GetWeaponType(_modContext.WeaponTypeID);
                _xpView.SetXP(playerWeaponType.LevelID, playerWeaponType.XP);
                if (fanfare)
                {
                    _xpView.TweenWithFanfare(true);
                }
                else
                {
                    _xpView.Tween(true);
                }
            }
        }

        /// <summary>
        /// Makes entry the crafting target; ignored while cards are moving. A previous target is
        /// put back in its slot at once, without animation, and loses its header. The new target
        /// ignores input, fills the sidebar, flies to the target locator, gathers its dependencies
        /// with trace lines, and opens the sidebar animation. The list view is hidden last.
        /// </summary>
        private void OnModSelected(ModEntry entry)
        {
            if (entry == null || entry.Card == null)
            {
                return;
            }

            if (_runningAnimations != 0)
            {
                return;
            }

            _isCraftingLayout = true;

            if (_craftingTargetEntry != null)
            {
                _craftingTargetEntry.Card.ClearValues();
                ReplacePlaceholder(_craftingTargetEntry);
            }

            if (_craftingTargetEntry != null)
            {
                _craftingTargetEntry.RemoveHeader();
                _craftingTargetEntry.IgnoreInput = false;
            }

            _craftingTargetEntry = entry;
            _craftingTargetEntry.IgnoreInput = true;
            Weapon selectedMod = entry.Card.Weapon;

            if (_craftingLayout != null)
            {
                _craftingLayout.SetActive(true);
            }

            if (_sidebarView != null)
            {
                _sidebarView.SetWeapon(selectedMod);
                _sidebarView.SetEquipped(_context.WeaponID == selectedMod.ID);
                _sidebarView.Display(true);

                PlayerWeaponData playerWeaponData = _playerCache.GetPlayerWeaponData(_craftingTargetEntry.Card.Weapon.ID);
                bool isWeaponOwned = playerWeaponData != null;

                _sidebarView.SetWeaponOwnedState(isWeaponOwned);
            }

            StartCoroutine(MoveToCraftingLayout(entry, _craftingTargetLocator));
            UpdateDependencies(entry, selectedMod, false, true);
            StartCoroutine(AnimateCraftingLayout());

            if (_modListView != null)
            {
                _modListView.gameObject.SetActive(false);
            }

            AudioService.Play(_modSelect, null, false);
        }

        /// <summary>
        /// Marks the crafting target as owned on its card, the sidebar and the craft entry, and
        /// shows its cached balance. It reads the target, sidebar and craft entry without null
        /// checks, so a selection must be active.
        /// </summary>
        public void OnWeaponSlam()
        {
            int currentBalance = _playerCache.GetWeaponIngredient(_craftingTargetEntry.Card.Weapon.ID);
            _craftingTargetEntry.Card.SetNewBalance(currentBalance);
            _sidebarView.SetWeaponOwnedState(true);
            _craftingTargetEntry.Card.SetCardTint(true);
            _craftEntry.SetWeaponOwnedState(true);
        }

        /// <summary>
        /// Searches the recipe's weapon ingredients in order for the first one with the mod's ID;
        /// returns null when the mod is not an ingredient.
        /// </summary>
        private static WeaponIngredient EntryInRecipe(Weapon dependencyMod, WeaponRecipe recipe)
        {
            WeaponIngredient weaponRecipe = null;
            foreach (WeaponIngredient recipeEntryWeapon in recipe.Recipe.Weapons)
            {
                if (recipeEntryWeapon.ID == dependencyMod.ID)
                {
                    weaponRecipe = recipeEntryWeapon;
                    break;
                }
            }
            return weaponRecipe;
        }

        /// <summary>
        /// Asks the server to put the crafting target into the context's loadout. It goes in the
        /// primary or secondary slot per _context.IsPrimary, and 0 is sent for the other slot.
        /// Example: IsPrimary true and weapon 42 sends 42 as primary and 0 as secondary. Nothing is
        /// sent without an API service, a context or a loadout.
        /// </summary>
        private void OnModEquipped()
        {
            if (_craftingTargetEntry == null || _craftingTargetEntry.Card == null || _craftingTargetEntry.Card.Weapon == null)
            {
                return;
            }

            if (_apiService != null && _context != null)
            {
                LoadoutData loadout = _context.Loadout;
                if (loadout != null)
                {
                    Weapon weapon = _craftingTargetEntry.Card.Weapon;
                    int primaryWeaponID = _context.IsPrimary ? weapon.ID : 0;
                    int secondaryWeaponID = !_context.IsPrimary ? weapon.ID : 0;
                    _apiService.EditLoadout(loadout.ID, primaryWeaponID, secondaryWeaponID, OnLoadoutConfirmed);
                    AudioService.Play(_modEquipAudioEvent, null, false);
                }
            }
        }

        /// <summary>
        /// On success, reloads the context's loadout from the cache and makes the target the viewed
        /// mod. It updates the sidebar, records the selection on the player's weapon type and finds
        /// the equipped entry again. A failed response changes nothing.
        /// </summary>
        private void OnLoadoutConfirmed(EditLoadoutResponse response)
        {
            if (response.Success && _sidebarView != null && _craftingTargetEntry != null &&
                _craftingTargetEntry.Card != null && _craftingTargetEntry.Card.Weapon != null)
            {
                _context.Loadout = _playerCache.GetLoadout(response.Data.LoadoutID);

                _modContext = _craftingTargetEntry.Card.Weapon;
                bool isSelected = _context.WeaponID == _modContext.ID;
                _sidebarView.SetEquipped(isSelected);

                if (isSelected)
                {
                    int weaponTypeID = _modContext.WeaponType.ID;
                    PlayerWeaponType weaponType = _playerCache.GetWeaponType(weaponTypeID);
                    weaponType.WeaponSelected = _context.WeaponID;
                }

                if (_equippedEntry != null)
                {
                    _equippedEntry.RemoveHeader();

                    // Runs only when an equipped entry was known. The old header is removed, and
                    // the scan points _equippedEntry at the entry now matching the context, adding
                    // level headers along the way.
                    for (int i = 0; i < _entries.Count; i++)
                    {
                        ModEntry entry = _entries[i];
                        Weapon weapon = entry.Card.Weapon;
                        int weaponLevel = weapon.Level;
                        PlayerWeaponType playerWeaponType = _playerCache.GetWeaponType(weapon.WeaponTypeID);
                        bool hasNotEnoughLevels = weaponLevel > playerWeaponType.LevelID;
                        if (weapon.ID == _context.WeaponID)
                        {
                            _equippedEntry = entry;
                        }
                        else if (hasNotEnoughLevels)
                        {
                            entry.SetLevelRequiredHeader(weaponLevel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the craft spinner and posts the craft request for the target's weapon ID;
        /// OnWeaponCrafted handles the reply.
        /// </summary>
        private void OnCraftSelected(CraftEntry clickedEntry)
        {
            clickedEntry.SetCraftSpinner(Spinner, true, false);

            string url = $"/user/weapons/{_craftingTargetEntry.Card.Weapon.ID}/craft";
            ModifyWeaponPayload payload = new ModifyWeaponPayload
            {
                Auth = _apiService.ClientAuthenicationPayload,
            };
            _apiService.Post<ModifyWeaponPayload, WeaponCraftedResponse>(url, payload, OnWeaponCrafted);
        }

        /// <summary>
        /// Same as crafting but for recycling. The recycle sound plays right away, before any reply
        /// arrives.
        /// </summary>
        private void OnRecycleSelected(CraftEntry clickedEntry)
        {
            clickedEntry.SetRecycleSpinner(Spinner, true);

            string url = $"/user/weapons/{_craftingTargetEntry.Card.Weapon.ID}/recycle";
            ModifyWeaponPayload payload = new ModifyWeaponPayload
            {
                Auth = _apiService.ClientAuthenicationPayload,
            };

            _apiService.Post<ModifyWeaponPayload, WeaponRecycledResponse>(url, payload, OnWeaponRecycled);

            AudioService.Play(_recyclingAudioEvent, null, false);
        }

        private void OnCraftingDependencySelected(ModEntry entry)
        {
            OnModSelected(entry);
        }

        /// <summary>
        /// Only a press whose raycast hit the background itself closes the crafting layout; presses
        /// on cards or panels do not.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.pointerPressRaycast.gameObject == _background.gameObject)
            {
                DeselectMod(true);
            }
        }

        /// <summary>
        /// While the menu is in view, back first closes an open crafting layout; only when no
        /// layout is open does it leave the menu.
        /// </summary>
        protected override void OnBackButtonPressed()
        {
            if (_inView && _isCraftingLayout)
            {
                DeselectMod(true);
            }
            else
            {
                base.OnBackButtonPressed();
            }
        }

        /// <summary>
        /// On success, applies the server's inventory updates to the cache before any balance is
        /// read. It then refreshes ingredient balances, the equip button (only for a mod not
        /// already equipped), currencies, craftable flags and rarity counters, and starts the
        /// crafting animation. The spinner stays up until OnCraftingAnimationComplete. On failure
        /// the spinner is cleared and the server's error message, or a default text, is shown.
        /// </summary>
        private void OnWeaponCrafted(WeaponCraftedResponse craftedResponse)
        {
            if (craftedResponse.Success)
            {
                _playerCache.ProcessInventoryUpdates(craftedResponse.Data.InventoryUpdates);
                Weapon weapon = _craftingTargetEntry.Card.Weapon;
                UpdateDependencyBalances();

                int ingredientAmount = _playerCache.GetWeaponIngredient(weapon.ID);
                PlayerWeaponType playerWeaponType = _playerCache.GetWeaponType(weapon.WeaponTypeID);
                bool hasRequiredLevels = weapon.Level <= playerWeaponType.LevelID;
                bool canEquip = hasRequiredLevels && ingredientAmount > 0;
                bool equiped = weapon.ID == _context.WeaponID;
                if (!equiped)
                {
                    _sidebarView.ToggleEquipButtonState(canEquip);
                }

                if (_currencyView != null)
                {
                    _currencyView.Refresh(true);
                }

                RefreshCraftableState();
                GatherWeaponTotals();

                // Subscribed for each craft and unsubscribed in the completion handler, so each
                // animation triggers one refresh.
                _craftingAnimation.CraftingAnimationCompleteEvent += _craftingCompleteEvent;
                _craftingAnimation.StartCraftingAnimation(_craftingTargetEntry.Card.WeaponCardImage);

                TelemetryService.CraftMod(weapon.ID);
            }
            else
            {
                if (_craftEntry != null)
                {
                    _craftEntry.SetCraftSpinner(Spinner, false, false);
                }

                string message = "Unable to craft this weapon at this time.";
                if (craftedResponse != null && craftedResponse.Error != null)
                {
                    message = craftedResponse.Error.Message;
                }

                _messageBox.Show("UNABLE TO CRAFT", message, MessageBoxType.Confirm, "CONFIRM", "CANCEL");
                _logger.LogError("Unable to craft weapon! Response: {0} Gold: {1} Paragon: {2}", craftedResponse?.Error, _playerCache.UserData.Profile.Gold, _playerCache.UserData.Profile.Paragon);
            }
        }

        /// <summary>
        /// Clears the spinner and rebuilds the dependency view in place, with no cards flying, once
        /// the crafted result has been shown.
        /// </summary>
        private void OnCraftingAnimationComplete()
        {
            if (_craftEntry != null)
            {
                _craftEntry.SetCraftSpinner(Spinner, false, true);
            }
            else
            {
                LogError($"{nameof(_craftEntry)} is null! Could not clear spinner!");
            }

            UpdateDependencies(_craftingTargetEntry, _craftingTargetEntry.Card.Weapon, true, true, false);

            _craftingAnimation.CraftingAnimationCompleteEvent -= _craftingCompleteEvent;
        }

        /// <summary>
        /// Clears the recycle spinner whatever the outcome. On success, the cache is updated and
        /// the dependency view rebuilt in place, and the target's balance is shown. The equip
        /// option is withdrawn when none remain. An XP particle fountain then flies from the
        /// recycle button to the XP bar, carrying the recipe's recycle reward, and the XP bar
        /// updates when the first particle dies.
        /// </summary>
        private void OnWeaponRecycled(WeaponRecycledResponse recycledResponse)
        {
            if (_craftEntry != null)
            {
                _craftEntry.SetRecycleSpinner(Spinner, false);
            }
            else
            {
                LogError($"{nameof(_craftEntry)} is null! Could not clear spinner!");
            }

            if (recycledResponse.Success)
            {
                _playerCache.ProcessInventoryUpdates(recycledResponse.Data.InventoryUpdates);

                Weapon weapon = _craftingTargetEntry.Card.Weapon;
                UpdateDependencies(_craftingTargetEntry, weapon, true, true, false);

                int ingredientAmount = _playerCache.GetWeaponIngredient(weapon.ID);

                _craftingTargetEntry.Card.SetNewBalance(ingredientAmount);
                bool canEquip = ingredientAmount > 0;
                if (!canEquip)
                {
                    _sidebarView.SetNotEquippable();
                }

                if (_currencyView != null)
                {
                    _currencyView.Refresh(true);
                }

                WeaponRecipe craftingResult = _dataService.GetWeaponRecipe(weapon.ID);
                ParticleAttractor attractor = CoinFountainFactory.StartNewCoinFountain(
                    transform,
                    _craftEntry.RecycleButtonLocator.position,
                    _xpView.AttractorLocator.position,
                    craftingResult.RecycleReward,
                    ParticleAttractor.ParticleType.Xp,
                    _onInitialParticleDeath,
                    _onParticleAttractorComplete);
                // Tracked so OnMenuTransitionOut can stop fountains still running;
                // OnCoinFountainComplete drops each one when it finishes.
                _activeXPFountains.Add(attractor);

                TelemetryService.RecycleMod(weapon.ID);
            }
            else
            {
                string message = "Unable to recycle this weapon at this time.";
                if (recycledResponse != null && recycledResponse.Error != null)
                {
                    message = recycledResponse.Error.Message;
                }

                _messageBox.Show("UNABLE TO CRAFT", message, MessageBoxType.Confirm, "CONFIRM", "CANCEL");
                _logger.LogError("Unable to recycle weapon! Response: {0} Gold: {1} Paragon: {2}", recycledResponse?.Error, _playerCache.UserData.Profile.Gold, _playerCache.UserData.Profile.Paragon);
            }
        }

        /// <summary>
        /// Forgets a finished fountain and detaches its completion handler.
        /// </summary>
        private void OnCoinFountainComplete(ParticleAttractor attractor)
        {
            if (attractor != null)
            {
                _activeXPFountains.Remove(attractor);
                attractor.ParticleAttractorCompleteEvent -= _onParticleAttractorComplete;
            }
        }

        /// <summary>
        /// Plays the XP bar fanfare when the first recycled-XP particle arrives. This happens once
        /// per fountain because the handler is detached right after.
        /// </summary>
        private void OnInitialParticleDeath(ParticleAttractor attractor)
        {
            UpdateXPBar(true);

            attractor.InitialParticleDeathEvent -= _onInitialParticleDeath;
        }

        /// <summary>
        /// Re-evaluates affordability after a currency change without moving any card. It sets
        /// craftable flags on every entry, then, if a target is selected, the recycle and craft
        /// buttons and costs. Ingredient holdings are checked only when the currency cost is met,
        /// since the craft button is off otherwise. The ingredient scan stops at the same locator
        /// count as UpdateDependencies.
        /// </summary>
        private void OnCurrencyUpdated()
        {
            RefreshCraftableState();

            if (_craftingTargetEntry == null || _craftEntry == null)
            {
                return;
            }

            Weapon entryWeapon = _craftingTargetEntry.Card.Weapon;
            bool canRecycle = _playerCache.GetWeaponIngredient(entryWeapon.ID) > 0;

            WeaponRecipe recipe = _dataService.GetWeaponRecipe(entryWeapon.ID);
            CurrencyData[] recycleCost = recipe.RecycleCost.Currencies;
            int playerParagon = _playerCache.UserData.Profile.Paragon;
            int playerGold = _playerCache.UserData.Profile.Gold;
            bool hasEnoughToRecycle = canRecycle && playerParagon >= _playerCache.FindCurrency(recycleCost, CurrencyType.Paragon) &&
                playerGold >= _playerCache.FindCurrency(recycleCost, CurrencyType.Gold);
            _craftEntry.SetRecycleButton(hasEnoughToRecycle);
            _craftEntry.SetRecycleCost(recycleCost, hasEnoughToRecycle);

            CurrencyData[] craftResultingCost = recipe.Recipe.Currencies;
            int traceIndex = 0;
            bool hasEnoughCrafting = playerParagon >= _playerCache.FindCurrency(craftResultingCost, CurrencyType.Paragon) &&
                playerGold >= _playerCache.FindCurrency(craftResultingCost, CurrencyType.Gold);
            bool hasEnoughDependencies = true;
            if (hasEnoughCrafting)
            {
                for (int i = 0; i < _entries.Count; i++)
                {
                    ModEntry dependency = _entries[i];
                    WeaponCard card = dependency.Card;
                    Weapon dependencyMod = card.Weapon;
                    WeaponIngredient weaponRecipe = EntryInRecipe(dependencyMod, recipe);
                    if (dependency == _craftingTargetEntry || weaponRecipe == null)
                    {
                        continue;
                    }

                    if (card != null)
                    {
                        bool hasIngredients = _playerCache.HasWeaponIngredient(weaponRecipe.ID, weaponRecipe.Amount);
                        hasEnoughDependencies &= hasIngredients;
                    }

                    traceIndex++;
                    if (traceIndex == _craftingDependencyLocators.Length)
                    {
                        break;
                    }
                }
            }

            bool hasEnoughToCraft = hasEnoughDependencies && hasEnoughCrafting;
            _craftEntry.SetCraftButton(hasEnoughToCraft);
            _craftEntry.SetCraftCost(craftResultingCost, hasEnoughToCraft);
        }

        /// <summary>
        /// Reapplies equipped and level headers to every entry through SetEquippedState.
        /// </summary>
        private void RefreshModEntries()
        {
            for (int i = 0; i < _entries.Count; i++)
            {
                ModEntry modEntry = _entries[i];
                SetEquippedState(modEntry);
            }
        }

        /// <summary>
        /// Sets a level-required header when the weapon's level is above the player's level for its
        /// type. Otherwise it removes the header, unless this is the equipped entry, whose header
        /// is kept.
        /// </summary>
        private void UpdateLevelLockedState(ModEntry entry)
        {
            if (entry == null || entry.Card == null || _playerCache == null)
            {
                return;
            }

            Weapon weapon = entry.Card.Weapon;
            int weaponLevel = weapon.Level;
            PlayerWeaponType playerWeaponType = _playerCache.GetWeaponType(weapon.WeaponTypeID);
            bool hasNotEnoughLevels = weaponLevel > playerWeaponType.LevelID;
            bool isEquipped = _equippedEntry != null && _equippedEntry.Card != null && _equippedEntry.Card.Weapon != null && _equippedEntry.Card.Weapon.ID == weapon.ID;
            if (hasNotEnoughLevels)
            {
                entry.SetLevelRequiredHeader(weaponLevel);
            }
            else if (!isEquipped)
            {
                entry.RemoveHeader();
            }
        }

        /// <summary>
        /// Marks each entry craftable when its weapon has a recipe the cache says the player can
        /// craft; a missing recipe counts as not craftable.
        /// </summary>
        private void RefreshCraftableState()
        {
            for (int i = 0; i < _entries.Count; i++)
            {
                ModEntry entry = _entries[i];
                Weapon mod = entry.Card.Weapon;
                WeaponRecipe recipe = _dataService.GetWeaponRecipe(mod.ID);
                bool canCraft = recipe != null ? _playerCache.CanCraftWeapons(recipe) : false;
                entry.Card.SetCraftable(canCraft);
            }
        }

        /// <summary>
        /// Snaps an entry back into its list slot without animation, as DeselectMod(false) does.
        /// Entries without a placeholder were never moved and are skipped. An entry showing the
        /// not-enough-ingredients header gets SetEquippedState applied.
        /// </summary>
        private void ResetEntry(ModEntry entry)
        {
            if (entry == null || _craftingLayout == null || entry.ListPlaceholder == null)
            {
                return;
            }

            Transform placeholder = entry.ListPlaceholder;
            entry.Card.ClearValues();
            if (entry.HeaderState == ModEntryHeaderState.NotEnoughIngredients)
            {
                SetEquippedState(entry);
            }

            //This is needed due to the animation not state properly clearing.
            entry.transform.position = entry.transform.position;

            ReplacePlaceholder(entry);
        }
    }
}
