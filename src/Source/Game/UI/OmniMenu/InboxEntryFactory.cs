/*
 * Creates InboxEntry instances from a prefab, with an initial size of 10 by default.
 */
using SBM.DependencyInjection.Factories;

namespace Source.Game.UI.OmniMenu
{
    public sealed class InboxEntryFactory : MonoFactory<InboxEntry>
    {
        public InboxEntryFactory(InboxEntry prefab, int initialSize = 10) : base(prefab, initialSize) { }
    }
}
