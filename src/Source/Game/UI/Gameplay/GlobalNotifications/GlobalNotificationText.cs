/*
 * Text-carrying variant of the animated UI element. Enter runs the base scale animation and then
 * sets the displayed string. Activate keeps the TextMeshPro component's enabled flag in step with
 * the element's shown state. Awake logs when the text reference is missing.
 */
using SBM.Logging;
using Source.Core.Tweens;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Gameplay.GlobalNotifications
{
	public sealed class GlobalNotificationText : AnimateUIElement
	{
        [SerializeField]
        private TextMeshProUGUI _text;

        protected override void Awake()
        {
            base.Awake();
            if (_text == null)
            {
                LogError("Text reference not set! GameObject: {0}", name);
            }
        }

        protected override void Activate(bool show = true)
        {
            base.Activate(show);
            _text.enabled = show;
        }

        public void Enter(string text, Vector3 startScale, Vector3 endScale, float time = 1f,
            EasingTypes type = EasingTypes.CubicOut)
        {
            base.Enter(startScale, endScale, time, type);
            _text.text = text;
        }
    }
}
