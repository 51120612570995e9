/*
 * Reacts to a "self-online" push event, which means another device has logged in with the same
 * account. If the client service reports it is connected, the handler first disconnects the Neon
 * service. It then shows a confirm box whose callback fires an application reload into the Boot
 * scene. Dependencies arrive through the constructor, and each null one is logged rather than
 * thrown, so the handler null-checks every one before using it. The constructor registers with the
 * pusher signal, and Dispose unregisters and clears every reference, so events keep arriving until
 * Dispose is called.
 */
using SBM.DependencyInjection;
using SBM.Logging;
using Source.Core.ZalbenexClientService;
using Source.Core.Connectivity;
using Source.Core.NeonService;
using Source.Core.Overlays;
using Source.Core.ThirdParty;
using System;

namespace Source.Game.UI.Menus
{
	public sealed class SelfOnlineController : IDisposable
    {
        ISBMLog _logger;
		ApplicationReloadSignal _applicationReloadSignal;
		PusherEventReceivedSignal _pusherEventReceivedSignal;
		IMessageBox _messageBox;
		INeonService _neonService;
		IZalbenexClientService _clientService;

		public SelfOnlineController(ISBMLog logger, 
            ApplicationReloadSignal applicationReloadSignal, 
            PusherEventReceivedSignal pusherEventReceivedSignal, 
            IMessageBox messageBox,
            INeonService neonService,
            IZalbenexClientService clientService)
		{
            _logger = logger;
			_applicationReloadSignal = applicationReloadSignal;
			_pusherEventReceivedSignal = pusherEventReceivedSignal;
			_messageBox = messageBox;
			_neonService = neonService;
			_clientService = clientService;

            // A missing dependency is only logged, so construction always finishes.
            if (_applicationReloadSignal == null)
            {
                _logger.LogError($"{nameof(_applicationReloadSignal)} is null!");
            }

			if (_pusherEventReceivedSignal != null)
			{
				// Paired with the UnRegister call in Dispose.
				_pusherEventReceivedSignal.Register(OnPusherEventReceived);
			}
            else
            {
				_logger.LogError($"{nameof(_pusherEventReceivedSignal)} is null!");
			}

			if (_messageBox == null)
			{
				_logger.LogError($"{nameof(_messageBox)} is null!");
			}

			if(_neonService == null)
			{
                _logger.LogError($"{nameof(_neonService)} is null!");
			}

			if(_clientService == null)
			{
                _logger.LogError($"{nameof(_clientService)} is null!");
			}
        }

		public void Dispose()
		{
			if (_pusherEventReceivedSignal != null)
			{
				_pusherEventReceivedSignal.UnRegister(OnPusherEventReceived);
			}

			_logger = null;
			_applicationReloadSignal = null;
			_pusherEventReceivedSignal = null;
			_messageBox = null;
			_neonService = null;
			_clientService = null;
		}

		private void OnPusherEventReceived(string eventType, object eventData)
		{
			// Only this event type is handled; every other push event is ignored.
			if(eventType == "self-online")
			{
				// The Neon service is disconnected only while the client service reports a live
				// connection.
				if(_clientService != null && _clientService.Connected)
				{
					if(_neonService != null)
					{
						_neonService.Disconnect();
					}
				}

				if(_messageBox != null)
				{
					_messageBox.Show("ACCOUNT ALERT", "Another device has logged in with your account.\nYou can only be online with one device at a time.",
						MessageBoxType.Confirm,
						"RESTART", "CANCEL",
						() =>
						{
							// This check runs when the callback runs, so a reload requested after
							// Dispose has cleared the signal does nothing.
							if(_applicationReloadSignal == null)
							{
								return;
							}
							_applicationReloadSignal.Fire(SceneLocation.Boot);
						});
				}
			}
		} 
    }
}
