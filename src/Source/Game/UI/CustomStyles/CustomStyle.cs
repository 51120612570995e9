/*
 * ScriptableObject asset describing one text style: a display name, a numeric ID and a nested
 * CustomStyleFont of TextMeshPro settings. Name, ID and font are saved with the asset, but
 * TemporaryName is not.
 */
using UnityEngine;

namespace Source.Game.UI.CustomStyles
{
    /// <summary>
    /// ScriptableObject that holds a Custom Style.
    /// </summary>
    [System.Serializable]
    public sealed class CustomStyle : ScriptableObject
    {
        #region Fields

        /// <summary>
        /// A private field without SerializeField is not saved by Unity, so this value lives only
        /// in memory until the asset reloads.
        /// </summary>
        private string _temporaryName;

        [SerializeField]
        private CustomStyleFont _font;

        [SerializeField]
        private string _name;

        [SerializeField]
        private int _id;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Returns the nested object by reference, so edits made through Font change this style's
        /// own font settings.
        /// </summary>
        public CustomStyleFont Font => _font;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string TemporaryName
        {
            get
            {
                return _temporaryName;
            }
            set
            {
                _temporaryName = value;
            }
        }

        public int ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        #endregion // Properties
    }
}
