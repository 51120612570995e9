/*
 * Shows the in-game scoreboard, chat and emoji buttons, and turns their pointer-down presses into
 * the view's own events for listeners to subscribe to. Initialize hooks each button and registers
 * for the immersion signal, and OnDestroy undoes the same hooks, so both must see the same button
 * references. The desktop flag hides all three buttons and keeps immersion mode off, and SetChat
 * can hide the chat and emoji buttons later. Visible reads the canvas group's alpha, and Display
 * passes the show flag on to the canvas group.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Core.Util;
using Source.Game.UI.Menus.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.InGameMenu
{
	public sealed class InGameMenuView : SBMBehaviour, IInGameMenuView, IInitialize, IDisplayable
	{
		private ShowImmersionModeSignal _showImmersionSignal = null;
		private bool _immersionMode = false;
		private bool _isDesktop = false;

		[SerializeField]
		private PressedButton _scoreboardButton = null;
		[SerializeField]
		private PressedButton _chatButton = null;
		[SerializeField]
		private PressedButton _emojiButton = null;
		[SerializeField]
		private CanvasGroup _canvasGroup = null;

		public event UIPressedButtonHandler ChatButtonPressed;
		public event UIPressedButtonHandler EmojiButtonPressed;
		public event UIPressedButtonHandler ScoreboardButtonPressed;

		[Inject]
		private ShowImmersionModeSignal ShowImmersionModeSignal { set { _showImmersionSignal = value; } }
		/// <summary>
		/// True only when a canvas group is assigned and its alpha is above zero, so a missing
		/// group reads as hidden.
		/// </summary>
		public bool Visible { get { return _canvasGroup != null && _canvasGroup.alpha > 0.0f; } }

		public void Initialize()
		{
			_immersionMode = false;

			if (_scoreboardButton != null)
			{
				// On desktop the button is hidden but still subscribed, so making it active later
				// needs no re-hooking.
				_scoreboardButton.gameObject.SetActive(!_isDesktop);
				_scoreboardButton.PointerDown += OnScoreboardButtonPressed;
			}
			else
			{
				LogError("Scoreboard button reference not set! GameObject: {0}", name);
			}

			if (_chatButton != null)
			{
				_chatButton.gameObject.SetActive(!_isDesktop);
				_chatButton.PointerDown += OnChatButtonPressed;
			}
			else
			{
				LogError("Chat button reference not set! GameObject: {0}", name);
			}

			if (_emojiButton != null)
			{
				_emojiButton.gameObject.SetActive(!_isDesktop);
				_emojiButton.PointerDown += OnEmojiButtonPressed;
			}
			else
			{
				LogError("Emoji button reference not set! GameObject: {0}", name);
			}

			// Registration is optional; without the signal, OnShowImmesionMode is never called and
			// the buttons are never made immersive.
			if (_showImmersionSignal != null)
			{
				_showImmersionSignal.Register(OnShowImmesionMode);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_scoreboardButton != null)
			{
				_scoreboardButton.PointerDown -= OnScoreboardButtonPressed;
			}

			if (_chatButton != null)
			{
				_chatButton.PointerDown -= OnChatButtonPressed;
			}
			
			if (_emojiButton != null)
			{
				_emojiButton.PointerDown -= OnEmojiButtonPressed;
			}

			if (_showImmersionSignal != null)
			{
				_showImmersionSignal.UnRegister(OnShowImmesionMode);
			}

			// Cleared after unregistering, so a repeated OnDestroy skips the signal.
			_showImmersionSignal = null;
		}

		public void Display(bool show = true)
		{
			if (_canvasGroup != null)
			{
				_canvasGroup.Display(show);
			}
		}

		public void SetChat(bool enabled)
		{
			if (_chatButton != null)
			{
				// The chat and emoji buttons follow the same rule, and desktop always wins:
				// enabled=true with _isDesktop=true leaves both inactive.
				_chatButton.gameObject.SetActive(enabled && !_isDesktop);
			}

			if(_emojiButton != null)
            {
				_emojiButton.gameObject.SetActive(enabled && !_isDesktop);
			}
		}

		private void OnEmojiButtonPressed()
		{
			// The null check keeps a press with no subscribers from throwing; the other two
			// handlers use the same guard.
			if (EmojiButtonPressed != null)
			{
				EmojiButtonPressed();
			}
		}

		private void OnChatButtonPressed()
		{
			if (ChatButtonPressed != null)
			{
				ChatButtonPressed();
			}
		}

		private void OnScoreboardButtonPressed()
		{
			if (ScoreboardButtonPressed != null)
			{
				ScoreboardButtonPressed();
			}
		}

		private void OnShowImmesionMode(bool show)
		{
			// Immersion is forced off on desktop. For example, show=true with _isDesktop=true
			// stores false, and all three buttons are made non-immersive.
			_immersionMode = show && !_isDesktop;
			_scoreboardButton.MakeImmersive(_immersionMode);
			_chatButton.MakeImmersive(_immersionMode);
			_emojiButton.MakeImmersive(_immersionMode);
		}
	}
}
