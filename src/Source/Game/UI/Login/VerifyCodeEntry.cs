/*
 * One slot of a verification-code display. It shows one piece of text and raises Clicked with
 * itself on a left click. SetFocus switches a focused look on or off by tinting the text and
 * showing or hiding the stroke image.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using UnityEngine.EventSystems;

namespace Source.Game.UI.Login
{
    public sealed class VerifyCodeEntry : SBM.SBMBehaviour, IPointerClickHandler
    {
        public delegate void VerifyCodeEntryHandler(VerifyCodeEntry entry);

        [SerializeField]
        private TMP_Text _text = default;

        [SerializeField]
        private Image _stroke = default;

        public event VerifyCodeEntryHandler Clicked = default;

        public string Text
        {
            get
            {
                return _text.text;
            }
            set
            {
                _text.text = value;
            }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        #region Event Handlers

        //-------------------------------------------------------------------------------------
        public void OnPointerClick(PointerEventData eventData)
        {
            // Right and middle clicks are ignored, so only the primary button selects the entry.
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            Clicked?.Invoke(this);
        }

        #endregion Event Handlers

        public void SetFocus(bool focused)
        {
            // Focused text takes the stroke's colour so the two match. Unfocused text always goes
            // back to white, whatever colour it had before.
            _text.color = focused ? _stroke.color : Color.white;
            _stroke.gameObject.SetActive(focused);
        }
    }
}
