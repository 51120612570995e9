/*
 * Serializable struct of three ints: a Min and Max range and an Amount.
 */
using System;

namespace Source.Game.Settings
{
	[Serializable]
	public struct EmissionRateTier
	{
		public int Min;
		public int Max;
		public int Amount;
	}
}
