/*
 * Signal carrying a Transform, named for showing a player indicator arrow.
 */
using SBM.DependencyInjection.Signals;
using UnityEngine;

namespace Source.Game.UI.Signals {
    public sealed class ShowPlayerIndicatorArrowSignal : Signal<Transform> { }
}
