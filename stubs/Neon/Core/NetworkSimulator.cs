// Stand-in for the Neon engine's network condition simulator settings (GameClient.Simulator,
// GameServer.Simulator): latency, jitter, loss and duplication applied to outgoing packets.
namespace Neon.Core
{
    public class NetworkSimulator
    {
        public bool Enabled { get; set; }
        /// <summary>Milliseconds added to every packet.</summary>
        public int BaseLatency { get; set; }
        /// <summary>Milliseconds of random extra latency.</summary>
        public int PingJitter { get; set; }
        /// <summary>Percent of packets dropped.</summary>
        public int PacketLoss { get; set; }
        /// <summary>Percent of packets sent twice.</summary>
        public int PacketDuplication { get; set; }
    }
}
