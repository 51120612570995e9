using SBM;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.CustomGames
{
    /// <summary>
    /// Simple Toggle button handling transition between On and Off states
    /// Uses an Animator for visual transition: need to override the default animations per state
    /// </summary>
    [RequireComponent(typeof(Graphic))]
    public sealed class ToggleButton : SBMBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// Name of isInteractable param in the animator
        /// </summary>
        private static readonly int IsInteractableParam = Animator.StringToHash("IsInteractable");

        /// <summary>
        /// Name of ToggleOn param in the animator
        /// </summary>
        private static readonly int ToggleOnParam = Animator.StringToHash("ToggleOn");

        /// <summary>
        /// Name of ToggleOff param in the animator
        /// </summary>
        private static readonly int ToggleOffParam = Animator.StringToHash("ToggleOff");

        /// <summary>
        /// Animator to modify for this button
        /// </summary>
        [SerializeField]
        private Animator _animator;

        /// <summary>
        /// Is the button in a feature toggled on?
        /// </summary>
        private bool _isToggled = true;

        /// <summary>
        /// Is this button clickable?
        /// </summary>
        private bool _isInteractable = true;

        /// <summary>
        /// Gets whether this button is toggled on or off
        /// </summary>
        public bool IsToggled
        {
            get { return _isToggled ; }
        }
        
        /// <summary>
        /// We awake
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // verify setup
            if (_animator != null)
            {
                // verify animator setup
                if (_animator.GetBool(IsInteractableParam) != _isInteractable)
                {
                    LogError($"Default {nameof(_isInteractable)} value does not match animator's!");
                }
            }
            else
            {
                LogError ($"{nameof(_animator)} is not set in the inspector!");
            }
        }

        /// <summary>
        /// We are being destroyed
        /// </summary>
        protected override void OnDestroy()
        { 
            _animator = null;
        }

        /// <summary>
        /// Sets the interactable state of this button
        /// </summary>
        /// <param name="isInteractable">State to set</param>
        public void SetInteractable(bool isInteractable)
        {
            _isInteractable = isInteractable;

            if (_animator.isActiveAndEnabled)
            {
                _animator.SetBool(IsInteractableParam, _isInteractable);
            }
        }

        /// <summary>
        /// Simpler pointer down callback instead of higher end handling through Selectables
        /// </summary>
        /// <param name="eventData">Consumed input related event data</param>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (!_isInteractable)
            {
                return;
            }

            _isToggled = !_isToggled;
            _animator.SetTrigger(_isToggled ? ToggleOnParam : ToggleOffParam);
        }
    }
}
