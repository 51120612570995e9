namespace Source.Core.Users
{
    /// <summary>
    /// Set of permissions granted to a user, consulted by <see cref="IUser.CanPerform"/>
    /// </summary>
    public interface IUserPermissions
    {
    }
}
