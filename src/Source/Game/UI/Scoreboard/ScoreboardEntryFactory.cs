/*
 * Factory that builds ScoreboardEntryView instances from a template with a default size.
 */
using SBM.DependencyInjection.Factories;

namespace Source.Game.UI.Scoreboard
{
    public sealed class ScoreboardEntryFactory : MonoFactory<ScoreboardEntryView>
    {
        public ScoreboardEntryFactory(ScoreboardEntryView entry, int defaultSize) : base(entry, defaultSize) {}
    }
}
