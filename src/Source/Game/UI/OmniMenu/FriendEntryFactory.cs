/*
 * Builds FriendEntry rows from one prefab, passing the base factory an initial size of ten by
 * default.
 */
using SBM.DependencyInjection.Factories;

namespace Source.Game.UI.OmniMenu
{
    public sealed class FriendEntryFactory : MonoFactory<FriendEntry>
    {
        public FriendEntryFactory(FriendEntry prefab, int initialSize = 10) : base(prefab, initialSize) { }
    }
}
