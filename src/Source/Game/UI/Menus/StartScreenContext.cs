/*
 * Holds a single public ScreenId field, Screen, and no behaviour.
 */
using UnityEngine;

namespace Source.Game.UI.Menus
{
    public sealed class StartScreenContext
    {
        public ScreenId Screen;

    }
}
