/*
 * Registers the menu services in the container. It binds the opened and closed signals and
 * instantiates the menu-system prefab, which is kept across scene loads. It binds that system,
 * plus the spinner, blocker and blocking-message components found beneath it, as singletons, and
 * also binds a DORLANIXContext singleton.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using Source.Game.UI.Login;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.OtherMenus
{
    public sealed class OtherMenuInstaller : MonoInstaller
    {
        [SerializeField]
        OtherMenuSystem _otherMenuSystemPrefab = null;

        public override void InstallBindings(IContainer container)
        {
            container.BindSelf< OtherMenuOpenedSignal >();
            container.BindSelf< OtherMenuClosedSignal >();

            OtherMenuSystem otherMenuSystem = GameObject.Instantiate(_otherMenuSystemPrefab);
            UnityEngine.Object.DontDestroyOnLoad(otherMenuSystem);

            // Passing true also finds components on inactive children, so these can start hidden
            // in the prefab.
            Spinner spinner = otherMenuSystem.GetComponentInChildren< Spinner >(true);
            SpinnerBlocker blocker = otherMenuSystem.GetComponentInChildren< SpinnerBlocker >(true);
            BlockingMessage blockingMessage = otherMenuSystem.GetComponentInChildren<BlockingMessage>(true);

            container.Bind< OtherMenuSystem >().AsSingle( otherMenuSystem );
            container.Bind< Spinner >().AsSingle( spinner );
            container.Bind< SpinnerBlocker >().AsSingle( blocker );
            container.Bind<BlockingMessage>().AsSingle(blockingMessage);

            container.Bind<DORLANIXContext>().AsSingle();
        }
    }
}
