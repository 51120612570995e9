/*
 * Registers the omni menu's bindings: the OmniMenu prefab, created eagerly through NonLazy, and
 * single shared factories for friend and inbox entries. Each factory is built with its serialized
 * entry template and 0 as arguments.
 */
using SBM.DependencyInjection.Installers;
using UnityEngine;
using SBM.DependencyInjection.Containers;

namespace Source.Game.UI.OmniMenu
{
    public class OmniMenuInstaller : MonoInstaller
    {
        [SerializeField] private OmniMenu _prefab;
        [SerializeField] private FriendEntry _friendEntry;
        [SerializeField] private InboxEntry _inboxEntry;
    
        public override void InstallBindings(IContainer container)
        {
            container.Bind<OmniMenu>().AsPrefab(_prefab).NonLazy();
        
            container.Bind<FriendEntryFactory>().AsSingle().WithArguments(_friendEntry, 0);
            container.Bind<InboxEntryFactory>().AsSingle().WithArguments(_inboxEntry, 0);
        }
    }
}
