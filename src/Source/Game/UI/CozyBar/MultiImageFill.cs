/*
 * Pushes one fill amount to every assigned image in a serialized list so they all display the same
 * fill level.
 */
using UnityEngine.UI;
using SBM;

namespace Source.Game.UI.CozyBar
{
    /// <summary>
    /// Sets image fill amount for multiple sprites.
    /// </summary>
    public sealed class MultiImageFill : SBMBehaviour
    {
        #region Fields

        [UnityEngine.SerializeField]
        private Image[] _images;

        #endregion // Fields

        #region Public Methods

        public void SetFill(float value)
        {
            for (int index = 0; index < _images.Length; index++)
            {
                // Unassigned slots are skipped. Image clamps the value to 0..1, so 1.5 shows full.
                if (_images[index] != null)
                {
                    _images[index].fillAmount = value;
                }
            }
        }
        #endregion // Public Methods
    }
}
