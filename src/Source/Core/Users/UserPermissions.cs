/*
 * An empty permissions type; User only checks that an instance exists.
 */
namespace Source.Core.Users
{
    public class UserPermissions : IUserPermissions
    {

    }
}
