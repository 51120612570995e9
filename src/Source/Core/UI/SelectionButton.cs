using SBM;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Core.UI
{
    public delegate void SelectionButtonPressedHandler(SelectionButton button);

    /// <summary>
    /// A button of a group of which one is selected at a time (navigation bars, tabs). A press of its Button
    /// raises ButtonPressed; Select and Deselect show the highlighted or the plain sprite on its image.
    /// </summary>
    public abstract class SelectionButton : SBMBehaviour
    {
        [SerializeField] protected Button _button;
        [SerializeField] protected Image _image;
        [SerializeField] protected Sprite _highlight;
        [SerializeField] protected Sprite _disable;

        public event SelectionButtonPressedHandler ButtonPressed;

        protected override void Awake()
        {
            base.Awake();

            if (_button == null)
            {
                _button = GetComponent<Button>();
            }

            if (_image == null && _button != null)
            {
                _image = _button.image;
            }

            if (_button != null)
            {
                _button.onClick.AddListener(OnButtonPressed);
            }
            else
            {
                LogError("Button reference not set! GameObject: {0}", name);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_button != null)
            {
                _button.onClick.RemoveListener(OnButtonPressed);
            }
        }

        public virtual void Select()
        {
            if (_image != null)
            {
                _image.sprite = _highlight;
            }
        }

        public virtual void Deselect()
        {
            if (_image != null)
            {
                _image.sprite = _disable;
            }
        }

        /// <summary>
        /// Called when the button is pressed; raises ButtonPressed.
        /// </summary>
        protected virtual void OnButtonPressed()
        {
            ButtonPressed?.Invoke(this);
        }
    }
}
