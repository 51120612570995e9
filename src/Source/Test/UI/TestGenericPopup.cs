/*
 * When initialized with _showPopup ticked, shows a message box built from the inspector fields. It
 * passes ShowPopup as both the confirm and the cancel callback, so pressing either button reopens
 * the same popup.
 */
using Source.Core.Overlays;
using UnityEngine;
using SBM;
using SBM.DependencyInjection;

namespace Source.Test.UI
{
    public sealed class TestGenericPopup : SBMBehaviour, IInitialize
    {
        [SerializeField]
        private bool _showPopup;

        [SerializeField]
        private MessageBoxType _messageBoxType;

        [SerializeField]
        private string _title;

        [SerializeField, TextArea]
        private string _description;

        [SerializeField]
        private string _confirmText;

        [SerializeField]
        private string _cancelText;

        private IMessageBox _messageBox;

        [Inject]
        private IMessageBox MessageBox
        {
            set { _messageBox = value; }
        }

        /// <summary>
        /// Called through IInitialize; the message box must already be injected.
        /// </summary>
        public void Initialize()
        {
            if(_showPopup)
            {
                ShowPopup();
            }
        }

        private void ShowPopup()
        {
            _messageBox.Show(_title, _description, _messageBoxType, _confirmText, _cancelText, ShowPopup, ShowPopup);
        }
    }
}
