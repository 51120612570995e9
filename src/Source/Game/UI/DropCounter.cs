using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
    /// <summary>
    /// MonoBehaviour class that encapsulates a designer-specific drop counter.
    /// </summary>
    public class DropCounter : MonoBehaviour
    {
        #region Constants

        private const float LockedAlpha = 0.31f;
        private const float DesaturationStrength = 0.2f;

        #endregion // Constants

        #region Fields

        [SerializeField]
        private Image _glow;

        [SerializeField]
        private Image _background;

        [SerializeField]
        private TextMeshProUGUI _text;

        #endregion // Fields

        #region Public Methods

        /// <summary>
        /// Sets the owned or locked state of the weapon.
        /// </summary>
        /// <param name="owned">The weapon's Owned state.</param>
        public void SetWeaponOwnedState(bool owned)
        {
            // When not owned, glow and background drop to 0.2 alpha and text to 0.31. Only alpha
            // changes; RGB is kept.
            float alpha = owned ? 1.0f : DesaturationStrength;
            Color colorGlow;
            Color colorBg;
            Color colorText;

            // set alpha of glow
            if (_glow != null)
            {
                // Color is a struct, so it is copied, changed and assigned back. Setting
                // _glow.color.a directly does not compile.
                colorGlow = _glow.color;
                colorGlow.a = alpha;
                _glow.color = colorGlow;
            }

            // set alpha of backround
            if (_background != null)
            {
                colorBg = _background.color;
                colorBg.a = alpha;
                _background.color = colorBg;
            }

            // fade out text
            if (_text != null)
            {
                colorText = _text.color;
                colorText.a = owned ? 1.0f : LockedAlpha;
                _text.color = colorText;
            }
        }
        #endregion // Public Methods
    }
}
