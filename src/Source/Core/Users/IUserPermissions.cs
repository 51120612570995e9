namespace Source.Core.Users
{
    /// <summary>
    /// The set of actions a user is allowed to perform
    /// </summary>
    public interface IUserPermissions
    {

    }
}
