using SBM.DependencyInjection.Signals;

namespace Source.Core.WebServices
{
    /// <summary>
    /// This signal is dispatched in SBMMain after a Requesting Game Response has failed
    /// or an error occurred during the actual process of Requesting a Game Instance
    /// </summary>
    public sealed class RequestingGameFailedSignal : Signal
    {
        public RequestingGameFailedSignal()
        {
        }

    }
}
