/*
 * A labeled button with four states: Equip, Equipped, Collect, and a level lock that shows "LEVEL
 * n". Each state method sets interactable and decides whether the main label or the level layout
 * is visible. Awake records the label's starting font size.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Source.Game.UI.Menus.Armory
{
	public sealed class CraftingEquipButton : LabeledButton
	{
		private float _originalFontSize = default;

		[SerializeField]
		private TextMeshProUGUI _levelLockText = default;

		[SerializeField]
		private GameObject _levelLayout;

		private static readonly string EquipText = "Equip";
		private static readonly string EquippedText = "Equipped";
		private static readonly string CollectText = "Collect";

		//-----------------------------------------------------------------------------------------
		protected override void Awake()
		{
			base.Awake();

			if (_text != null)
			{
				// Stored so SetEquipped can put the label back to its starting size.
				_originalFontSize = _text.fontSize;
			}

			if (_levelLockText == null)
			{
				Debug.LogErrorFormat("Level locked text reference not set! GameObject: {0}", name);
			}
		}

		public void SetEquipped(bool equipped)
		{
			if (_text != null)
			{
				// Brings the label back after SetLevelRequired or ToggleEquipButtonState(false)
				// has hidden it.
				if (!_text.isActiveAndEnabled)
				{
					_text.gameObject.SetActive(true);
				}

				_text.text = equipped ? EquippedText : EquipText;
				_text.fontSize = equipped ? _originalFontSize * 1.0f : _originalFontSize;
			}

			// An item that is already equipped cannot be pressed again.
			interactable = !equipped;

			// The layout is hidden only if it is currently active in the hierarchy.
			if (_levelLayout != null && _levelLayout.activeInHierarchy)
			{
				_levelLayout.gameObject.SetActive(false);
			}
		}

		public void ToggleEquipButtonState(bool enabled)
		{
			if (_levelLayout != null && _levelLayout.activeInHierarchy)
			{
				_levelLayout.gameObject.SetActive(!enabled);
			}
			if (_text != null)
			{
				_text.gameObject.SetActive(enabled);
			}

			// Disabling also resets the label to Equip, so re-enabling shows Equip rather than
			// Equipped.
			if (!enabled)
			{
				_text.text = EquipText;
			}

			interactable = enabled;
		}

		public void SetEquipButtonText(EquipButtonTextState state)
		{
			_text.text = state == EquipButtonTextState.Equipped ? EquippedText : EquipText;
		}

		internal void SetLevelRequired(int level)
		{
			// In the locked state the button is not interactable, the label is hidden, and the
			// level layout and text are shown. For example, level 5 shows "LEVEL 5".
			interactable = false;

			if (_text != null)
			{
				_text.gameObject.SetActive(false);
			}
			if (_levelLayout != null)
			{
				_levelLayout.gameObject.SetActive(true);
			}
			if (_levelLockText != null)
			{
				_levelLockText.gameObject.SetActive(true);
				_levelLockText.text = "LEVEL " + level;
			}
		}

		public void SetCollectable()
		{
			// Collect re-enables the button and restores the label, undoing a previous level lock.
			interactable = true;

			if (_text != null)
			{
				if (!_text.isActiveAndEnabled)
				{
					_text.gameObject.SetActive(true);
				}

				_text.text = CollectText;
			}

			if (_levelLayout != null && _levelLayout.activeInHierarchy)
			{
				_levelLayout.gameObject.SetActive(false);
			}
		}
	}
}
