/*
 * Signal carrying the concrete type of a menu, fired when the menu system closes that menu.
 */
using SBM.DependencyInjection.Signals;
using System;
using UnityEngine;

namespace Source.Game.UI.OtherMenus
{
    public sealed class OtherMenuClosedSignal : Signal< Type > {}
}
