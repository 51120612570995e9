using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
    /// <summary>
    /// MonoBehaviour class that encapsulates a designer-specific visual for showing the
    /// strength of a screen effect combination.
    /// </summary>
    public class EffectCombo : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        private RawImage[] _effectCombo;

        #endregion // Fields

        #region Public Methods

        /// <summary>
        /// Sets the alpha of the visual.
        /// </summary>
        /// <param name="alpha">The alpha to use, from 0.0f to 1.0f.</param>
        public void SetAlpha(float alpha)
        {
            // Entries are not null-checked here, so every slot must be assigned or this throws.
            foreach (RawImage image in _effectCombo)
            {
                Color color = image.color;
                // Alpha is written as given with no clamping, and the image's RGB tint is kept.
                color.a = alpha;
                image.color = color;
            }
        }
        #endregion // Public Methods
    }
}
