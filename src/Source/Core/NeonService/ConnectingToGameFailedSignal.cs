using SBM.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Fired when we fail to connect to the game server
    /// </summary>
    public class ConnectingToGameFailedSignal : Signal { }
}
