using SBM.Tickers;
using System.Collections.Generic;

namespace Source.Core.Users
{
    /// <summary>
    /// User Controller based Service to handle authoritative lifecycle and data
    /// regarding most recent connected user/ player.
    /// </summary>
    public interface IUserController
    {
        /// <summary>
        /// The local user
        /// </summary>
        IUser LocalUser { get; }

        /// <summary>
        /// List of all local and remote users
        /// </summary>
        List<IUser> Users { get; }

        /// <summary>
        /// Get local or remote user with a given ID
        /// </summary>
        /// <param name="userID">unique user ID to find</param>
        IUser GetUser(int userID);

        /// <summary>
        /// Create a new user with a given unique user ID, 
        /// use this as the ctor for a new user object 
        /// </summary>
        /// <param name="userID">User ID to use to create a new user object</param>
        /// <returns>user object, newly created</returns>
        IUser CreateUser(int userID);

        /// <summary>
        /// Remove all manged player/user objects, 
        /// used to equalize the population during a new emulated game match 
        /// </summary>
        void RemoveUsers();
    }
}
