/*
 * Signal carrying the OmniNav value of the selected nav button.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.OmniMenu
{
    public class NavSelectedSignal : Signal<OmniNav>
    {

    }
}
