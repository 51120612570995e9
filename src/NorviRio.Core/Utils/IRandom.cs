namespace NorviRio.Core.Utils
{
	/// <summary>
	/// A source of random numbers.
	/// </summary>
	public interface IRandom
	{
		void SetSeed(uint seed);
		double NextDouble();
	}
}
