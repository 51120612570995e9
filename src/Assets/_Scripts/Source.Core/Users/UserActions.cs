using System;

namespace Source.Core.Users
{
    /// <summary>
    /// Bitmask of the actions a user may perform
    /// </summary>
    [Flags]
    public enum UserActions
    {
        None = 0
    }
}
