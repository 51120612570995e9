/*
 * Declares a signal type carrying a bool value, with no members of its own.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Core.Connectivity
{
    public sealed class ApplicationPausedSignal : Signal<bool>
    {
        public ApplicationPausedSignal()
        {
        }
    }
}
