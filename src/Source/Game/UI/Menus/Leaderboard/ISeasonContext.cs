using Source.Core.WebServices.Responses.User;

namespace Source.Game.UI.Menus.Leaderboard
{
    /// <summary>
    /// Provides the data sent when the client requests last seasons data
    /// </summary>
    public interface ISeasonContext
    {
        /// <summary>
        /// Settable, so the season payload can be replaced after the request returns.
        /// </summary>
        PendingRewardPayload LastSeasonData { get; set; }
    }
}
