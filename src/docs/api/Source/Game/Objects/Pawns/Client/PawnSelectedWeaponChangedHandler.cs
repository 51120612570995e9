/*
 * Callback signature taking a primary flag and an integer weapon identifier.
 */
namespace Source.Game.Objects.Pawns.Client
{
	public delegate void PawnSelectedWeaponChangedHandler(bool primary, int weaponID);
}
