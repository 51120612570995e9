/*
 * HUD widget for a medal award that shows a sprite and a title. It adds to the base element's
 * enter animation by filling in the sprite, the title and a fixed light grey title colour. Awake
 * only logs missing serialized references.
 */
using Source.Core.Tweens;
using Source.Core.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Gameplay.Awards
{
    public sealed class AwardMedal : AnimateUIElement
    {
        [SerializeField] private Image _medal;
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private CustomColors _customColours;
        
        protected override void Awake()
        {
            base.Awake();

            if (_medal == null)
            {
                LogError("Medal reference not set! GameObject: {0}", name);
            }

            if (_title == null)
            {
                LogError("Title reference not set! GameObject: {0}", name);
            }

            if (_customColours == null)
            {
                LogError("Custom colours not set! GameObject: {0}", name);
            }
        }
        
        /// <summary>
        /// Shows or hides the title and the image together with the base element.
        /// </summary>
        protected override void Activate(bool show = true)
        {
            base.Activate(show);
            _title.enabled = _show;
            _medal.enabled = show;
        }
        
        /// <summary>
        /// The base tween starts first, then the sprite, text and colour are set, so every entry
        /// resets the title colour.
        /// </summary>
        public void Enter(Sprite medal, string title, Vector3 startScale, Vector3 endScale, float time = 1f, EasingTypes type = EasingTypes.CubicOut)
        {
            base.Enter(startScale, endScale, time, type);
            _medal.sprite = medal;
            _title.text = title;
            _title.color = _customColours.LightGrey;
        }
    }
}
