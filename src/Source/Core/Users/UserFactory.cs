/*
 * Pools IUser objects through the base factory, using the given container and starting size.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Factories;

namespace Source.Core.Users
{
    public sealed class UserFactory : ObjectFactory<IUser>
    {
        public UserFactory(IContainer container, int initialSize = 10) : base(container, initialSize)
        { }
    }
}
