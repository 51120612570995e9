using SBM;
using SBM.DependencyInjection;

namespace Source.Game.Home.Play
{
    /// <summary>
    /// This component registers as a dependency injection listener to inject the
    /// class that the component uses
    /// </summary>
    public sealed class PlayPanelInjector : SBMBehaviour, IDelayedInitialize
    {
        /// <summary>
        /// Controller reference
        /// </summary>
        private IPlayController _controller;

        /// <summary>
        /// Reference to the play controller
        /// </summary>
        [DelayInject]
        public IPlayController Controller
        {
            get
            {
                return _controller;
            }

            set
            {
                _controller = value;
            }
        }

        /// <summary>
        /// Perform delayed initialization
        /// </summary>
        public void DelayedInitialize()
        {
            // A null controller here means no IPlayController binding had been resolved by delayed
            // initialization. The error is only logged, so code reading Controller afterwards can
            // still get null.
            if (_controller == null)
            {
                LogError("unable to inject controller!");
            }
        }
    }
}
