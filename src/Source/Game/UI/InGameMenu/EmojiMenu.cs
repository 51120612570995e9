/*
 * Shows a panel of six emoji buttons. A press on any button sends a fixed message through the
 * injected chat signal and then hides the panel. The container sets the signal through the
 * property, and Initialize then subscribes to each assigned button, logging any that is missing.
 * OnDestroy undoes those subscriptions and drops the signal. Visibility is the CanvasGroup's
 * alpha, which the in-game menu controller reads through Visible and toggles through Display.
 */
using Source.Core.ZalbenexClientService;
using SBM.DependencyInjection;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.InGameMenu
{
	public sealed class EmojiMenu : SBM.SBMBehaviour, IDisplayable, IInitialize
	{
		/// <summary>
		/// Each constant is the whole chat message its button sends: a rich-text sprite tag naming
		/// the emoji, not plain text.
		/// </summary>
		private const string HappyFace = "<sprite name=\"EmojiThumbsUp\">";
		private const string LoveFace = "<sprite name=\"EmojiLove\">";
		private const string LaughingFace = "<sprite name=\"EmojiLaugh\">";
		private const string WowFace = "<sprite name=\"EmojiWow\">";
		private const string SadFace = "<sprite name=\"EmojiSad\">";
		private const string AngryFace = "<sprite name=\"EmojiAngry\">";
        
		private SendChatMessageSignal _sendChatMessageSignal;
        
		[SerializeField]
		private PressedButton _happyFaceButton;
		[SerializeField]
		private PressedButton _loveFaceButton;
		[SerializeField]
		private PressedButton _laughingFaceButton;
		[SerializeField]
		private PressedButton _wowFaceButton;
		[SerializeField]
		private PressedButton _sadFaceButton;
		[SerializeField]
		private PressedButton _angryFaceButton;

		[SerializeField]
		private CanvasGroup _canvasGroup;

		/// <summary>
		/// Any alpha above zero counts as visible. Without a CanvasGroup this always reports
		/// hidden, and Display then does nothing.
		/// </summary>
		public bool Visible => _canvasGroup != null && _canvasGroup.alpha > 0;

		/// <summary>
		/// Set by the container. Initialize only logs when it is missing, so in that case presses
		/// just hide the panel.
		/// </summary>
		[Inject]
		public SendChatMessageSignal SendChatMessageSignal
		{
			get => _sendChatMessageSignal;
			set => _sendChatMessageSignal = value;
		}

		/// <summary>
		/// The buttons are wired here rather than in Awake, so presses do nothing until this has
		/// run. A missing button is logged and skipped so the other buttons still work.
		/// </summary>
		public void Initialize()
		{
			if (_sendChatMessageSignal == null)
			{
				_logger.Log("_sendChatMessageSignal not injected!");
			}

			if (_happyFaceButton != null)
			{
				_happyFaceButton.PointerDown += OnHappyFace;
			}
			else
			{
				_logger.Log("_happyFaceButton not set!");
			}
			
			if (_loveFaceButton != null)
			{
				_loveFaceButton.PointerDown += OnLoveFace;
			}
			else
			{
				_logger.Log("_loveFaceButton not set!");
			}
			
			if (_laughingFaceButton != null)
			{
				_laughingFaceButton.PointerDown += OnLaughingFace;
			}
			else
			{
				_logger.Log("_laughingFaceButton not set!");
			}
			
			if (_wowFaceButton != null)
			{
				_wowFaceButton.PointerDown += OnWowFace;
			}
			else
			{
				_logger.Log("_wowFaceButton not set!");
			}
			
			if (_sadFaceButton != null)
			{
				_sadFaceButton.PointerDown += OnSadFace;
			}
			else
			{
				_logger.Log("_sadFaceButton not set!");
			}
			
			if (_angryFaceButton != null)
			{
				_angryFaceButton.PointerDown += OnAngryFace;
			}
			else
			{
				_logger.Log("_angryFaceButton not set!");
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_happyFaceButton != null)
			{
				_happyFaceButton.PointerDown -= OnHappyFace;
			}
			
			if (_loveFaceButton != null)
			{
				_loveFaceButton.PointerDown -= OnLoveFace;
			}
			
			if (_laughingFaceButton != null)
			{
				_laughingFaceButton.PointerDown -= OnLaughingFace;
			}
			
			if (_wowFaceButton != null)
			{
				_wowFaceButton.PointerDown -= OnWowFace;
			}
			
			if (_sadFaceButton != null)
			{
				_sadFaceButton.PointerDown -= OnSadFace;
			}
			
			if (_angryFaceButton != null)
			{
				_angryFaceButton.PointerDown -= OnAngryFace;
			}
			
			// Once the signal is cleared, any later Send only hides the panel.
			_sendChatMessageSignal = null;
		}

		public void Display(bool show = true)
		{
			if (_canvasGroup != null)
			{
				_canvasGroup.Display(show);
			}
		}

		private void OnAngryFace()
		{
			Send(AngryFace);
		}

		private void OnSadFace()
		{
			Send(SadFace);
		}

		private void OnWowFace()
		{
			Send(WowFace);
		}

		private void OnLaughingFace()
		{
			Send(LaughingFace);
		}

		private void OnLoveFace()
		{
			Send(LoveFace);
		}

		private void OnHappyFace()
		{
			Send(HappyFace);
		}
		
		/// <summary>
		/// The panel is hidden after every press, even when no signal is set, so each opening of
		/// the panel sends at most one emoji before it closes.
		/// </summary>
		private void Send(string message)
		{
			if (_sendChatMessageSignal != null)
			{
				_sendChatMessageSignal.Fire(message);
			}
			Display(false);
		}
	}
}
