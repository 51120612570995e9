namespace Source.Game.UI.Gameplay.Reconnect
{
    using Neon.Core.Client;
    using SBM.DependencyInjection;
    using SBM.Logging;
    using Source.Core.NeonService;
    using System;

    /// <summary>
    /// Handles showing and hiding the reconnecting popup based on signals.
    /// Constructor registers the handlers to the signals and Dispose() unregisters them.
    /// Passing the popup in to the constructor.
    /// </summary>
    public sealed class ReconnectController : IDisposable
    {
        private ReconnectDialog _popUp;
        private ReconnectingSignal _reconnectingSignal;
        private ReconnectedSignal _reconnectedSignal;
        private DisconnectedSignal _disconnectedSignal;
        private ISBMLog _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReconnectController"/> class.
        /// </summary>
        /// <param name="logger">SBM logger that the class will use.</param>
        /// <param name="popUp">ReconnectDialog GameObject that will receive the argument updates.</param>
        /// <param name="reconnectingSignal">Signal firing to indicate that we just got disconnected.</param>
        /// <param name="reconnectedSignal">Signal firing to indicate that we have reconnected.</param>
        /// <param name="disconnectedSignal">Signal firing to indicate that we have permanently disconnected.</param>
        public ReconnectController(
            ISBMLog logger,
            ReconnectDialog popUp,
            ReconnectingSignal reconnectingSignal,
            ReconnectedSignal reconnectedSignal,
            DisconnectedSignal disconnectedSignal)
        {
            _logger = logger;
            _popUp = popUp;
            _reconnectingSignal = reconnectingSignal;
            _reconnectedSignal = reconnectedSignal;
            _disconnectedSignal = disconnectedSignal;

            if (_popUp == null)
            {
                _logger.LogError("_popUp is null!");
            }

            if (_reconnectingSignal != null)
            {
                _reconnectingSignal.Register(OnReconnecting);
            }
            else
            {
                _logger.LogError("_reconnectingSignal is null!");
            }

            if (_reconnectedSignal != null)
            {
                _reconnectedSignal.Register(OnReconnected);
            }
            else
            {
                _logger.LogError("_reconnectedSignal is null!");
            }

            if (_disconnectedSignal != null)
            {
                _disconnectedSignal.Register(OnDisconnected);
            }
            else
            {
                _logger.LogError("_disconnectedSignal is null!");
            }
        }

        /// <summary>
        /// Dispose() implementation. Members that are set to private are also set to null to decouple them and ease up on unit testing.
        /// </summary>
        public void Dispose()
        {
            // Unregister from signals to avoid memory leak
            if (_reconnectingSignal != null)
            {
                _reconnectingSignal.UnRegister(OnReconnecting);
            }

            if (_reconnectedSignal != null)
            {
                _reconnectedSignal.UnRegister(OnReconnected);
            }

            if (_disconnectedSignal != null)
            {
                _disconnectedSignal.UnRegister(OnDisconnected);
            }

            _popUp = null;
            _reconnectingSignal = null;
            _reconnectedSignal = null;
            _disconnectedSignal = null;
        }

        /// <summary>
        /// Callback for when we start to try to reconnect.
        /// </summary>
        private void OnReconnecting()
        {
            if (_popUp != null)
            {
                _popUp.Display(true);
            }
        }

        /// <summary>
        /// Callback for when we successfully reconnect.
        /// </summary>
        private void OnReconnected()
        {
            if (_popUp != null)
            {
                _popUp.Display(false);
            }
        }

        /// <summary>
        /// Callback for when we dont manage to reconnect on time.
        /// </summary>
        /// <param name="status">The disconnected status. This will be a value indicating the disconnection type.</param>
        /// <param name="message">A message describing the reason for the disconnection.</param>
        private void OnDisconnected(ConnectionStatus status, string message)
        {
            if (_popUp != null)
            {
                _popUp.gameObject.SetActive(false);
            }
        }
    }
}
