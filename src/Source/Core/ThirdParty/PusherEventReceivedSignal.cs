/*
 * Signal carrying an event name string and an object payload.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Core.ThirdParty
{
    //Payload: Event Name
    public sealed class PusherEventReceivedSignal : Signal<string, object>
    {
        public PusherEventReceivedSignal() : base()
        {

        }
    }
}
