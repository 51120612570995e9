// Stand-in for the Neon engine's Neon.Core.SequenceNumber: a 16-bit frame/input counter whose
// ordering wraps around (a number just past 65535 is newer than 65535).
namespace Neon.Core
{
    public struct SequenceNumber
    {
        public ushort Value;

        public SequenceNumber(ushort value)
        {
            Value = value;
        }

        public void Increment()
        {
            Value = unchecked((ushort)(Value + 1));
        }

        public void Decrement()
        {
            Value = unchecked((ushort)(Value - 1));
        }

        public static implicit operator SequenceNumber(ushort value) => new SequenceNumber(value);
        public static implicit operator ushort(SequenceNumber s) => s.Value;

        // a is newer than b when it is less than half the range ahead of it
        private static bool IsNewer(ushort a, ushort b)
        {
            return a != b && (ushort)(a - b) < 32768;
        }

        public static bool operator ==(SequenceNumber a, SequenceNumber b) => a.Value == b.Value;
        public static bool operator !=(SequenceNumber a, SequenceNumber b) => a.Value != b.Value;
        public static bool operator >(SequenceNumber a, SequenceNumber b) => IsNewer(a.Value, b.Value);
        public static bool operator <(SequenceNumber a, SequenceNumber b) => IsNewer(b.Value, a.Value);
        public static bool operator >=(SequenceNumber a, SequenceNumber b) => a.Value == b.Value || IsNewer(a.Value, b.Value);
        public static bool operator <=(SequenceNumber a, SequenceNumber b) => a.Value == b.Value || IsNewer(b.Value, a.Value);

        public override bool Equals(object obj) => obj is SequenceNumber s && s.Value == Value;
        public override int GetHashCode() => Value;
        public override string ToString() => Value.ToString();
    }
}
