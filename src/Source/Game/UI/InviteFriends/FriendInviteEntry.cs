/*
 * One pooled row in a friend invite list that shows a friend's rank and profile plus an invite
 * control. That control is either an on/off toggle or a labelled button. Populate fills the row
 * from profile and presence data, SetOnline updates presence only, and SetInvited records the
 * invite state. Each of them ends in RefreshInviteButton, so the control matches Invited and the
 * same-game flag. Clicks are forwarded as InvitePressed with the row itself, and the list that
 * owns the row decides what an invite means.
 */
using SBM.DependencyInjection.Factories;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Core.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.InviteFriends
{
	public sealed class FriendInviteEntry : MonoPoolable
	{
		private const string InviteText = "INVITE";
		private const string InvitedText = "INVITED";
		private const string InGameText = "IN GAME";

		public delegate void FriendInvitedHandler(FriendInviteEntry entry);

		public event FriendInvitedHandler InvitePressed;

		[SerializeField]
		private FriendUI _friendUI = null;
		[SerializeField]
		private TMP_Text _rankText = null;
		[SerializeField]
		private Image _rankImage = null;
		[SerializeField]
		private PressedButton _inviteButton = null;
		[SerializeField]
		private TMP_Text _inviteText = null;
		[SerializeField]
		private bool _isToggle = false;
		[SerializeField]
		private Image _toggleOffImage = null;
		[SerializeField]
		private Image _toggleOnImage = null;

		public ProfileData Profile { get; private set; }
		public UserPresenceData Presence { get; private set; }
		public bool Invited { get; private set; }

		private bool _inSameGame = false;

		protected override void Awake()
		{
			base.Awake();

			// The listener is added once per instance here rather than in Populate, so a pooled
			// row reused many times keeps a single click handler.
			if (_inviteButton == null) return;
			_inviteButton.onClick.AddListener(OnFriendInvitePressed);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_inviteButton == null)
			{
				return;
			}

			_inviteButton.onClick.RemoveListener(OnFriendInvitePressed);
		}

		public void Populate(IBadgeAtlas badgeAtlas, ClanAtlas clanAtlas, IRankAtlas rankAtlas, CustomColors customColors, ProfileData friendData, ClanData clanData, UserPresenceData presence, bool inSameGame)
		{
			// A null profile leaves the row untouched, including any earlier Invited state.
			if (friendData == null) return;

			// Reset because a pooled row can still carry Invited from the friend it showed before.
			Invited = false;
			_inSameGame = inSameGame;
			Profile = friendData;
			Presence = presence;

			if (_rankImage != null)
			{
				_rankImage.sprite = rankAtlas.GetSprite(friendData.LevelID);
			}

			if (_rankText != null)
			{
				_rankText.text = friendData.LevelID.ToString();
			}

			var isInvisible = false;
			var isInMatch = false;
			if (presence != null)
			{
				isInvisible = presence != null;
				// A nonzero RoomID counts as being in a match; with no presence, both flags stay
				// false.
				isInMatch = presence.RoomID != 0;
			}

			if (_friendUI != null)
			{
				_friendUI.Populate(badgeAtlas, clanAtlas, friendData, clanData, isInvisible, isInMatch);
			}

			RefreshInviteButton();
		}

		public void SetOnline(UserPresenceData presence, bool inSameGame)
		{
			_inSameGame = inSameGame;
			Presence = presence;

			var isInvisible = false;
			var isInMatch = false;
			if (presence != null)
			{
				isInvisible = presence != null;
				isInMatch = presence.RoomID != 0;
			}

			if (_friendUI != null)
			{
				_friendUI.SetOnline(isInvisible, isInMatch);
			}

			RefreshInviteButton();
		}

		public void SetInvited(bool invited)
		{
			Invited = invited;
			RefreshInviteButton();
		}

		private void RefreshInviteButton()
		{
			// Toggle rows only swap the on and off images; the label text and interactable state
			// apply to button rows only.
			if (_isToggle)
			{
				if (_toggleOffImage != null)
					_toggleOffImage.gameObject.SetActive(!Invited);

				if (_toggleOnImage != null)
					_toggleOnImage.gameObject.SetActive(Invited);
			}
			else
			{
				if (_inviteText != null)
				{
					// Same game takes priority over invited, so a friend already in this room
					// shows IN GAME even when Invited is true.
					if (_inSameGame)
					{
						_inviteText.text = InGameText;
					}
					else if (Invited)
					{
						_inviteText.text = InvitedText;
					}
					else
					{
						_inviteText.text = InviteText;
					}
				}

				if (_inviteButton != null)
				{
					// Invited=false with _inSameGame=false is the only combination that leaves the
					// button clickable.
					_inviteButton.interactable = !Invited && !_inSameGame;
				}
			}
		}

		private void OnFriendInvitePressed()
		{
			if (InvitePressed != null)
			{
				InvitePressed(this);
			}
		}
	}
}
