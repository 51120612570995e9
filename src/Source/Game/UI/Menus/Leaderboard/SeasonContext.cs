/*
 * Holds last season's pending reward payload in a settable property behind ISeasonContext.
 */
using Source.Core.WebServices.Responses.User;
using Source.Core.WebServices.Data;

namespace Source.Game.UI.Menus.Leaderboard
{
    public class SeasonContext : ISeasonContext
    {
		public PendingRewardPayload LastSeasonData { get; set; }
    }
}
