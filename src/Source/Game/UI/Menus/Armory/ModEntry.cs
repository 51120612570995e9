/*
 * Drives one pooled entry in the armory mod list: a weapon card, an optional status header and a
 * button that reports selection. The button's pointer-down is wired once in Awake and unwired in
 * OnDestroy, so the subscription lasts while the object is reused from the pool. Create resets the
 * header to Off and Release clears the card image and the placeholder, so each reuse starts clean.
 * The header setters keep _headerState matched to what the text and lock image show. Selection
 * reaches listeners through EntrySelected unless IgnoreInput is set.
 */
using SBM.DependencyInjection;
using SBM.DependencyInjection.Factories;
using Source.Core.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#nullable enable

namespace Source.Game.UI.Menus.Armory
{
    public sealed class ModEntry : MonoPoolable
    {
        /// <summary>
        /// Passes the entry itself, so a single listener can tell which of many pooled entries was
        /// pressed.
        /// </summary>
        public delegate void ModEntrySelectedHandler(ModEntry entry);

        private static readonly string EquippedHeaderText    = "EQUIPPED";
        /// <summary>
        /// Filled by string.Format in SetLevelRequiredHeader; level 5 gives "LEVEL 5 REQUIRED".
        /// </summary>
        private static readonly string LevelRequiredText     = "LEVEL {0} REQUIRED";
        private static readonly string NeedComponentsText    = "NOT ENOUGH COMPONENTS";
        
        [SerializeField] private RectTransform        _rectTransform = null!;
        
        [SerializeField] private TMP_Text             _headerText = null!;
        [SerializeField] private Image                _lockedHeaderImage = null!;
        
        [SerializeField] private WeaponCard           _card = null!;
        [SerializeField] private PressedButton        _entryButton = null!;
        [SerializeField] private Transform            _craftingLocator = null!;
        [SerializeField] private Animator             _animator = null!;

        /// <summary>
        /// Placeholder owned by this entry: Release destroys its GameObject.
        /// </summary>
        private Transform?         _listPlaceholder;
        private CustomColors       _customColors = null!;
        /// <summary>
        /// Holds the state set by whichever header method ran last; Create sets it to Off.
        /// </summary>
        private ModEntryHeaderState _headerState;

        /// <summary>
        /// When true, OnEntrySelected drops presses and EntrySelected does not fire.
        /// </summary>
        private bool _ignoreInput;

        public event ModEntrySelectedHandler? EntrySelected;

        [Inject]
        public CustomColors CustomColors { set => _customColors = value; }

        public WeaponCard        Card                => _card;
        public Transform         CraftingLocator     => _craftingLocator;

        public Transform? ListPlaceholder
        {
            get => _listPlaceholder;
            set => _listPlaceholder = value;
        }

        public RectTransform RectTransform => _rectTransform;
        
        public ModEntryHeaderState HeaderState => _headerState;

        public bool IgnoreInput
        {
            get => _ignoreInput;
            set => _ignoreInput = value;
        }

        /// <summary>
        /// Missing references are only logged, not fixed, so a badly set-up prefab still loads.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_card == null)
            {
                LogError("_card is null!");
            }
            
            if (_entryButton == null)
            {
                LogError("_entryButton is null!");
            }

            if (_craftingLocator == null)
            {
                LogError("_craftingLocator is null!");
            }

            if (_entryButton != null)
            {
                // Awake runs once per object, so this handler is added once however many times the
                // entry is reused from the pool.
                _entryButton.PointerDown += OnEntrySelected;
            }
            else
            {
                LogError("_slotButton not set! GameObject: {0}", name);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (_entryButton != null)
            {
                _entryButton.PointerDown -= OnEntrySelected;
            }
        }

        /// <summary>
        /// Called when the entry is taken from the pool; clearing the header stops a reused entry
        /// from showing its last state.
        /// </summary>
        public override void Create()
        {
            base.Create();

            RemoveHeader();
        }

        /// <summary>
        /// Returns the entry to the pool by clearing the card image and destroying the placeholder.
        /// </summary>
        public override void Release()
        {
            base.Release();
            
            if (_card != null)
            {
                _card.ClearWeaponImage();
            }
            
            if (_listPlaceholder != null)
            {
                Destroy(_listPlaceholder.gameObject);
            }
            
            // Dropping the reference means a second Release does not try to destroy the same
            // object again.
            _listPlaceholder = null;
        }
        
        /// <summary>
        /// Does nothing when no Animator is assigned.
        /// </summary>
        public void TriggerCostPulse()
        {
            if (_animator != null)
            {
                _animator.SetTrigger("CostPulse");
            }
        }

        /// <summary>
        /// Only header that shows the lock image; the text is red.
        /// </summary>
        public void SetLevelRequiredHeader(int level)
        {
            _headerState = ModEntryHeaderState.LevelRequired;

            if (_headerText != null)
            {
                _headerText.enabled = true;
                _headerText.color = _customColors.RedModStat;
                _headerText.text = string.Format(LevelRequiredText, level);
            }
            
            if (_lockedHeaderImage)
            {
                _lockedHeaderImage.enabled = true;
            }
        }
        
        /// <summary>
        /// Green text with the lock image hidden.
        /// </summary>
        public void SetEquippedHeader()
        {
            _headerState = ModEntryHeaderState.Equipped;
            
            if (_headerText != null)
            {
                _headerText.enabled = true;
                _headerText.color = _customColors.GreenModStat;
                _headerText.text = EquippedHeaderText;
            }

            if (_lockedHeaderImage != null)
            {
                _lockedHeaderImage.enabled = false;
            }
        }
        
        public void RemoveHeader()
        {
            _headerState = ModEntryHeaderState.Off;

            if (_headerText != null)
            {
                _headerText.enabled = false;
            }
            
            if (_lockedHeaderImage != null)
            {
                _lockedHeaderImage.enabled = false;
            }
        }

        /// <summary>
        /// Same red text as the level header but without the lock image.
        /// </summary>
        public void SetNotEnoughHeader()
        {
            _headerState = ModEntryHeaderState.NotEnoughIngredients;

            if (_headerText != null)
            {
                _headerText.enabled = true;
                _headerText.color = _customColors.RedModStat;
                _headerText.text = NeedComponentsText;
            }
            
            if (_lockedHeaderImage != null)
            {
                _lockedHeaderImage.enabled = false;
            }
        }
        
        /// <summary>
        /// Handler for the button's PointerDown.
        /// </summary>
        private void OnEntrySelected()
        {
            if (!_ignoreInput)
            {
                EntrySelected?.Invoke(this);
            }
        }
    }
};
