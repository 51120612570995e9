using SBM.DependencyInjection.Factories;

namespace Source.Core.Users
{
    /// <summary>
    /// General entity-based representation that represents any player/user in the game that can be ticked by the system
    /// can be local, other remote player, or AI/NPC
    /// </summary>
    public interface IUser : IPoolable
    {
        /// <summary>
        /// Unique ID representing the given user
        /// configurable via front-end/external data sources like web,
        /// or manually by this object itself for AI/NPC players
        /// </summary>
        int UserID { get; set; }

        /// <summary>
        /// Flag set that represents whether user can perform a given action via User Actions bitmasks
        /// </summary>
        /// <param name="actions">set of user actions to determine</param>
        bool CanPerform(UserActions actions);
    }
}
