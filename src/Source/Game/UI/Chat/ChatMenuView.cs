/*
 * Runs a chat panel. It places entry transforms under a content container, shows or hides the
 * panel while sliding the history rectangle between two vertical offsets, and manages a text
 * input. Awake checks the serialized references, subscribes OnEndEdit to the input field and
 * starts the panel hidden through Display(false). OnDestroy removes that subscription. Any end of
 * editing is reported to listeners as the CloseButton event. GetChatMessage reads the typed text,
 * and ShowInput(true) clears it.
 */
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Signals;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Source.Game.UI.Chat
{
	public sealed class ChatMenuView : SBMBehaviour, IChatMenuView, IDisplayable
	{
		/// <summary>
		/// Display puts the history rectangle's anchored y at -8 while the panel is hidden and at
		/// -160 (the const below) while it is shown.
		/// </summary>
		private static readonly float ClosedChatOffset = -8f;
		private const float ExpandedChatOffset = -160f;

		private bool _visible;

        [SerializeField]
        private CanvasGroup      _chatMenu            = null;
        [SerializeField]
        private RectTransform    _content             = null;
        [SerializeField]
        private TMP_InputField   _inputField          = null;
        [SerializeField]
        private RectTransform    _chatHistoryTranform = null;
        [SerializeField]
        private Canvas           _canvas              = null;

		public event UIPressedButtonHandler CloseButton;

		public bool Visible
		{
			get { return _visible; }
		}

		protected override void Awake()
		{
			base.Awake();

            if (_content == null)
            {
                LogError("Content reference not set! GameObject: {0}", name);
            }

            if (_chatMenu == null)
            {
                LogError("Chat menu reference not set! GameObject: {0}", name);
            }

            if (_inputField != null)
            {
                _inputField.shouldHideMobileInput = true;
                // Any end of editing raises CloseButton, so listeners learn about it without
                // polling the field.
                _inputField.onEndEdit.AddListener(OnEndEdit);
            }
            else
            {
                LogError("Input field reference not set! GameObject: {0}", name);
            }

            if (_chatHistoryTranform == null)
            {
                LogError("Chat history transform reference not set! GameObject: {0}", name);
            }

			// Starting hidden also puts the history at the closed offset before the first frame.
			Display(false);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

            if (_inputField != null)
            {
                _inputField.onEndEdit.RemoveListener(OnEndEdit);
            }
		}

		public void Add(ChatEntry entry)
		{
            if (entry != null && entry.Transform != null)
            {
                var container = entry.Transform;

                // Passing false keeps local values rather than the world pose, and the three
                // resets below then normalise the entry regardless of where it came from.
                container.SetParent(_content, false);
                // As first sibling, the newest entry leads the content's child order.
                container.SetAsFirstSibling();
                container.localPosition = Vector3.zero;
                container.localRotation = Quaternion.identity;
                container.localScale    = Vector3.one;

                // The layout is rebuilt now so sizes include the new child in this frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
            }
		}

		public void Display(bool show = true)
		{
			_visible = show;

            if (_chatMenu != null)
            {
                _chatMenu.Display(_visible);
            }

            if (_chatHistoryTranform != null)
            {
                var position = _chatHistoryTranform.anchoredPosition;

                // Only y of the copied vector changes, so x is kept. Display(true) gives -160 and
                // Display(false) gives -8.
                position.y = show ? ExpandedChatOffset : ClosedChatOffset;

                _chatHistoryTranform.anchoredPosition = position;
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
		}

		public void ShowInput(bool show)
		{
            if (_inputField != null)
            {
                // The field is always deactivated first, and hiding ends here.
                _inputField.DeactivateInputField();

                // Clear the old message out
                if (show)
                {
                    _inputField.text = string.Empty;
                    // After clearing, the field is focused and the caret goes to the start of the
                    // empty line.
                    _inputField.ActivateInputField();
                    _inputField.MoveToStartOfLine(false, false);
                }
            }
		}

		public string GetChatMessage()
		{
			// Returns an empty string when no input field is assigned.
			string message = string.Empty;

            if (_inputField != null)
            {
                message = _inputField.text;
            }

			return message;
		}

		public void ForceRebuildLayoutImmediate()
		{
			LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
		}

		public void ToggleVisibility(bool visible)
		{
			// This switches the whole canvas and is separate from the _visible flag and the
			// CanvasGroup used by Display.
			_canvas.enabled = visible;
		}

		private void OnCloseButtonPressed()
		{
			// The null check skips raising the event when nothing is subscribed.
			if (CloseButton != null)
			{
				CloseButton();
			}
		}

		private void OnEndEdit(string text)
		{
			OnCloseButtonPressed();
		}
    }

	/// <summary>
	/// Signal types with a bool payload that declare no members of their own.
	/// </summary>
	public sealed class HideChatMenuSignal : Signal<bool>
	{
	}

	public sealed class ShowPlayerChatMessageSignal : Signal<bool>
	{
	}
}
