/*
 * Signal with the same ConnectionStatus and string payload as ConnectionFailedSignal.
 */
using Neon.Core.Client;
using SBM.DependencyInjection.Signals;

namespace Source.Core.NeonService;

public sealed class DisconnectedSignal : Signal<ConnectionStatus, string>
{
    
}
