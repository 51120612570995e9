/*
 * Shows one loadout slot that holds a primary and a secondary weapon card, and turns pointer input
 * on its buttons into slot events. Awake subscribes to the three buttons and creates one card
 * under each weapon button's transform. OnDestroy undoes both. One of the two Configure methods
 * must run before the cards show data and before ID means anything. Animator bools drive the
 * Selected and Intro visuals, and _gameplaySlot decides whether highlighting and pointer-enter
 * handling apply.
 */
using SBM;
using Source.Core.WebServices.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Gameplay.Loadout
{
	/// <summary>
	/// Every slot event passes the slot that raised it, so listeners can read its ID.
	/// </summary>
	public delegate void LoadoutSlotHandler(LoadoutSlotView slot);

	public class LoadoutSlotView : SBMBehaviour
	{
		/// <summary>
		/// Hashed once per class so the SetBool calls skip string lookups on the animator.
		/// </summary>
		private static readonly int SelectedHash = Animator.StringToHash("Selected");
		private static readonly int IntroParamHash = Animator.StringToHash("Intro");

		[SerializeField] private WeaponCard             _weaponCardPrefab;
		[SerializeField] private PressedButton          _slotButton;
		[SerializeField] private Animator				_slotAnimator;
		[SerializeField] private PressedButton          _primaryButton;
		[SerializeField] private PressedButton          _secondaryButton;

		public event LoadoutSlotHandler SlotSelected;
		public event LoadoutSlotHandler PrimarySelected;
		public event LoadoutSlotHandler SecondarySelected;
		public event LoadoutSlotHandler SlotDeselected;

		private WeaponCard              _primary;
		private WeaponCard              _secondary;
		private int                     _slotID;
		private Transform               _primaryLocator;
		private Transform               _secondaryLocator;
		/// <summary>
		/// Only ConfigureGameplaySlot sets this to true. HighlightButton and the pointer-enter
		/// handler do nothing while it is false.
		/// </summary>
		private bool                    _gameplaySlot;


		public int ID => _slotID;

		protected override void Awake()
		{
			base.Awake();

			if (_slotButton == null)
			{
				_logger.LogError("_slotButton is null");
			}

			if (_slotButton != null)
			{
				_slotButton.PointerDown += OnSlotSelected;
				// Pointer enter, not pointer down, is what triggers the deselect handler.
				_slotButton.PointerEnter += OnSlotDeslected;
			}
			else
			{
				LogError("_slotButton not set! GameObject: {0}", name);
			}

			if (_primaryButton != null)
			{
				// The weapon button transforms are the parents for the cards created below, so
				// they must be read first. A missing button leaves its locator null.
				_primaryLocator = _primaryButton.transform;
				_primaryButton.PointerDown += OnPrimarySelected;
			}
			else
			{
				LogError("_topWeaponButton not set! GameObject: {0}", name);
			}

			if (_secondaryButton != null)
			{
				_secondaryLocator = _secondaryButton.transform;
				_secondaryButton.PointerDown += OnSecondarySelected;
			}
			else
			{
				LogError("_bottomWeaponButton not set! GameObject: {0}", name);
			}

			if (_weaponCardPrefab != null)
			{
				// Both cards come from the same prefab, one parented under each weapon button.
				_primary = Instantiate(_weaponCardPrefab, _primaryLocator);

				_secondary = Instantiate(_weaponCardPrefab, _secondaryLocator);
			}
			else
			{
				_logger.LogError("_weaponCardPrefab is null");
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_slotButton != null)
			{
				_slotButton.PointerDown -= OnSlotSelected;
				_slotButton.PointerEnter -= OnSlotDeslected;
			}

			if (_primaryButton != null)
			{
				_primaryButton.PointerDown -= OnPrimarySelected;
			}

			if (_secondaryButton != null)
			{
				_secondaryButton.PointerDown -= OnSecondarySelected;
			}

			// The cards were created in Awake, so this view destroys them along with itself.
			Destroy(_primary.gameObject);
			Destroy(_secondary.gameObject);

			_primaryLocator = null;
			_secondaryLocator = null;
		}

		/// <summary>
		/// Sets each card's weapon, skipping a missing card with a warning. It then stores the ID
		/// and marks the slot as a gameplay slot.
		/// </summary>
		public void ConfigureGameplaySlot(int slotID, Weapon primary, Weapon secondary)
		{
			if (_primary != null)
			{
				_primary.SetWeapon(primary);
			}
			else
			{
				LogWarning("_primary reference was null when attempting to configure loadout slot id {0}", slotID);
			}

			if (_secondary != null)
			{
				_secondary.SetWeapon(secondary);
			}
			else
			{
				LogWarning("_secondary reference was null when attempting to configure loadout slot id {0}", slotID);
			}

			_slotID = slotID;
			_gameplaySlot = true;
		}

		/// <summary>
		/// Takes weapon IDs instead of weapon data and leaves _gameplaySlot unchanged. A slot
		/// configured only this way ignores highlighting and pointer enter.
		/// </summary>
		public void ConfigureArmorySlot(int slotID, int primaryID, int secondaryID)
		{
			_primary.SetWeapon(primaryID);
			_secondary.SetWeapon(secondaryID);
			_slotID = slotID;
		}

		public void SetSelected(bool selected)
		{
			_slotAnimator.SetBool(SelectedHash, selected);
		}

		public void HighlightButton()
		{
			if (_gameplaySlot)
			{
				SetSelected(true);
			}
		}

		internal void PlayIntro()
		{
			_slotAnimator.SetBool(IntroParamHash, true);
		}

		public void StopIntroParam()
		{
			_slotAnimator.SetBool(IntroParamHash, false);
		}

		private void OnSlotSelected()
		{
			SlotSelected?.Invoke(this);
		}

		private void OnPrimarySelected()
		{
			PrimarySelected?.Invoke(this);
		}

		private void OnSecondarySelected()
		{
			SecondarySelected?.Invoke(this);
		}

		private void OnSlotDeslected()
		{
			// Clears Intro on this slot before raising SlotDeselected, whose listener clears it on
			// the other slots.
			if (_gameplaySlot)
			{
				_slotAnimator.SetBool(IntroParamHash, false);

				SlotDeselected?.Invoke(this);
			}
		}
	}
}
