using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using SBM;
using SBM.Utility;

namespace Source.Game.UI
{
    /// <summary>
    /// A MonoBehavior class that encapsulates a designer specific descriptive slider.
    /// </summary>
    /// <remarks>
    /// This is a drag and drop class that requires a specific heirachy setup for the slider
    /// bacause we do not want the value text to slide with the fill.
    ///
    ///   DescriptiveSlider
    ///       |
    ///       |-- ValueText
    ///       |
    ///       |-- Slider
    ///            |
    ///            |--- FillArea
    ///                 |
    ///                 |-- Fill
    /// </remarks>
    public sealed class DescriptiveSlider : SBMBehaviour, IPointerUpHandler
    {
        #region Delegates and Events

        public delegate void SliderChangeHandler(float value);
        /// <summary>
        /// Enent that is fired when the slider is adjusted.
        /// </summary>
        public event SliderChangeHandler ValueChanged;

        /// <summary>
        /// Event triggered when the slider is released
        /// </summary>
        public event Action SliderReleased;

        #endregion // Delegates and Events

        #region Fields

        [SerializeField]
        private Slider _slider;

        [SerializeField]
        private TextMeshProUGUI _valueText;

        #endregion // Fields

        #region Public Properties

        /// <summary>
        /// Gets and sets the slider value.
        /// </summary>
        public float Value
        {
            get
            {
                return _slider.value;
            }
            set
            {
                _slider.value = value;

                // manually trigger OnValueChanged, sometimes the slider won't 
                // cause it to be called if _slider.maxValue > value because
                // of clamping within the slider.
                OnValueChanged(value);
            }
        }
        #endregion // Properites

        #region Monobehaviour
        /// <summary>
        /// MonoBehaviour override.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // bind our event function.
            if(_slider != null)
            {
                // The listener is removed in OnDestroy under the same null check, so the slider
                // keeps no callback to a destroyed component.
                _slider.onValueChanged.AddListener(OnValueChanged);
            }
            else
            {
                LogError(string.Format("{0} is not set in the inspector! GameObject: {1}", nameof(_slider), name));
            }

            if(_valueText == null)
            {
                // The error is logged but does not stop setup. OnValueChanged still writes to
                // _valueText without a null check, so it must be assigned.
                LogError(string.Format("{0} is not set in the inspector! GameObject: {1}", nameof(_valueText), name));
            }
        }

        /// <summary>
        /// MonoBehaviour override.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // unbind the event.
            if (_slider != null)
            {
                _slider.onValueChanged.RemoveListener(OnValueChanged);
            }
        }
        #endregion // Monobehaviour

        #region Private Methods

        private void OnValueChanged(float value)
        {
            // The cast truncates toward zero, so 2.7 shows as 2 and -0.5 shows as 0. Whole-number
            // sliders show their exact value.
            _valueText.text = LUTUtility.GetIntStringFromLUT((int)value);
            // Zero or negative values draw at half opacity: 0 gives alpha 0.5, while 1 gives 1.0.
            _valueText.alpha = value <= 0 ? 0.5f : 1.0f;
            // This runs from both the slider callback and the Value setter. Setting Value to a new
            // number can therefore raise ValueChanged twice.
            ValueChanged?.Invoke(value);
        }
        #endregion // Private Methods

        #region EventSystems

        /// <summary>
        /// This fires on every pointer release over the component, whether or not the value moved.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            // Invoke the event when the pointer is released
            SliderReleased?.Invoke();
        }
        #endregion // EventSystems
    }
}
