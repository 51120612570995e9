/*
 * Serializable bundle of TextMeshPro text settings that a CustomStyle asset embeds: font asset,
 * color, alignment, point size, auto-size flag and bounds, overflow mode and four spacing values.
 * Each property only reads or writes its backing field. The class holds data and applies nothing
 * to a text component by itself.
 */
using UnityEngine;

using TMPro;

namespace Source.Game.UI.CustomStyles
{
    /// <summary>
    /// Class that encapsulates a groop of fint components.
    /// </summary>
    [System.Serializable]
    public sealed class CustomStyleFont
    {
        #region Fields

        [SerializeField]
        private TMP_FontAsset _fontAsset;

        /// <summary>
        /// A Color field defaults to (0,0,0,0), fully transparent black, until a value is set in
        /// the inspector or code.
        /// </summary>
        [SerializeField]
        private Color _color;

        [SerializeField]
        private TextAlignmentOptions _alignmentOptions;

        [SerializeField]
        private float _pointSize;

        /// <summary>
        /// Only a flag. Nothing here chooses between PointSize and the auto-size bounds below.
        /// </summary>
        [SerializeField]
        private bool _autoSize;

        /// <summary>
        /// The bounds are whole numbers, and no check keeps AutoSizeMin at or below AutoSizeMax. A
        /// new instance has both at 0.
        /// </summary>
        [SerializeField]
        private int _autoSizeMin;

        [SerializeField]
        private int _autoSizeMax;

        [SerializeField]
        private TextOverflowModes _overFlow;

        /// <summary>
        /// The four spacing floats have no range check, so negative values pass through unchanged.
        /// </summary>
        [SerializeField]
        private float _characterSpacing;

        [SerializeField]
        private float _wordSpacing;

        [SerializeField]
        private float _lineSpacing;

        [SerializeField]
        private float _paragraphSpacing;

        #endregion // Fields

        #region Public Properties

        /// <summary>
        /// Setters write straight to the serialized fields with no validation and no change
        /// notification.
        /// </summary>
        public TMP_FontAsset FontAsset
        {
            get
            {
                return _fontAsset;
            }
            set
            {
                _fontAsset = value;
            }
        }

        public Color Color {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
            }
        }

        public TextAlignmentOptions AlignmentOptions
        {
            get
            {
                return _alignmentOptions;
            }
            set
            {
               _alignmentOptions = value;
            }
        }

        public float PointSize
        {
            get
            {
                return _pointSize;
            }
            set
            {
                _pointSize = value;
            }
        }

        public bool AutoSize
        {
            get
            {
                return _autoSize;
            }
            set
            {
                _autoSize = value;
            }
        }

        public int AutoSizeMin
        {
            get
            {
                return _autoSizeMin;
            }
            set
            {
                _autoSizeMin = value;
            }
        }

        public int AutoSizeMax
        {
            get
            {
                return _autoSizeMax;
            }
            set
            {
                _autoSizeMax = value;
            }
        }

        public TextOverflowModes OverFlow
        {
            get
            {
                return _overFlow;
            }
            set
            {
                _overFlow = value;
            }
        }

        public float CharacterSpacing
        {
            get
            {
                return _characterSpacing;
            }
            set
            {
                _characterSpacing = value;
            }
        }

        public float WordSpacing
        {
            get
            {
                return _wordSpacing;
            }
            set
            {
                _wordSpacing = value;
            }
        }

        public float LineSpacing
        {
            get
            {
                return _lineSpacing;
            }
            set
            {
                _lineSpacing = value;
            }
        }

        public float ParagraphSpacing
        {
            get
            {
                return _paragraphSpacing;
            }
            set
            {
                _paragraphSpacing = value;
            }
        }
        #endregion // Public Properties
    }
}
