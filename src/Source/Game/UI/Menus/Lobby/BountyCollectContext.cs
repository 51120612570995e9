/*
 * Holds one shared flag that says whether a won bounty still has to be awarded.
 */
using NorviRio.Core;
using Newtonsoft.Json;

namespace Source.Game.UI.Menus.Lobby
{
    public sealed class BountyCollectContext
    {
        public bool HasBountyToAward = false;
    }
}
