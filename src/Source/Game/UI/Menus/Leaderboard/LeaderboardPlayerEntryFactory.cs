/*
 * Passes the row prefab and an initial size, ten by default, to the base factory.
 */
using SBM.DependencyInjection.Factories;

namespace Source.Game.UI.Menus.Leaderboard
{
    public sealed class LeaderboardPlayerEntryFactory : MonoFactory<LeaderboardPlayerEntry>
    {
        public LeaderboardPlayerEntryFactory(LeaderboardPlayerEntry prefab, int initialSize = 10) : base(prefab, initialSize)
        {
        }
    }
}
