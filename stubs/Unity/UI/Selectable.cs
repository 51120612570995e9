// Stand-in for Unity's UnityEngine.UI controls: Selectable, Button, Toggle, Slider, ScrollRect.
// They run for real: pointer events from the EventSystems stand-in change their state and fire
// their UnityEvents (a click invokes Button.onClick when the button is active and interactable).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// SpriteState here holds only pressedSprite. Unity's SpriteState also holds highlightedSprite,
    /// selectedSprite and disabledSprite.
    /// </summary>
    [Serializable]
    public struct SpriteState
    {
        public Sprite pressedSprite;
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        private bool m_PointerInside, m_PointerDown, m_HasSelection;

        public Transition transition { get; set; } = Transition.ColorTint;
        public SpriteState spriteState { get; set; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }

        public bool interactable
        {
            get => m_Interactable;
            set { if (m_Interactable == value) return; m_Interactable = value; EvaluateAndTransitionToSelectionState(); }
        }

        /// <summary>The state the control shows now (Unity tints or swaps sprites for it).</summary>
        protected SelectionState currentSelectionState { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        protected override void OnEnable() { base.OnEnable(); EvaluateAndTransitionToSelectionState(); }
        protected override void OnDisable() { m_PointerInside = m_PointerDown = m_HasSelection = false; base.OnDisable(); }

        /// <summary>Interactable, and every CanvasGroup above allows interaction.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // Unity stops climbing at a CanvasGroup whose ignoreParentGroups is set. This stub
            // reads every enabled group up to the root.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable) return false;
            }
            return true;
        }

        protected void EvaluateAndTransitionToSelectionState()
        {
            SelectionState state = !IsInteractable() ? SelectionState.Disabled
                : m_PointerDown ? SelectionState.Pressed
                : m_HasSelection ? SelectionState.Selected
                : m_PointerInside ? SelectionState.Highlighted : SelectionState.Normal;
            DoStateTransition(state, false);
        }

        /// <summary>Records the state; with SpriteSwap, Unity would show the state's sprite over image.sprite.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) => currentSelectionState = state;

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // Unity also skips selecting when the control's navigation mode is None. This stub has
            // no navigation setting, so any interactable control is selected on a left press.
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            m_PointerDown = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_PointerDown = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { m_PointerInside = true; EvaluateAndTransitionToSelectionState(); }
        public virtual void OnPointerExit(PointerEventData eventData) { m_PointerInside = false; EvaluateAndTransitionToSelectionState(); }
        public virtual void OnSelect(BaseEventData eventData) { m_HasSelection = true; EvaluateAndTransitionToSelectionState(); }
        public virtual void OnDeselect(BaseEventData eventData) { m_HasSelection = false; EvaluateAndTransitionToSelectionState(); }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get => m_IsOn; set => Set(value, true); }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue = 0f;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }

        public virtual float value { get => m_Value; set => Set(value, true); }

        /// <summary>
        /// Unity's Slider also rounds the value when wholeNumbers is set. This stub has no such
        /// option and only clamps.
        /// </summary>
        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == newValue) return;
            m_Value = newValue;
            if (sendCallback) m_OnValueChanged.Invoke(newValue);
        }
    }

    /// <summary>
    /// Keeps its scroll state; a drag moves the normalized position by the drag delta over the view size, and its
    /// content by the drag delta, in the axes it scrolls.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        /// <summary>
        /// This rate is only stored. No inertia runs after a drag, so neither velocity nor this
        /// rate ever moves the content. Unity's ScrollRect keeps scrolling after release and slows
        /// by this rate.
        /// </summary>
        [SerializeField] private float m_DecelerationRate = 0.135f;
        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
        private bool m_Dragging;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public float decelerationRate { get => m_DecelerationRate; set => m_DecelerationRate = value; }
        public Vector2 velocity { get; set; }
        /// <summary>
        /// Setting this only records the clamped position. Unity's ScrollRect also moves the
        /// content to match it.
        /// </summary>
        public float verticalNormalizedPosition { get => m_NormalizedPosition.y; set => SetNormalizedPosition(new Vector2(m_NormalizedPosition.x, value)); }

        private void SetNormalizedPosition(Vector2 position) => m_NormalizedPosition = new Vector2(Mathf.Clamp01(position.x), Mathf.Clamp01(position.y));

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            velocity = Vector2.zero;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            RectTransform view = transform as RectTransform;
            Vector2 size = view != null ? view.rect.size : Vector2.zero;
            Vector2 d = eventData.delta;
            float dx = m_Horizontal && size.x > 0f ? -d.x / size.x : 0f;
            float dy = m_Vertical && size.y > 0f ? -d.y / size.y : 0f;
            SetNormalizedPosition(m_NormalizedPosition + new Vector2(dx, dy));
            // The content moves by the raw delta with no bounds. Unity clamps it, or springs it
            // back, at the content's edges according to its movement type.
            if (m_Content != null) m_Content.anchoredPosition += new Vector2(m_Horizontal ? d.x : 0f, m_Vertical ? d.y : 0f);
            float dt = Time.unscaledDeltaTime;
            velocity = dt > 0f ? new Vector2(m_Horizontal ? d.x / dt : 0f, m_Vertical ? d.y / dt : 0f) : Vector2.zero;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false;
        }
    }
}
