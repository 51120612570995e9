using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// The game's own button (it lives in Unity's UI namespace because every screen uses it next to Button).
    /// Besides onClick it reports the moment the pointer goes down on it (PointerDown), the pointer entering it
    /// (PointerEnter) and a completed press with the button itself (ButtonPressed); each only while the button
    /// is active and interactable. In immersion mode its graphic fades to a serialized alpha.
    /// </summary>
    public class PressedButton : Button
    {
        public delegate void PointerDownHandler();
        public delegate void PointerEnterHandler();
        public delegate void ButtonPressedHandler(PressedButton button);

        public event PointerDownHandler PointerDown;
        public event PointerEnterHandler PointerEnter;
        public event ButtonPressedHandler ButtonPressed;

        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _immersiveAlpha = 0.35f;

        private float _normalAlpha = 1.0f;
        private bool _isImmersive;

        protected override void Awake()
        {
            base.Awake();

            if (targetGraphic != null)
            {
                _normalAlpha = targetGraphic.color.a;
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                PointerDown?.Invoke();
            }
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            if (IsActive() && IsInteractable())
            {
                PointerEnter?.Invoke();
            }
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            bool pressed = eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable();

            base.OnPointerClick(eventData);

            if (pressed)
            {
                ButtonPressed?.Invoke(this);
            }
        }

        public override void OnSubmit(BaseEventData eventData)
        {
            bool pressed = IsActive() && IsInteractable();

            base.OnSubmit(eventData);

            if (pressed)
            {
                ButtonPressed?.Invoke(this);
            }
        }

        /// <summary>
        /// Fades the button's graphic while the HUD is in immersion mode, and restores it after.
        /// </summary>
        public void MakeImmersive(bool immersive)
        {
            if (_isImmersive == immersive)
            {
                return;
            }

            _isImmersive = immersive;

            if (targetGraphic != null)
            {
                Color color = targetGraphic.color;
                color.a = immersive ? _immersiveAlpha : _normalAlpha;
                targetGraphic.color = color;
            }
        }

        /// <summary>
        /// Shows or hides the button.
        /// </summary>
        public void Display(bool show)
        {
            gameObject.SetActive(show);
        }
    }
}
