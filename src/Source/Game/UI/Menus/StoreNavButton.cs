/*
 * Keeps the store button from opening the store while the client is connected to a match, or while
 * a match request is pending. _isJoiningGame is set by the requesting-game signal and cleared by
 * either failure signal. A press during either state shows a short blocking message instead of the
 * base navigation. Handlers are registered in Initialize and removed in Dispose.
 */
using System;
using Neon.Core.Client;
using Source.Core.ZalbenexClientService;
using Source.Core.NeonService;
using Source.Core.WebServices;
using SBM.DependencyInjection;
using SBM.Utility;
using UnityEngine.UI;

namespace Source.Game.UI.Menus
{
	public sealed class StoreNavButton : MenusNavButton, IDisposable
	{
		#region Inejcted Dependencies

		[Inject] private IZalbenexClientService ZalbenexClientService { get; set; }
		[Inject] private BlockingMessage BlockingMessage { get; set; }
		[Inject] private RequestingGameSignal RequestingGameSignal { get; set; }
		[Inject] private ConnectionFailedSignal ConnectionFailedSignal { get; set; }
		[Inject] private RequestingGameFailedSignal RequestingGameFailedSignal { get; set; }

		#endregion Inejcted Dependencies
		
		#region Private Variables

		private bool _isJoiningGame;

		#endregion Private Variables
		
		#region Public Methods

		public override void Initialize()
		{
			base.Initialize();
			
			RequestingGameSignal?.Register(OnRequestingGame);
			ConnectionFailedSignal?.Register(OnConnectionFailed);
			RequestingGameFailedSignal?.Register(OnRequestingGameFailed);
		}

		public void Dispose()
		{
			RequestingGameSignal?.UnRegister(OnRequestingGame);
			ConnectionFailedSignal?.UnRegister(OnConnectionFailed);
			RequestingGameFailedSignal?.UnRegister(OnRequestingGameFailed);

			ZalbenexClientService = null;
			BlockingMessage = null;
			RequestingGameSignal = null;
			ConnectionFailedSignal = null;
			RequestingGameFailedSignal = null;
		}

		#endregion Public Methods

		#region Protected Methods

		/// <summary>
		/// The connection check comes first, so a press while in a match always shows the in-match
		/// message.
		/// </summary>
		protected override void OnButtonPressed()
		{
			if (ZalbenexClientService.Connected)
			{
				BlockingMessage.Display("Store not available while in-match!", 1.5f);
				return;
			}
			
			if (_isJoiningGame)
			{
				BlockingMessage.Display("Store not available while joining a match!", 1.5f);
				return;
			}
			
			base.OnButtonPressed();
		}

		#endregion Protected Methods
		
		#region Private Methods

		private void OnRequestingGame()
		{
			_isJoiningGame = true;
		}

		private void OnConnectionFailed(ConnectionStatus connectionStatus, string message)
		{
			_isJoiningGame = false;
		}

		private void OnRequestingGameFailed()
		{
			_isJoiningGame = false;
		}

		#endregion Private Methods
	}
}
