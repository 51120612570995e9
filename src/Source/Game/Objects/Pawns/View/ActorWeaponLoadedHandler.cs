/*
 * Type of IPawnWeapon.WeaponLoaded: handlers take an IPawnWeapon and return nothing.
 */
namespace Source.Game.Objects.Pawns.View
{
	public delegate void ActorWeaponLoadedHandler(IPawnWeapon weapon);
}
