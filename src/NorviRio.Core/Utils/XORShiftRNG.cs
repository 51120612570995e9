/*
 * Pseudo-random generator that holds one 32-bit state, advances it by shift-xor steps, and
 * scrambles each output with a multiply.
 */
namespace NorviRio.Core.Utils
{
	public sealed class XORShiftRNG : IRandom
	{
		uint _state;

		public XORShiftRNG(uint seed)
		{
			SetSeed(seed);
		}

		public void SetSeed(uint seed)
		{
			// A zero state would stay zero under the shift-xor steps.
			if (seed == 0)
			{
				seed = uint.MaxValue;
			}
			_state = seed;
			_state = NextUInt();
		}

		public uint NextUInt()
		{
			ulong x = _state;
			x ^= x << 13;
			x ^= x >> 17;
			x ^= x << 5;
			_state = (uint)x;
			return (uint)(x * 2685821657736338717UL);
		}

		public int NextInt()
		{
			return (int)NextUInt();
		}

		public double NextDouble()
		{
			return NextUInt() / (double)uint.MaxValue;
		}
	}
}
