/*
 * Drives one craft and recycle row. Awake hooks each button's PointerDown to raise CraftSelected
 * or RecycleSelected with this entry, and OnDestroy unhooks them. The other methods are setters a
 * menu calls to show or hide the row, tint the glow, enable the buttons, fill the cost and
 * recycle-gain labels, and point a caller-owned spinner at either button's target.
 */
using Source.Core.Util;
using Source.Core.WebServices.Data;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SBM.Utility;

namespace Source.Game.UI.Menus.Armory
{
	public sealed class CraftEntry : SBM.SBMBehaviour
	{
		public delegate void CraftEntrySelectedHandler(CraftEntry craftEntry);

		/// <summary>
		/// This is cached in Awake, so Display depends on Awake having run first.
		/// </summary>
		private GameObject _gameObject = default;

		[SerializeField]
		private CustomColors _customColours = default;

		[SerializeField]
		private PressedButton _craftButton = default;

		[SerializeField]
		private ButtonCost _craftButtonCost = default;

		[SerializeField]
		private PressedButton _recycleButton = default;

		[SerializeField]
		private ButtonCost _recycleButtonCost = default;

		[SerializeField]
		private Image _glow = default;

		[SerializeField]
		private SpinnerTarget _craftSpinnerTarget = default;

		[SerializeField]
		private SpinnerTarget _recycleSpinnerTarget = default;

		[SerializeField]
		private TextMeshProUGUI _recycleAmounGainedText = default;

		public Transform CraftButtonLocator => _craftButton.transform;
		public Transform RecycleButtonLocator => _recycleButton.transform;

		public event CraftEntrySelectedHandler CraftSelected = default;
		public event CraftEntrySelectedHandler RecycleSelected = default;

		//-----------------------------------------------------------------------------------------
		protected override void Awake()
		{
			base.Awake();

			if (_craftButton != null)
			{
				// Because the handler is on PointerDown, selection fires on press, not on release.
				_craftButton.PointerDown += OnCraftSelected;
			}
			else
			{
				// A missing reference is logged with the object's name instead of throwing, so the
				// rest of the row still initialises.
				LogError("_craftButton not set! GameObject: {0}", name);
			}

			if (_recycleButton != null)
			{
				_recycleButton.PointerDown += OnRecycleSelected;
			}
			else
			{
				LogError("_recycleButton not set! GameObject: {0}", name);
			}

			_gameObject = gameObject;
		}

		//-----------------------------------------------------------------------------------------
		protected override void OnDestroy()
		{
			// Unsubscribing stops the buttons from holding delegates to a destroyed entry.
			base.OnDestroy();

			if (_craftButton != null)
			{
				_craftButton.PointerDown -= OnCraftSelected;
			}

			if (_recycleButton != null)
			{
				_recycleButton.PointerDown -= OnRecycleSelected;
			}
		}

		//-----------------------------------------------------------------------------------------
		public void Display(bool display)
		{
			_gameObject.SetActive(display);
		}

		//-----------------------------------------------------------------------------------------
		public void SetGlow(Color color)
		{
			if (_glow != null)
			{
				_glow.color = color;
			}
		}

		//-----------------------------------------------------------------------------------------
		public void SetWeaponOwnedState(bool owned)
		{
		}

		//-----------------------------------------------------------------------------------------
		public void SetCraftButton(bool enabled)
		{
			// The button must be assigned. Unlike the other setters, this one has no null check.
			_craftButton.interactable = enabled;
		}

		//-----------------------------------------------------------------------------------------
		public void SetRecycleButton(bool enabled)
		{
			_recycleButton.interactable = enabled;
		}

		//-----------------------------------------------------------------------------------------
		public void SetXpGainAmount(int amount)
		{
			if (_recycleAmounGainedText != null)
			{
				// The amount is turned into text through the LUTUtility lookup instead of
				// ToString.
				_recycleAmounGainedText.text = LUTUtility.GetIntStringFromLUT(amount);
			}
		}

		//-----------------------------------------------------------------------------------------
		public void SetRecycleCost(CurrencyData[] recycleCost, bool enabled)
		{
			if (_recycleButtonCost != null)
			{
				// ButtonCost.Populate uses enabled to choose between the currency colour and the
				// red stat colour.
				_recycleButtonCost.Populate(recycleCost, enabled);
			}
		}

		//-----------------------------------------------------------------------------------------
		public void SetCraftCost(CurrencyData[] craftCost, bool enabled)
		{
			if (_craftButtonCost != null)
			{
				_craftButtonCost.Populate(craftCost, enabled);
			}
		}

		//-----------------------------------------------------------------------------------------
		public void SetRecycleSpinner(Spinner spinner, bool newIsSpinnerActive)
		{
			if (_recycleSpinnerTarget != null)
			{
				// The caller owns the spinner; this row only supplies its recycle target. Nothing
				// happens if that target is unassigned.
				spinner.SetIsSpinning(newIsSpinnerActive, _recycleSpinnerTarget);
			}
		}

		//-----------------------------------------------------------------------------------------
		public void SetCraftSpinner(Spinner spinner, bool newIsSpinnerActive, bool showSpinnerBlockerMessage = true)
		{
			if (_craftSpinnerTarget != null)
			{
				// Only the craft path forwards showSpinnerBlockerMessage. The recycle path calls
				// the two-argument form.
				spinner.SetIsSpinning(newIsSpinnerActive, _craftSpinnerTarget, showSpinnerBlockerMessage);
			}
		}

		//-----------------------------------------------------------------------------------------
		private void OnCraftSelected()
		{
			// Passing this lets one handler serve many rows and still tell which row was pressed.
			CraftSelected?.Invoke(this);
		}

		//-----------------------------------------------------------------------------------------
		private void OnRecycleSelected()
		{
			RecycleSelected?.Invoke(this);
		}
	}
}
