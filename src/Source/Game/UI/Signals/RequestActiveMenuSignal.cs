/*
 * Signal carrying a transition type, a screen id, an animate flag and an untyped payload.
 */
using Source.Game.UI.Menus;
using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Signals {
    public sealed class RequestActiveMenuSignal : Signal<ScreenTransitionType, ScreenId, bool, object> {
        /// <summary>
        /// The shorter overloads fill animate with false and the payload with null.
        /// </summary>
        public void Fire(ScreenTransitionType transitionType, ScreenId screenID) {
            this.Fire(transitionType, screenID, false, null);
        }
        public void Fire(ScreenTransitionType transitionType, ScreenId screenID, bool animate) {
            this.Fire(transitionType, screenID, animate, null);
        }
    }
}
