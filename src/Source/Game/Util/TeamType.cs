/*
 * An sbyte enum in which None and AutoAssign share 0, so they compare equal.
 */
namespace Source.Game.Util
{
	public enum TeamType : sbyte
	{
		Invalid = -1,
		Team1 = 1,
		Team2 = 2,
		None = 0,
		Spectate = 3,
		AutoAssign = 0,
	}
}
