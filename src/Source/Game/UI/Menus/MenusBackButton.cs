/*
 * Turns a press of this selection button into a BackButtonPressedSignal: Initialize subscribes the
 * press handler, OnDestroy removes it, and the signal arrives by property injection.
 */
using SBM.DependencyInjection;
using Source.Core.UI;
using Source.Game.UI.Signals;

namespace Source.Game.UI.Menus
{
    public class MenusBackButton : SelectionButton, IInitialize
    {
        private BackButtonPressedSignal _backButtonPressedSignal;

        [Inject]
        public BackButtonPressedSignal BackButtonPressedSignal { set => _backButtonPressedSignal = value; }

        /// <summary>
        /// Set up references.
        /// </summary>
        public void Initialize()
        {
            ButtonPressed += PressedHandler;
        }

        /// <summary>
        /// Clean up references.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            ButtonPressed -= PressedHandler;
        }

        public void PressedHandler(SelectionButton button)
        {
            // The signal is only set through injection, so a button that was never injected
            // ignores presses instead of firing.
            if(_backButtonPressedSignal != null)
            {
                _backButtonPressedSignal.Fire();
            }   
        }
    }
}
