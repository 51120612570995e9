/*
 * One row in a list of remembered profiles. Populate stores the profile and shows its ID. The row
 * button and the X button raise events carrying this entry, so a parent can act on the chosen
 * profile. Button listeners are added in Awake and removed in OnDestroy.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using SBM;
using Source.Game.UI.Menus.Settings;

namespace Source.Game.UI.Login 
{
	public sealed class RememberedLoginEntry : SBMBehaviour
	{

		/// --- Delegates --- ///

		public delegate void LoginEntryPressedHandler(RememberedLoginEntry entry);


		/// --- Inspector --- ///

		[SerializeField] PressedButton _entryButton;
		[SerializeField] PressedButton _xButton;
		[SerializeField] TMP_Text _emailText;


		/// --- Properties --- ///

		public ProfileSettingsData Profile { get; private set; }


		/// --- Events --- ///

		public event LoginEntryPressedHandler EntryPressed;
		public event LoginEntryPressedHandler XPressed;
		
		
		protected override void Awake()
		{
			base.Awake();
			if (_entryButton != null)
			{
				_entryButton.onClick.AddListener(OnEntryPressed);
			}
			if (_xButton != null)
			{
				_xButton.onClick.AddListener(OnXPressed);
			}
		}

		protected override void OnDestroy()
		{
			if (_entryButton != null)
			{
				_entryButton.onClick.RemoveListener(OnEntryPressed);
			}
			if (_xButton != null)
			{
				_xButton.onClick.RemoveListener(OnXPressed);
			}
		}


		/// --- Setup --- ///
		
		public void Populate(ProfileSettingsData profile)
		{
			// The profile is stored even when null, but the label then keeps its previous text.
			Profile = profile;

			if (profile != null)
			{
				_emailText.text = profile.ID;
			}
		}


		/// --- Callbacks --- ///

		void OnEntryPressed()
		{
			EntryPressed?.Invoke(this);
		}

		void OnXPressed()
		{
			XPressed?.Invoke(this);
		}
	}
}
