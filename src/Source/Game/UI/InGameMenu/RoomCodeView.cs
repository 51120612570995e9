/*
 * Shows the current room code as a "KEY CODE: #" label and refreshes it each time the
 * post-join-room signal fires. Initialize registers for that signal and draws the label once
 * straight away from the client service, and Dispose unregisters it.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Core.ZalbenexClientService;
using System;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.InGameMenu
{
	public sealed class RoomCodeView : SBMBehaviour, IInitialize, IDisposable
	{
		private PostJoinRoomSignal _postJoinRoomSignal;
		private IZalbenexClientService _clientService;
		[SerializeField]
		private TMP_Text _text = null;

		[Inject]
		private PostJoinRoomSignal PostJoinRoomSignal {  set { _postJoinRoomSignal = value; } }

		[Inject]
		private IZalbenexClientService ClientService {  set { _clientService = value; } }

		protected override void Awake()
		{
			base.Awake();

			if (_text == null)
			{
				// Only logs; OnPostJoinRoom still writes to this label later.
				LogError("{0} is null! GameObject: {1}", nameof(_text), name);
			}

		}

		public void Initialize()
		{
			if (_postJoinRoomSignal != null)
			{
				_postJoinRoomSignal.Register(OnPostJoinRoom);
			}
			else
			{
				LogError("_spectateListChangedSignal is null!");
			}

			if (_clientService != null)
			{
				// This immediate draw covers a room joined before this view was initialized, so
				// the label is not blank until the next join.
				OnPostJoinRoom();
			}
			else
			{
				LogError("_clientService is null!");
			}
		}

		public void Dispose()
		{
			if (_postJoinRoomSignal != null)
			{
				_postJoinRoomSignal.UnRegister(OnPostJoinRoom);
			}

			_postJoinRoomSignal = null;
		}

		private void OnPostJoinRoom()
		{
			// The room code is appended after the "#". For example, a RoomCode of 1234 gives "KEY
			// CODE: #1234".
			_text.text = $"KEY CODE: #{_clientService.RoomCode}";
		}
	}
}
