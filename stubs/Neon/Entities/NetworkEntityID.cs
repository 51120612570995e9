// Stand-in for the Neon engine's Neon.Core.Entities.NetworkEntityID: the id a spawned entity has on
// the wire; 0 means "not networked".
using System;

namespace Neon.Core.Entities
{
    public struct NetworkEntityID : IEquatable<NetworkEntityID>
    {
        public uint Value;

        public NetworkEntityID(uint value)
        {
            Value = value;
        }

        public static bool operator ==(NetworkEntityID a, NetworkEntityID b) => a.Value == b.Value;
        public static bool operator !=(NetworkEntityID a, NetworkEntityID b) => a.Value != b.Value;

        public bool Equals(NetworkEntityID other) => other.Value == Value;
        public override bool Equals(object obj) => obj is NetworkEntityID id && id.Value == Value;
        public override int GetHashCode() => (int)Value;
        public override string ToString() => Value.ToString();
    }
}
