/*
 * A pooled user record holding an ID and a permissions object. Dispose resets the ID to -1 and
 * drops the permissions, after which CanPerform returns false. While permissions are present,
 * CanPerform returns true for any actions passed.
 */
using SBM.DependencyInjection.Factories;

namespace Source.Core.Users
{
    public sealed class User : Poolable, IUser
    {
        private IUserPermissions _permissions;

        private int _userID;

        public User(IUserPermissions userPermissions)
        {
            _permissions = userPermissions;
        }

        public int UserID { get => _userID; set => _userID = value; }

        public void Dispose()
        { 
            _userID = -1;
            _permissions = null;
        }

        public bool CanPerform(UserActions actions)
        {
            if(_permissions == null)
                return false;

            return true;
        }
    }
}
