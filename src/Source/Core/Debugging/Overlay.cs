/*
 * Overlay that draws a debug text line, the app version and a full-screen fade image. Initialize
 * listens for user data and, once only thanks to _initialized, for scene loads and tween
 * completion. DelayedInitialize subscribes to the two signals injected through DelayInject. A load
 * between Menus and Gameplay fades the image to black, and the following scene change fades it
 * back to clear. Tick advances the shared tween and copies its color to the image until completion
 * disables it. OnDestroy undoes the subscriptions and stops the tween.
 */
using SBM.DependencyInjection;
using SBM.Tickers;
using Source.Core.Scenes;
using Source.Core.Tweens;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Source.Core.WebServices;
using Debug = UnityEngine.Debug;
using Source.Core.Caches;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Menus.Settings;

namespace Source.Core.Debugging
{
	public sealed class Overlay : SBM.SBMBehaviour, IInitialize, IDelayedInitialize, ITickable
	{
		/// <summary>
		/// Mutable statics shared by all instances and read each time a fade starts.
		/// </summary>
		public static float HomeFadeDelay = 0.5f;
		public static float FadeToTime = 1.0f;
		public static float FadeFromTime = 1.0f;
		private const EasingTypes FadeToEase = EasingTypes.QuintIn;
		private const EasingTypes FadeFromEase = EasingTypes.CubicOut;

		[SerializeField]
		private TextMeshProUGUI _text = null;

		[SerializeField]
		private Canvas _canvas = null;

		[SerializeField]
		private TextMeshProUGUI _versionNumber = null;

		[SerializeField]
		private Image _menuFade = null;

		private IClientAPIService _clientAPIService;
		private IPlayerCache _playerCache;
		private string _aliasInfo;
		private GameplayUIState _currentUIState;
		private GameplayUIStateChangeSignal _gameplayUIStateService;
		private bool _initialized;
		/// <summary>
		/// While true, gameplay UI state changes rewrite the text at once.
		/// </summary>
		private bool _showUIState;

		private ISceneLoader _sceneLoader;
		private ITween<UnityEngine.Color> _tween;
		private ShowImmersionModeSignal _showImmersionModeSignal;
		private UserSettingsData _userSettings;

		[Inject]
		public IClientAPIService ClientAPIService
		{
			get => _clientAPIService;
			set => _clientAPIService = value;
		}


		[Inject]
		public IPlayerCache PlayerCache
		{
			get => _playerCache;
			set => _playerCache = value;
		}


		[DelayInject]
		public GameplayUIStateChangeSignal GameplayUIStateService
		{
			get => _gameplayUIStateService;
			set => _gameplayUIStateService = value;
		}


		[Inject]
		public ISceneLoader SceneLoader
		{
			private get => _sceneLoader;
			set => _sceneLoader = value;
		}


		[Inject]
		public ITween<Color> Tween
		{
			private get => _tween;
			set => _tween = value;
		}

		[DelayInject]
		private ShowImmersionModeSignal ShowImmersionModeSignal
		{
			set => _showImmersionModeSignal = value;
		}

		[Inject]
		private UserSettingsData UserSettingsData
		{
			set => _userSettings = value;
		}

		#region IInitialize methods

		public void Initialize()
		{
			_clientAPIService.UserDataReceived += OnUserDataReceived;
			if (_text != null)
			{
				_text.enabled = false;
			}

			if (_versionNumber != null)
			{
				// Initial visibility comes from the saved immersion setting; later changes arrive
				// through OnShowImmersion.
				_versionNumber.gameObject.SetActive(!_userSettings.GameplaySettingsData.ImmersionMode);
				_versionNumber.text = Application.version;
			}

			if (!_initialized)
			{
				_initialized = true;

				if (_sceneLoader != null)
				{
					_sceneLoader.SceneLoaded += OnSceneLoadStarted;
					_sceneLoader.SceneChanged += OnSceneChanged;
				}
				else
				{
					LogError($"Scene Loader not found!");
				}

				if (_tween != null)
				{
					_tween.Complete += OnColorTweened;
				}
				else
				{
					LogError($"Color tweener not found!");
				}
			}
		}
		
		public void DelayedInitialize()
		{
			if (_gameplayUIStateService != null)
			{
				_gameplayUIStateService.Event += OnGamePlayUIStateChanged;
			}
			
			if (_showImmersionModeSignal != null)
			{
				_showImmersionModeSignal.Event += OnShowImmersion;
			}
		}

		#endregion


		#region ITickable methods

		public void Tick()
		{
			// The image follows the tween only while it runs; OnColorTweened then disables the
			// image.
			if (_tween.State == TweenState.Running)
			{
				_tween.Update();
				_menuFade.color = _tween.Value;
			}
		}

		#endregion

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_clientAPIService != null)
			{
				_clientAPIService.UserDataReceived -= OnUserDataReceived;
			}

			if (_gameplayUIStateService != null)
			{
				_gameplayUIStateService.Event -= OnGamePlayUIStateChanged;
			}

			if (_sceneLoader != null)
			{
				_sceneLoader.SceneLoaded -= OnSceneLoadStarted;
				_sceneLoader.SceneChanged -= OnSceneChanged;
			}

			if (_tween != null)
			{
				_tween.Complete -= OnColorTweened;
				_tween.Stop();
			}

			if (_showImmersionModeSignal != null)
			{
				_showImmersionModeSignal.Event -= OnShowImmersion;
			}

			_clientAPIService = null;
			_gameplayUIStateService = null;
			_sceneLoader = null;
			_tween = null;
			_showImmersionModeSignal = null;
			_userSettings = null;
		}

		private void FadeFrom(Color color, float duration)
		{
			// Starts from the given color and fades to clear, keeping the image enabled until the
			// tween completes.
			_menuFade.enabled = true;
			_menuFade.color = color;
			_tween.Start(color, UnityEngine.Color.clear, EasingTypes.CubicOut, duration);
		}

		private void FadeTo(Color color, float duration, float delay = 0)
		{
			// The delay is added to the duration: FadeTo(black, 1.0, 0.5) runs one 1.5 s tween
			// from clear to black. QuintIn easing keeps the image near clear at first.
			_menuFade.enabled = true;
			_menuFade.color = UnityEngine.Color.clear;
			_tween.Start(UnityEngine.Color.clear, color, EasingTypes.QuintIn, duration + delay);
		}

		internal void ShowAlias()
		{
			_text.text = _aliasInfo;
			_text.enabled = true;
		}

		internal void ShowGameplayUIState()
		{
			// Shows the last state received, or the enum default if no signal has arrived yet.
			_text.text = _currentUIState.ToString();
			_text.enabled = true;
			_showUIState = true;
		}

		internal void Hide()
		{
			// Disables the text and stops state updates; alias or state text stays stored.
			_text.enabled = false;
			_showUIState = false;
		}

		public void ShowText(string text)
		{
			_text.text = text;
			_text.enabled = true;
		}

		private void OnColorTweened()
		{
			_menuFade.enabled = false;
		}

		private void OnGamePlayUIStateChanged(GameplayUIState state)
		{
			_currentUIState = state;
			// The state is always recorded, so ShowGameplayUIState can show the latest one.
			if (_showUIState)
			{
				_text.text = _currentUIState.ToString();
			}
		}

		private void OnUserDataReceived()
		{
			if (_playerCache.UserData != null)
			{
				// Stored as "<alias> UserID:<id>" and displayed only when ShowAlias is called.
				_aliasInfo = _playerCache.UserData.Profile.Alias + " UserID:" + _playerCache.UserData.Profile.UserID;
			}
			else
			{
				LogError($"User data is null!");
			}
		}

		private void OnShowImmersion(bool immersionMode)
		{
			_versionNumber.gameObject.SetActive(!immersionMode);
		}

		private void OnSceneLoadStarted(string oldScene, string newScene)
		{
			// Only loads between Menus and Gameplay fade. Leaving Menus fades over FadeToTime plus
			// HomeFadeDelay (1.5 s with the defaults), and leaving Gameplay fades over FadeToTime
			// (1.0 s).
			if (((oldScene == SceneNames.Menus && newScene == SceneNames.Gameplay)
			     || (oldScene == SceneNames.Gameplay && newScene == SceneNames.Menus)))
			{
				if (oldScene == SceneNames.Menus)
				{
					FadeTo(UnityEngine.Color.black, FadeToTime, HomeFadeDelay);
				}
				else
				{
					FadeTo(UnityEngine.Color.black, FadeToTime);
				}
			}
		}

		private void OnSceneChanged(string oldScene, string newScene)
		{
			// The same Menus and Gameplay test as OnSceneLoadStarted selects which scene changes
			// fade back from black.
			if (((oldScene == SceneNames.Menus && newScene == SceneNames.Gameplay)
			     || (oldScene == SceneNames.Gameplay && newScene == SceneNames.Menus)))
			{
				FadeFrom(UnityEngine.Color.black, FadeFromTime);
			}
		}
	}
}
