namespace Source.Game.UI.Gameplay.Reconnect
{
    using Source.Core.Tweens;
    
    /// <summary>
    /// Reaction UI for the reconnection dialog. Will animate itself by fading in and out.
    /// </summary>
    public sealed class ReconnectDialog : AnimateUIElement
    {
        private const float AlphaDuration = 0.3f;

        protected override void Awake()
        {
            base.Awake();

            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = 0f;
            }
        }

        /// <summary>
        /// Will start animcation to either show or hide the UI.
        /// </summary>
        /// <param name="active">Show/Visible(true) or Hide(false)</param>
        public void Display(bool active) 
        {
            if (active)
            {
                Alpha(0f, 1f, AlphaDuration, EasingTypes.CubicOut);
            }
            else
            {
                Alpha(1f, 0f, AlphaDuration, EasingTypes.CubicOut);
            }
        }
    }
}
