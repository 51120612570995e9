using SBM.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Fired when we're connecting to a game room/arena
    /// </summary>
    public class ConnectingToGameSignal : Signal<int, int> { }
}
