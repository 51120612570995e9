/*
 * Holds the player's saved settings (audio, gameplay, controls, remembered profiles, per-user
 * message lists, last user data, offline flag and friend count) and keeps them in step with one
 * file under the persistent data path. The constructor first builds defaults, then reads the file
 * through the storage service: on success ReadFile copies each section over the defaults and
 * upgrades older versions, otherwise the defaults are written out. Saving runs when the injected
 * save signal fires, when Save is called, and once more in Dispose, which also unsubscribes and
 * drops the services. Each save stamps the current version numbers, so the upgrade steps in
 * ReadFile apply to a given file only until it is saved again.
 */
#nullable disable

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SBM.Logging;
using Source.Core.StorageServices;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Game.InputDevices;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.UI.Menus.Settings
{
	[Serializable]
	public sealed class UserSettingsData : IDisposable
	{
		/// <summary>
		/// The same name is used for every read and write, always under
		/// LocationDirectory.PersistentDataPath.
		/// </summary>
		private const string SettingsFileName = "UserSettings.dat";

		/// <summary>
		/// Used as the FPS value of newly built gameplay settings.
		/// </summary>
		public const int InvalidFPS = 0;

		/// <summary>
		/// The injected services are marked NonSerialized so they are not part of the written
		/// settings data.
		/// </summary>
		[NonSerialized]
		private ISBMLog _logger;
		[NonSerialized]
		private IStorageService _storageService;
		[NonSerialized]
		private SaveUserSettingsSignal _saveUserSettingsSignal;
		[NonSerialized]
		private InputDeviceSettings _inputDeviceSettings;
		
		/// <summary>
		/// Defaults are assigned before the file is read, so any section the file lacks keeps its
		/// default value.
		/// </summary>
		internal UserSettingsData(ISBMLog logger, IStorageService storageService, SaveUserSettingsSignal saveUserSettingsSignal, InputDeviceSettings inputDeviceSettings)
		{
			_logger = logger;
			_storageService = storageService;
			_saveUserSettingsSignal = saveUserSettingsSignal;
			_inputDeviceSettings = inputDeviceSettings;

			AudioSettingsData = new AudioSettingsData();
			GameplaySettingsData = new GameplaySettingsData();
			RememberedProfiles = new List<ProfileSettingsData>();
			ControllerSetttings = new ControlsSettingData();
			Users = new List<IndividualUserSettingsData>();
			LastLoggedUserData = new UserData();

			//Added to prevent breaking on updates, since desktop controller input was done before the ControlsSetting data migration
			if(_inputDeviceSettings != null)
			{
				ControllerSetttings.DesktopButtons = _inputDeviceSettings.DesktopButtons;
			}
			else
			{
				_logger.LogError($"{nameof(_inputDeviceSettings)} was not injected!");
			}

			if (_storageService != null)
			{
				UserSettingsData fileSettings;
				// On success, fileSettings is used only as a data source for ReadFile; its own
				// services are not injected.
				StorageResponse storageResponse = _storageService.Read(out fileSettings, LocationDirectory.PersistentDataPath, SettingsFileName);
				
				if (storageResponse.Code == StatusCode.Success)
				{
					ReadFile(fileSettings);
				}
				else
				{
					// On any failed read, the defaults just built, including DesktopButtons from
					// the input device settings, are written so a file exists for later loads.
					storageResponse = _storageService.Write(this, LocationDirectory.PersistentDataPath, SettingsFileName);
					
					if (storageResponse.Code != StatusCode.Success)
					{
						_logger.LogError("Failed to write default settings to file! Response: {0}", storageResponse);
					}
				}
			}
			else
			{
				_logger.LogError($"{nameof(_storageService)} not found!");
			}

			if (_saveUserSettingsSignal != null)
			{
				// Each fired event saves the whole object; Dispose removes this handler.
				_saveUserSettingsSignal.Event += OnSaveUserSettingsData;
				
			}
			else
			{
				_logger.LogError($"{nameof(_saveUserSettingsSignal)} not found!");
			}
		}

		public AudioSettingsData AudioSettingsData { get; set; }

		public GameplaySettingsData GameplaySettingsData { get; set; }

		public ProfileSettingsData LoggedInProfile { get; set; }

		public List<ProfileSettingsData> RememberedProfiles { get; set; }

		public ControlsSettingData ControllerSetttings { get; set; }
	

		public List<IndividualUserSettingsData> Users { get; set; }

		public UserData LastLoggedUserData { get; set; }

		public bool OfflineMode { get; set; }

		public int FriendListCount { get; set; }
		
		/// <summary>
		/// Non-null sections from the file replace the defaults by reference, while
		/// LoggedInProfile, OfflineMode and FriendListCount are copied as read, so a null
		/// LoggedInProfile in the file stays null.
		/// </summary>
		private void ReadFile(UserSettingsData fileSettings)
		{
			if (fileSettings.AudioSettingsData != null)
			{
				AudioSettingsData = fileSettings.AudioSettingsData;
			}
			
			if (fileSettings.GameplaySettingsData != null)
			{
				GameplaySettingsData = fileSettings.GameplaySettingsData;

				//adding in to prevent breaking players that don't have the chat setting enabled
				if (GameplaySettingsData.GamePlaySettingsVersion < 1)
				{
					GameplaySettingsData.Chat = true;
				}
			}

			if (fileSettings.RememberedProfiles != null)
			{
				RememberedProfiles = fileSettings.RememberedProfiles;
			}

			LoggedInProfile = fileSettings.LoggedInProfile;

			if (fileSettings.ControllerSetttings != null)
			{
				ControllerSetttings = fileSettings.ControllerSetttings;

				// ControllerSetttings now refers to the same object, so these upgrades change the
				// live settings; a file saved at Version 1 gets MouseSensitivity 50 and Haptics
				// true, and the next save stamps Version 2.
				if (fileSettings.ControllerSetttings.Version < 2)
				{
					fileSettings.ControllerSetttings.MouseSensitivity = 50;
					fileSettings.ControllerSetttings.Haptics = true;
				}

				// A Select binding absent from the file is taken from the injected input device
				// settings.
				if (fileSettings.ControllerSetttings.DesktopButtons.Select == null)
				{
					fileSettings.ControllerSetttings.DesktopButtons.Select = _inputDeviceSettings.DesktopButtons.Select;
				}

			}

			if (fileSettings.Users != null)
			{
				Users = fileSettings.Users;
			}

			if (fileSettings.LastLoggedUserData != null)
			{
				LastLoggedUserData = fileSettings.LastLoggedUserData;
			}

			OfflineMode = fileSettings.OfflineMode;
			FriendListCount = fileSettings.FriendListCount;
		}

		/// <summary>
		/// Unsubscribing first stops the signal from starting a save while the services are being
		/// cleared; the final save's exception is logged instead of leaving Dispose.
		/// </summary>
		public void Dispose()
		{
			_saveUserSettingsSignal.Event -= OnSaveUserSettingsData;

			try
			{
				OnSaveUserSettingsData();
			}
			catch (Exception e)
			{
				_logger.LogException(e);
			}

			_storageService = null;
			_logger = null;
			_saveUserSettingsSignal = null;
			_inputDeviceSettings = null;
		}

		/// <summary>
		/// Runs the same save as the signal handler; it needs the services, so it works only before
		/// Dispose.
		/// </summary>
		public void Save()
		{
			OnSaveUserSettingsData();
		}

		/// <summary>
		/// OfflineMode is also mirrored into PlayerPrefs as 1 or 0, in addition to being written
		/// with the file.
		/// </summary>
		private void OnSaveUserSettingsData()
		{
			PlayerPrefs.SetInt("OfflineMode", OfflineMode ? 1 : 0);

			// Versions are stamped before the write so the saved file records the current
			// versions.
			GameplaySettingsData.GamePlaySettingsVersion = GameplaySettingsData.CurrentVersion;
			ControllerSetttings.Version = ControlsSettingData.CurrentVersion;

			StorageResponse storageResponse = _storageService.Write(this, LocationDirectory.PersistentDataPath, SettingsFileName);

			if (storageResponse.Code != StatusCode.Success)
			{
				_logger.LogError("Failed to write default settings to file! Response: {0}", storageResponse);
			}
			else
			{
				_logger.Log("Updated user settings.");
			}
		}
	}

	/// <summary>
	/// An ID and Token pair, used both for LoggedInProfile and for entries in RememberedProfiles.
	/// </summary>
	[Serializable]
	public sealed class ProfileSettingsData
	{
		public ProfileSettingsData() { }

		public string ID { get; set; }

		public string Token { get; set; }
	}

	/// <summary>
	/// A per-user record with an int ID; the constructor starts all three string lists empty so
	/// callers can add to them without null checks.
	/// </summary>
	[Serializable]
	public sealed class IndividualUserSettingsData
	{
		public IndividualUserSettingsData()
		{
			ReadMessages = new List<string>();
			NotifiedMessages = new List<string>();
			SeenMessages = new List<string>();
		}

		public int ID { get; set; }

		public List<string> ReadMessages { get; set; }

		public List<string> NotifiedMessages { get; set; }

		public List<string> SeenMessages { get; set; }
	}

	/// <summary>
	/// Volumes default to 100f each, and neither constructor limits their range.
	/// </summary>
	[Serializable]
	public sealed class AudioSettingsData
	{
		internal AudioSettingsData()
		{
			MusicVolume = 100f;
			SFXVolume = 100f;
			VOVolume = 100f;
		}

		internal AudioSettingsData(float music, float sfx, float vo)
		{
			MusicVolume = music;
			SFXVolume = sfx;
			VOVolume = vo;
		}

		public float MusicVolume
		{
			get;
			set;
		}

		public float SFXVolume
		{
			get;
			set;
		}

		public float VOVolume
		{
			get;
			set;
		}
	}

	/// <summary>
	/// ReadFile compares GamePlaySettingsVersion with CurrentVersion, forcing Chat on for data
	/// below 1.
	/// </summary>
	[Serializable]
	public sealed class GameplaySettingsData
	{
		public const int CurrentVersion = 1;

		public GameplaySettingsData()
		{
			PlayerNames = true;
			DamageNumbers = true;
			ShowHUD = true;
			ShowCrosshair = true;
			ShowGore = true;
			FullScreenMode = FullScreenMode.FullScreenWindow;
			Resolutions = null;
			// With Resolutions null, -1 is an index outside any array.
			ResolutionIndex = -1;
			// VSync starts on only when the authentication platform is Steam.
			VSync = PlatformUtility.GetAuthenticationPlatform() == AuthenticationType.Steam ? true : false;
			ImmersionMode = false;
			FPS = UserSettingsData.InvalidFPS;
			Chat = true; 
		}

		/// <summary>
		/// Zero on a new instance until a save stamps CurrentVersion.
		/// </summary>
		public int GamePlaySettingsVersion { get; set; }

		public bool PlayerNames { get; set; }

		public bool DamageNumbers { get; set; }

		public bool ShowHUD { get; set; }

		public bool ShowCrosshair { get; set; }

		public bool ShowGore { get; set; }

		public FullScreenMode FullScreenMode { get; set; }

		public ResolutionData[] Resolutions { get; set; }

		public int ResolutionIndex { get; set; }

		public bool VSync { get; set; }

		public bool ImmersionMode { get; internal set; }

		public int FPS { get; set; }

		public bool Chat { get; set; }
	}

	[Serializable]
	public sealed class ResolutionData
	{
		public int Width;
		public int Height;
		public int RefreshRate;

		public ResolutionData(Resolution resolution)
		{
			Width = resolution.width;
			Height = resolution.height;
			RefreshRate = resolution.refreshRate;
		}

		public override string ToString()
		{
			return $"{Width} x {Height} @{RefreshRate} Hz";
		}
	}

	/// <summary>
	/// ReadFile upgrades data whose Version is below CurrentVersion 2; DesktopButtons is not set
	/// here and is filled in by UserSettingsData.
	/// </summary>
	[Serializable]
	public sealed class ControlsSettingData
	{
		public const int CurrentVersion = 2;

		/// <summary>
		/// Equals the MouseSensitivity that ReadFile sets when upgrading old controls data.
		/// </summary>
		public const float DefaultMouseSenitivity = 50f;

		public ControlsSettingData()
		{
			AdaptiveJoystick = true;
			HideControls = false;
			RightHandedJoystick = true;
			MouseSensitivity = DefaultMouseSenitivity;
			Haptics = true;
		}

		public int Version { get; set; }

		public DesktopButtons DesktopButtons { get; set; }

		public bool AdaptiveJoystick { get; set; }

		public bool HideControls { get; set; }

		public bool RightHandedJoystick { get; set; }

		public float MouseSensitivity { get; set; }

		public bool Haptics { get; set; }
	}
}
