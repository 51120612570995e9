/*
 * Callback signature that hands a single PawnFacade instance to its subscribers.
 */
namespace Source.Game.Objects.Pawns.Client
{
	public delegate void PawnFacadeSpawned(PawnFacade facade);
}
