/*
 * Binds the chat UI for injection. It binds a single ChatEntryFactory sized from the serialized
 * pool size, the view created from its prefab, and the controller as a non-lazy singleton that
 * also receives the entry prefab, whose width it reads. It also binds the two signals the
 * controller subscribes to.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;

namespace Source.Game.UI.Chat
{
    public sealed class ChatMenuInstaller : MonoInstaller
    {
        [UnityEngine.SerializeField]
        private ChatMenuView _chatMenuPrefab = null;
        
        [UnityEngine.SerializeField]
        private ChatEntry _chatEntryPrefab = null;

        [UnityEngine.SerializeField]
        private int _chatEntryPoolSize = 10;
        
        public override void InstallBindings (IContainer container)
        {
            var chatEntryFactory = new ChatEntryFactory(_chatEntryPrefab, _chatEntryPoolSize);
            
            container.Bind<SBM.DependencyInjection.Factories.IFactory<ChatEntry>>().AsSingle<ChatEntryFactory>(chatEntryFactory);
            container.Bind<IChatMenuView>().AsPrefab<ChatMenuView>(_chatMenuPrefab, true);
            container.Bind<IChatMenuController>().AsSingle<ChatMenuController>().WithArguments(_chatEntryPrefab).NonLazy();

            container.BindSelf<HideChatMenuSignal>();
            container.BindSelf<ShowPlayerChatMessageSignal>();
        }
    }
}
