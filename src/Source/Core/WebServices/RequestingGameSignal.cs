using SBM.DependencyInjection.Signals;

namespace Source.Core.WebServices
{
    /// <summary>
    /// This signal is is dispatched in the SBMMain after matchmaking has handed off
    /// the game creation process to us
    /// </summary>
    public sealed class RequestingGameSignal : Signal
    {
        public RequestingGameSignal()
        {
        }

    }
}
