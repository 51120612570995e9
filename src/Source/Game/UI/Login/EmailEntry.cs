/*
 * Wraps a TMP input field holding an email, plus a checkmark image. The field's select, deselect
 * and value-changed events are forwarded as events that carry this entry, so a parent can tell
 * which of several entries fired. Listeners are added in Awake and removed in OnDestroy. Text and
 * IsChecked read and write through the inspector references, and do nothing when those are
 * unassigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SBM;

namespace Source.Game.UI.Login 
{
	public sealed class EmailEntry : SBMBehaviour
	{

		/// --- Delegates --- ///

		public delegate void EmailEntryPressedHandler(EmailEntry entry);


		/// --- Inspector --- ///

		[SerializeField] TMP_InputField _entryButton;
		[SerializeField] TMP_Text _emailText;
		[SerializeField] Image _checkmark;


		/// --- Properties --- ///

		public string Text 
		{
			get 
			{
				// Returns null rather than an empty string when the field is unassigned.
				return _entryButton == null ? null : _entryButton.text;
			}
			set
			{
				if (_entryButton != null)
				{
					_entryButton.text = value;
				}
			}
		}
		
		public bool IsChecked
		{
			get
			{
				// Uses activeSelf, so an entry under an inactive parent still reports checked.
				return _checkmark != null && _checkmark.gameObject.activeSelf;
			}
			set
			{
				if (_checkmark != null)
				{
					_checkmark.gameObject.SetActive(value);
				}
			}
		}


		/// --- Events --- ///

		public event EmailEntryPressedHandler EntrySelected;
		public event EmailEntryPressedHandler EntryDeselected;
		public event EmailEntryPressedHandler EntryChanged;
		
		
		protected override void Awake()
		{
			base.Awake();
			if (_entryButton != null)
			{
				_entryButton.onSelect.AddListener(OnEntrySelected);
				_entryButton.onDeselect.AddListener(OnEntryDeselected);
				_entryButton.onValueChanged.AddListener(OnEntryChanged);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (_entryButton != null)
			{
				_entryButton.onSelect.RemoveListener(OnEntrySelected);
				_entryButton.onDeselect.RemoveListener(OnEntryDeselected);
				_entryButton.onValueChanged.RemoveListener(OnEntryChanged);
			}
		}

		/// --- Callbacks --- ///

		void OnEntrySelected(string text)
		{
			// The field's text argument is dropped; subscribers read Text from the entry itself.
			EntrySelected?.Invoke(this);
		}

		void OnEntryChanged(string text)
		{
			EntryChanged?.Invoke(this);
		}

		void OnEntryDeselected(string text)
		{
			EntryDeselected?.Invoke(this);
		}
	}
}
