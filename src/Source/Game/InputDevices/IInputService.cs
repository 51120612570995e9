using System;

namespace Source.Game.InputDevices
{
    /// <summary>
    /// Defines the methods required for a key service.
    /// </summary>
    public interface IInputService
    {
        /// <summary>
        /// Occurs when an key is pressed.
        /// </summary>
        event Action<InputEventData> TouchDown;

        /// <summary>
        /// Occurs when an key is released.
        /// </summary>
        event Action<InputEventData> TouchUp;

        /// <summary>
        /// Occurs when a key is dragged.
        /// </summary>
        event Action<InputEventData> TouchDrag;

        /// <summary>
        /// Gets a value indicating whether the player is currently touching the screen (either PC or mobile)
        /// </summary>
        /// <value><c>true</c> if the player is touching the screen; otherwise, <c>false</c>.</value>
        bool IsTouching { get;}
    }
}
