/*
 * Generic Lerp contract for type T, taking a, b and t by ref.
 */
namespace Source.Game.Util
{
	public interface IInterpolator<T>
	{
		T Lerp(ref T a, ref T b, ref float t);
	}
}
