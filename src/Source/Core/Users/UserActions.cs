using System;

namespace Source.Core.Users
{
    /// <summary>
    /// Bitmask of the actions a user can be asked to perform (see IUser.CanPerform)
    /// </summary>
    [Flags]
    public enum UserActions
    {
        /// <summary>
        /// The zero of a flags enum, meaning no action. Any members added must use distinct bits.
        /// </summary>
        None = 0
    }
}
