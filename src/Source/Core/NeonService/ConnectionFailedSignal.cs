/*
 * Signal carrying a ConnectionStatus and a string, registered by NeonServiceInstaller.
 */
using Neon.Core.Client;
using SBM.DependencyInjection.Signals;

namespace Source.Core.NeonService;

public class ConnectionFailedSignal : Signal<ConnectionStatus, string>
{
}
