/*
 * Registers a FriendInviteEntryFactory in the dependency container and gives it the
 * FriendInviteEntry prefab from the inspector.
 */
namespace Source.Game.UI.Menus.CustomGames
{
    using Source.Game.UI.InviteFriends;
    using SBM.DependencyInjection;
    using SBM.DependencyInjection.Containers;
    using SBM.DependencyInjection.Installers;
    using UnityEngine;
    /// <summary>
    /// Binds the FriendInviteEntryFactory, pre-populated with a prefab
    /// </summary>
    public sealed class FriendInviteFactoryInstaller : MonoInstaller
    {
        [SerializeField] private FriendInviteEntry _friendInviteEntry;
        public override void InstallBindings(IContainer container)
        {
            // Binds a single shared factory instance, constructed with the prefab and the value 0
            // as its arguments.
            container.Bind<FriendInviteEntryFactory>().AsSingle<FriendInviteEntryFactory>().WithArguments(_friendInviteEntry, 0);
        }
    }
}
