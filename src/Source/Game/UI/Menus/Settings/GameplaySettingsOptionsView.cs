using System;
using System.Collections.Generic;
using SBM;
using SBM.DependencyInjection;
using Source.Core.Audio;
using Source.Core.GenericSignals;
using SceneNames = Source.Core.Scenes.SceneNames;
using Source.Core.Util;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Game.Objects;
using Source.Game.Objects.Pawns.View;
using Source.Game.UI.Chat;
using Source.Game.UI.Gameplay.DamageNumbers;
using Source.Game.UI.Gameplay.HUD;
using Source.Game.UI.Menus.CustomGames;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Settings
{
    internal sealed class GameplaySettingsOptionsView :
        SBMBehaviour,
        IInitialize,
        IDisposable
    {
        private const int OnValue = 1;
        private const int OffValue = 0;

        private static readonly List<string> ToggleValues = new List<string>
        {
            "OFF",
            "ON"
        };

        private UserSettingsData _userSettings;
        private bool _inMenus;
        private ShowAliasSignal _showAliasSignal;
        private ShowDamageNumberSignal _showDamageNumberSignal;
        private ShowHUDSignal _showHUDSignal;
        private ShowGoreSignal _showGoreSignal;
        private ShowImmersionModeSignal _showImmersionModeSignal;
        private ResolutionChangedSignal _resolutionChangedSignal;
        private static readonly List<string> FullScreen = new List<string>
        {
            "FullScreen Window",
            "Maximized Window",
            "Windowed"
        };
        private FrameRateChangedSignal _frameRateChangedSignal;
        private ShowPlayerChatMessageSignal _showPlayerChatMessageSignal;
        private static List<string> DefaultFPSValues = new List<string>{"30","40","50","60 (DEFAULT)","90","120","UNCAPPED"};
        private int _pendingResolutionIndex;
        private SaveUserSettingsSignal _saveUserSettingsSignal;

        [SerializeField]
        private IteratingListView _playerNames;

        [SerializeField]
        private IteratingListView _damageNumbers;

        [SerializeField]
        private IteratingListView _showHUD;

        [SerializeField]
        private IteratingListView _showCrosshair;

        [SerializeField]
        private IteratingListView _showGore;

        [SerializeField]
        private IteratingListView _showChat;

        [SerializeField]
        private IteratingListView _fullScreen;

        [SerializeField]
        private IteratingListView _fps;

        [SerializeField]
        private IteratingListView _vsync;

        [SerializeField]
        private IteratingListView _immersionMode;

        [SerializeField]
        private AudioEvent _selectAudioEvent;

        [SerializeField]
        private TMP_Dropdown _resolutionDropdown;

        [SerializeField]
        private PressedButton _resolutionApply;

        [Inject]
        private UserSettingsData UserSettingsData
        {
            set { _userSettings = value; }
        }

        [DelayInject]
        private ShowAliasSignal ShowAliasSignal
        {
            set { _showAliasSignal = value; }
        }

        [DelayInject]
        private ShowDamageNumberSignal ShowDamageNumberSignal
        {
            set { _showDamageNumberSignal = value; }
        }

        [DelayInject]
        private ShowHUDSignal ShowHUDSignal
        {
            set { _showHUDSignal = value; }
        }

        [DelayInject]
        private ShowGoreSignal ShowGoreSignal
        {
            set { _showGoreSignal = value; }
        }

        [DelayInject]
        private ShowImmersionModeSignal GetShowImmersionModeSignal
        {
            set { _showImmersionModeSignal = value; }
        }

        [Inject]
        private ResolutionChangedSignal ResolutionChangedSignal
        {
            set { _resolutionChangedSignal = value; }
        }

        [Inject]
        private FrameRateChangedSignal FrameRateChangedSignal
        {
            set { _frameRateChangedSignal = value; }
        }

        [Inject]
        private ShowPlayerChatMessageSignal ShowPlayerChatMessageSignal
        {
            set { _showPlayerChatMessageSignal = value; }
        }

        [DelayInject]
        private IAudioService AudioService { get; set; }

        [Inject]
        private SaveUserSettingsSignal SaveUserSettingsSignal
        {
            set { _saveUserSettingsSignal = value; }
        }

        [Inject]
        private MouseCursor MouseCursor { get; set; }

        public void Initialize()
        {
            Resolution[] resolutions = Screen.resolutions;
            var resolutionsCount = resolutions.Length;

            if (_userSettings.GameplaySettingsData.Resolutions == null)
            {
                _userSettings.GameplaySettingsData.ResolutionIndex = resolutionsCount - 1;
            }

            _userSettings.GameplaySettingsData.Resolutions = new ResolutionData[resolutionsCount];
            var list = new List<string>();
            for (var index = 0; index < resolutionsCount; index++)
            {
                Resolution resolution = resolutions[index];
                var entry = new ResolutionData(resolution);
                _userSettings.GameplaySettingsData.Resolutions[index] = entry;
                list.Add(entry.ToString());
            }
            //add an extra none option to mimic hyper tread dropdown
            list.Add(string.Empty);

            if (_userSettings.GameplaySettingsData.ResolutionIndex >= resolutionsCount)
            {
                _userSettings.GameplaySettingsData.ResolutionIndex = resolutionsCount - 1;
            }

            GameplaySettingsData settings = _userSettings.GameplaySettingsData;

            int fullScreenModeIndex = (int)settings.FullScreenMode - 1;
            fullScreenModeIndex = Mathf.Clamp(fullScreenModeIndex, (int)FullScreenMode.FullScreenWindow - 1, (int)FullScreenMode.Windowed - 1);

            _inMenus = SceneManager.GetActiveScene().name == SceneNames.Menus;

            _playerNames.Init(OnPlayerNamesChanged, settings.PlayerNames ? OnValue : OffValue, ToggleValues);
            _damageNumbers.Init(OnDamageNumbersChanged, settings.DamageNumbers ? OnValue : OffValue, ToggleValues);
            _showHUD.Init(OnShowHUDChanged, settings.ShowHUD ? OnValue : OffValue, ToggleValues);
            _showCrosshair.Init(OnShowCrossHairChanged, settings.ShowCrosshair ? OnValue : OffValue, ToggleValues);
            _showGore.Init(OnShowGoreChanged, settings.ShowGore ? OnValue : OffValue, ToggleValues);
            _vsync.Init(OnVSync, settings.VSync ? OnValue : OffValue, ToggleValues);
            _immersionMode.Init(OnImmersionMode, settings.ImmersionMode ? OnValue : OffValue, ToggleValues);
            var fps = GetFPSValueIndex();
            _fps.Init(OnFPSChanged, fps, DefaultFPSValues);

            //We only want to be able to change FullScreen and Resolution on PC
            if (PlatformUtility.GetAuthenticationPlatform() == AuthenticationType.Computer)
            {
                _fullScreen.Init(OnFullScreenChanged, fullScreenModeIndex, FullScreen);

                _resolutionDropdown.AddOptions(list);

                _pendingResolutionIndex = _userSettings.GameplaySettingsData.ResolutionIndex;
                _resolutionDropdown.value = _userSettings.GameplaySettingsData.ResolutionIndex;
                _resolutionDropdown.onValueChanged.AddListener(OnResolutionChanged);

                _resolutionApply.interactable = false;
                _resolutionApply.ButtonPressed += OnResolutionApplyPressed;
            }

            _showChat.Init(OnChatChanged, settings.Chat ? OnValue : OffValue, ToggleValues);
        }

        public void Dispose()
        {
            _resolutionDropdown.onValueChanged.RemoveListener(OnResolutionChanged);
            _resolutionApply.ButtonPressed -= OnResolutionApplyPressed;
            _userSettings = null;
            _showAliasSignal = null;
            _showDamageNumberSignal = null;
            _showHUDSignal = null;
            _showGoreSignal = null;
            _showImmersionModeSignal = null;
            _frameRateChangedSignal = null;
            _showPlayerChatMessageSignal = null;
        }

        private int GetFPSValueIndex()
        {
            int value = 0;

            switch (_userSettings.GameplaySettingsData.FPS)
            {
                case 30:
                    value = 0;
                    break;
                case 40:
                    value = 1;
                    break;
                case 50:
                    value = 2;
                    break;
                case 60:
                    value = 3;
                    break;
                case 90:
                    value = 4;
                    break;
                case 120:
                    value = 5;
                    break;
                case 999:
                    value = 6;
                    break;
                default:
                    _logger.LogError("Unable to find FPS for value: {0}", _userSettings.GameplaySettingsData.FPS);
                    break;
            }

            return value;
        }

        private void OnPlayerNamesChanged(int value)
        {
            _userSettings.GameplaySettingsData.PlayerNames = value == OnValue;
            if (!_inMenus)
            {
                _showAliasSignal?.Fire(_userSettings.GameplaySettingsData.PlayerNames);
            }
            AudioService?.Play(_selectAudioEvent);
        }

        private void OnDamageNumbersChanged(int value)
        {
            _userSettings.GameplaySettingsData.DamageNumbers = value == OnValue;
            if(!_inMenus)
            {
                _showDamageNumberSignal?.Fire(_userSettings.GameplaySettingsData.DamageNumbers);
            }
            AudioService?.Play(_selectAudioEvent);
        }

        private void OnShowHUDChanged(int value)
        {
            _userSettings.GameplaySettingsData.ShowHUD = value == OnValue;
            if(!_inMenus)
            {
                _showHUDSignal?.Fire(_userSettings.GameplaySettingsData.ShowHUD);
            }
            AudioService?.Play(_selectAudioEvent);
        }

        private void OnShowCrossHairChanged(int value)
        {
            _userSettings.GameplaySettingsData.ShowCrosshair = value == OnValue;
            AudioService?.Play(_selectAudioEvent);
        }

        private void OnShowGoreChanged(int value)
        {
            _userSettings.GameplaySettingsData.ShowGore = value == OnValue;
            if(!_inMenus)
            {
                _showGoreSignal?.Fire(_userSettings.GameplaySettingsData.ShowGore);
            }
            AudioService?.Play(_selectAudioEvent);
        }

        private void OnFullScreenChanged(int value)
        {
            FullScreenMode focused = (FullScreenMode)(value + 1);
            if(focused != _userSettings.GameplaySettingsData.FullScreenMode)
            {
                _userSettings.GameplaySettingsData.FullScreenMode = focused;

                ResolutionData[] resolutions = _userSettings.GameplaySettingsData.Resolutions;
                ResolutionData resolution = _userSettings.GameplaySettingsData.Resolutions[_userSettings.GameplaySettingsData.ResolutionIndex];
#if !UNITY_WEBGL
                Screen.SetResolution(resolution.Width, resolution.Height, _userSettings.GameplaySettingsData.FullScreenMode, resolution.RefreshRate);
#endif

                AudioService?.Play(_selectAudioEvent);

                MouseCursor.ResetMouseCursor();
            }
        }

        private void OnResolutionChanged(int value)
        {
            if (value != _userSettings.GameplaySettingsData.ResolutionIndex && value < _userSettings.GameplaySettingsData.Resolutions.Length)
            {
                _pendingResolutionIndex = value;
                _resolutionApply.interactable = _pendingResolutionIndex != _userSettings.GameplaySettingsData.ResolutionIndex;

                AudioService?.Play(_selectAudioEvent);

                MouseCursor.ResetMouseCursor();
            }
        }

        private void OnResolutionApplyPressed(PressedButton button)
        {
            if (_userSettings.GameplaySettingsData.ResolutionIndex != _pendingResolutionIndex)
            {
                _userSettings.GameplaySettingsData.ResolutionIndex = _pendingResolutionIndex;
                ResolutionData resolution = _userSettings.GameplaySettingsData.Resolutions[_userSettings.GameplaySettingsData.ResolutionIndex];
#if !UNITY_WEBGL
                Screen.SetResolution(resolution.Width, resolution.Height, _userSettings.GameplaySettingsData.FullScreenMode, resolution.RefreshRate);
#endif

                AudioService?.Play(_selectAudioEvent);

                _resolutionApply.interactable = false;
                _saveUserSettingsSignal.Fire();

                MouseCursor.ResetMouseCursor();
            }
        }

        private void OnVSync(int value)
        {
            _userSettings.GameplaySettingsData.VSync = value == OnValue;
            QualitySettings.vSyncCount = value;

            AudioService?.Play(_selectAudioEvent);
        }

        private void OnImmersionMode(int value)
        {
            _userSettings.GameplaySettingsData.ImmersionMode = value == OnValue;
            _showImmersionModeSignal?.Fire(_userSettings.GameplaySettingsData.ImmersionMode);
            AudioService?.Play(_selectAudioEvent);
        }

        private void OnFPSChanged(int value)
        {
            string changedValue = DefaultFPSValues[value];
            string[] split = changedValue.Split(' ');
            if (!int.TryParse(split[0], out int frameRate))
            {
                frameRate = 999;
            }

            _userSettings.GameplaySettingsData.FPS = frameRate;
            Application.targetFrameRate = _userSettings.GameplaySettingsData.FPS;
            _frameRateChangedSignal.Fire(_userSettings.GameplaySettingsData.FPS);
            AudioService?.Play(_selectAudioEvent);
        }

        private void OnChatChanged(int value)
        {
            _userSettings.GameplaySettingsData.Chat = value == OnValue;
            _showPlayerChatMessageSignal.Fire(_userSettings.GameplaySettingsData.Chat);
            AudioService?.Play(_selectAudioEvent);
        }
    }
}
