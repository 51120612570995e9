/*
 * Delegate type whose handlers receive a Unity UI Slider and return nothing.
 */
using UnityEngine.UI;

namespace Source.Game.UI
{
    public delegate void SliderEnabled(Slider slider);
}
