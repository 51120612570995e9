using UnityEngine;
using TMPro;

using SBM;

namespace Source.Game.UI.CustomStyles
{
    /// <summary>
    /// Class that makes text componenets customizable.
    /// </summary>
    [RequireComponent(typeof(TextMeshProUGUI))]
    public sealed class CustomStyleText : SBMBehaviour
    {
        #region Fields

        /// <summary>
        /// RequireComponent makes Unity add a TextMeshProUGUI to the same GameObject. Only the
        /// style type is stored here.
        /// </summary>
        [SerializeField]
        private CustomStyleType _styleType;

        #endregion // Fields

        #region Public Properties

        /// <summary>
        /// Property that gets the current style type.
        /// </summary>
        public CustomStyleType StyleType => _styleType;

        #endregion // Public Properties
    }
}
