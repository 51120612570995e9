/*
 * Registers the debug tooling with the container: the service and scripter as singles, and the
 * view, FPS menu and overlay from prefabs assigned in the inspector. The menu-item factory is
 * built here from the serialized item and bound as a ready instance.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using Source.Core.Debugging;
using UnityEngine;

namespace Source.Core.Installers
{
    public sealed class DebugMenuInstaller : MonoInstaller
    {
        [SerializeField] private DebugView                  _view;
        [SerializeField] private FPSDebugMenu               _fpsMenuPrefab;
        [SerializeField] private DebugMenuItem              _debugMenuItem;
        [SerializeField] private Overlay                    _overlay;

        public override void InstallBindings(IContainer container)
        {
            var menuFactory = new DebugMenuItemFactory(_debugMenuItem);

            container.Bind<IDebugService>()
                .AsSingle<DebugService>();
            container.Bind<IDebugView>()
                .AsPrefab<DebugView>(_view, true);
            container.Bind<DebugMenuItemFactory>()
                .AsSingle<DebugMenuItemFactory>(menuFactory);
            container.Bind<FPSDebugMenu>()
                .AsPrefab<FPSDebugMenu>(_fpsMenuPrefab, true);
            // Resolving DebugScripter constructs ZalbenexDebugScripter, whose base constructor
            // gathers its button-marked methods.
            container.Bind<DebugScripter>()
                .AsSingle<ZalbenexDebugScripter>();
            container.Bind<Overlay>()
                .AsPrefab(_overlay, true);
        }
    }
}
