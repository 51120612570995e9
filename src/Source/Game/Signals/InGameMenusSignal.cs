/*
 * Keeps a flag set of the in-game menus that are open and broadcasts each toggle to subscribers.
 * Fire flips a menu's bit and passes it to the base signal, but only while the last scene reported
 * by the scene loader is the gameplay scene; Chat is the exception and toggles anywhere.
 * Initialize must run first so that scene changes are tracked, and each scene change clears every
 * bit except Chat.
 */
using SBM.DependencyInjection;
using SBM.DependencyInjection.Signals;
using Source.Core.Scenes;
using Source.Core.ZalbenexClientService;

namespace Source.Game.Signals
{
    public sealed class InGameMenusSignal : Signal<InGameMenuSignalType>, IInitialize
    {
        [Inject]
        ISceneLoader SceneLoader { get; set; }

        [Inject]
        IZalbenexClientService ZalbenexClientService { get; set; }

        private string _currentScene;
        
        public InGameMenusSignal()
        {
        }
        
        public InGameMenuSignalType InMenus { get; set; }

        public bool InScoreboardMenu
        {
            get
            {
                return (InMenus & InGameMenuSignalType.NavigationBar) == InGameMenuSignalType.NavigationBar;
            }
        }

        public void Initialize()
        {
            InMenus = InGameMenuSignalType.None;
            _currentScene = string.Empty;

            SceneLoader.SceneChanged += OnSceneChanged;
        }

        public override void Dispose()
        {
            base.Dispose();

            SceneLoader.SceneChanged -= OnSceneChanged;
        
            SceneLoader = null;
            ZalbenexClientService = null;
        }

        public void Fire(InGameMenuSignalType inGameMenuSignalType)
        {
            if (_currentScene == SceneNames.Gameplay || inGameMenuSignalType == InGameMenuSignalType.Chat)
            {
                // XOR toggles the bit, so firing the same type twice opens and then closes that
                // menu.
                InMenus ^= inGameMenuSignalType;
                base.Fire(inGameMenuSignalType);
            }
        }

        private void OnSceneChanged(string oldScene, string newScene)
        {
            _currentScene = newScene;
            InMenus &= InGameMenuSignalType.Chat;
        }
    }
}
