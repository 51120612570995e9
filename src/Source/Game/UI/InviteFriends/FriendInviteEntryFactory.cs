/*
 * Pool factory for invite rows; it passes the prefab and an initial size, 10 by default, to the
 * base factory.
 */
using SBM.DependencyInjection.Factories;

namespace Source.Game.UI.InviteFriends
{
	public sealed class FriendInviteEntryFactory : MonoFactory<FriendInviteEntry>
	{
		public FriendInviteEntryFactory(FriendInviteEntry prefab, int initialSize = 10)
			: base(prefab, initialSize)
		{

		}
	}
}
