// Stand-in for the Neon engine's Neon.Debug.NetworkMonitor: per-connection traffic figures that the
// network monitor graph shows (filled when GameClient.MonitorTraffic is on).
using System.Collections.Generic;

namespace Neon.Debug
{
    public class NetworkMonitor
    {
        public static readonly List<NetworkMonitor> ActiveMonitors = new List<NetworkMonitor>();

        public NetworkMonitor(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public float TotalBytesPerSecond { get; set; }
        /// <summary>Bytes of each frame; lock it while reading.</summary>
        public Queue<int> QueuedBytesPerFrame { get; } = new Queue<int>();
    }
}
