/*
 * Registers bindings for the menu's gameplay context: shared single MatchStats and RoundEndStats
 * instances, BountyOpenContext as the IBountyOpenContext implementation, and
 * NavigationToggleSignal bound to itself, the signal type MenuController fires to show or hide
 * navigation.
 */
using Source.Core.ZalbenexClientService;
using Source.Game.UI.Menus.BountyBoxOpen;
using SBM.DependencyInjection.Installers;
using Source.Game.Gameplay;
using Source.Game.UI.Signals;

namespace Source.Game.UI.Menus
{
    public sealed class MenuGameplayContextInstaller : MonoInstaller
    {
        public override void InstallBindings(SBM.DependencyInjection.Containers.IContainer container)
        {
            container.Bind<MatchStats>().AsSingle<MatchStats>();
            container.Bind<RoundEndStats>().AsSingle<RoundEndStats>();

            container.Bind<IBountyOpenContext>().AsSingle<BountyOpenContext>();
            container.BindSelf<NavigationToggleSignal>();
        }
    }
}
