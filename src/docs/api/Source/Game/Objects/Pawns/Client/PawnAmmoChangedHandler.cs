/*
 * Callback signature taking a primary flag and a float percentage value.
 */
namespace Source.Game.Objects.Pawns.Client
{
	public delegate void PawnAmmoChangedHandler(bool primary, float percentage);
}
