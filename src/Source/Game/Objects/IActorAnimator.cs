using System;

namespace Source.Game.Objects
{
    /// <summary>
    /// Interface for displaying the 3D models animations of a pawn
    /// </summary>
    public interface IActorAnimator : IDisposable
    {
        /// <summary>
        /// Pauses the current animation playing on the pawn
        /// </summary>
        void PauseAnimation();

        /// <summary>
        ///  Fires the shooting animation on the pawn
        /// </summary>
        void ShotFired();

        /// <summary>
        /// Toggles the display of the pawn
        /// </summary>
        void ToggleAnimator(bool enabled);
    }
}
