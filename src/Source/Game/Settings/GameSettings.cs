/*
 * ScriptableObject that bundles the game's tunable values into serialized sections for camera,
 * player, gameplay, projectiles, animation, gameplay UI, menus and particle emission rates, each
 * read through a property. CameraSettings, PlayerSettings, GameplaySettings and ProjectileSettings
 * are structs, so reading them returns a copy, while the class sections are returned by reference.
 * CameraSettings looks up a per-map value by name. EmissionRateSettings maps an amount to a
 * particle count through min-max tiers, with a fallback of 15.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.Settings
{
    public sealed class GameSettings : ScriptableObject
    {
        [SerializeField]
        private CameraSettings _cameraSettings;
        [SerializeField]
        private PlayerSettings _playerSettings;
        [SerializeField]
        private GameplaySettings _gameplaySettings;
        [SerializeField]
        private ProjectileSettings _projectileSettings;
        [SerializeField]
        private AnimationSettings _animationSettings;
        [SerializeField]
        private GameplayUISettings _gameplayUISettings;
        [SerializeField]
        private MenuSettings _menuSettings;
        [SerializeField]
        private EmissionRateSettings _emissionRateSettings;
        
        public CameraSettings CameraSettings => _cameraSettings;
        public PlayerSettings PlayerSettings => _playerSettings;
        public GameplaySettings GameplaySettings => _gameplaySettings;
        public ProjectileSettings ProjectileSettings => _projectileSettings;
        public AnimationSettings AnimationSettings => _animationSettings;
        public GameplayUISettings GameplayUISettings => _gameplayUISettings;
        public MenuSettings MenuSettings => _menuSettings;
        public EmissionRateSettings EmissionRateSettings => _emissionRateSettings;
    }

    /// <summary>
    /// Groups the armory and lobby menu sections.
    /// </summary>
    [System.Serializable]
    public class MenuSettings
    {
        [SerializeField]
        private ArmorySettings _armorySettings;
        [SerializeField]
        private LobbySettings _lobbySettings;
        
        public ArmorySettings ArmorySettings => _armorySettings;
        public LobbySettings LobbySettings => _lobbySettings;
    }

    /// <summary>
    /// The field initializers are the values a new asset starts with; values saved on an asset
    /// replace them.
    /// </summary>
    [System.Serializable]
    public class ArmorySettings
    {
        [SerializeField]
        private Color _levelLockedColor;
        
        [SerializeField]
        private float _weaponEntryCollapseSize = 170f;
        [SerializeField]
        private float _perkEntryCollapseSize = 580f;
        [SerializeField]
        private float _avatarEntryCollapseSize = 580f;
        
        /// <summary>
        /// Delay and duration pairs for each entry type, each 0.25 by default.
        /// </summary>
        [SerializeField]
        private float _weaponResetDelay = 0.25f;
        [SerializeField]
        private float _perkResetDelay = 0.25f;
        [SerializeField]
        private float _avatarResetDelay = 0.25f;
        
        [SerializeField]
        private float _weaponResetTime = 0.25f;
        [SerializeField]
        private float _perkResetTime = 0.25f;
        [SerializeField]
        private float _avatarResetTime = 0.25f;

        public float WeaponEntryCollapseSize => _weaponEntryCollapseSize;
        public float PerkEntryCollapseSize => _perkEntryCollapseSize;
        public float AvatarEntryCollapseSize => _avatarEntryCollapseSize;

        public float WeaponResetDelay => _weaponResetDelay;
        public float PerkResetDelay => _perkResetDelay;
        public float AvatarResetDelay => _avatarResetDelay;

        public float WeaponResetTime => _weaponResetTime;
        public float PerkResetTime => _perkResetTime;
        public float AvatarResetTime => _avatarResetTime;

        public Color LevelLockedColor => _levelLockedColor;
    }

    [System.Serializable]
    public class LobbySettings
    {
        [SerializeField]
        private UI.Menus.HRListPlacement _placement;

        public UI.Menus.HRListPlacement Placement => _placement;
    }
    
    [System.Serializable]
    public struct ProjectileSettings
    {
        [SerializeField]
        private float _twistModifier;
        [SerializeField]
        private float _rotations;
        [SerializeField]
        private float _bounceRestitution;

        public float TwistModifier => _twistModifier;

        public float Rotations => _rotations;

        public float BounceRestitution => _bounceRestitution;
    }

    [System.Serializable]
    public struct PlayerSettings
    {
        [SerializeField]
        private bool _drawCollisions;
        [SerializeField]
        private bool _drawVelocity;
        [SerializeField]
        private Vector2 _ammoCircleOffset;
        [SerializeField]
        private Vector2 _fuelGaugeOffset;
        [SerializeField]
        private float _fuelGaugeRotation;
        [SerializeField]
        [Tooltip("Seconds after secondary weapon has been depleted that the primary weapon can start firing")]
        private float _postSecondaryFireCooldown;
        [SerializeField]
        private float _runMaxSpeed;
        [SerializeField]
        private float _killStreakParticleExtendRatio;

        public bool DrawCollisions => _drawCollisions;
        public bool DrawVelocity => _drawVelocity;
        public Vector2 AmmoCircleOffset => _ammoCircleOffset;
        public Vector2 FuelGaugeOffset => _fuelGaugeOffset;
        public float FuelGaugeRotation => _fuelGaugeRotation;
        public float PostSecondaryFireCooldown => _postSecondaryFireCooldown;
        public float RunMaxSpeed => _runMaxSpeed;
        public float KillStreakParticleExtendRatio => _killStreakParticleExtendRatio;
    }

    [System.Serializable]
    public struct CameraSettings
    {
        [Header("Player Follow Settings")]
        [Tooltip("Adjusts how quickly the camera reaches the desired offset")]
        [SerializeField]
        private float _offsetMovementSpeed;
        [Tooltip("Adjusts how much the camera is offset by the local player's velocity")]
        [SerializeField]
        private float _playerVelocityOffsetStrength;
        [Tooltip("Zoom level for when camera is focused on the local player")]
        [SerializeField]
        private float _playerZoomCameraSize;
        [Tooltip("Zoom level for when camera is zoomed out as far as possible")]
        [SerializeField]
        private float _playerMaxZoomCameraSize;
        [SerializeField]
        private float _playerZoomTransitionTime;
        [SerializeField]
        private Cameras.CameraInfluenceData _playerMovementInfluence;
        [SerializeField]
        private Cameras.CameraInfluenceData _playerAimInfluence;
        [SerializeField]
        private Cameras.CameraInfluenceData _playerGunfireInfluence;
        [SerializeField]
        private Cameras.CameraInfluenceData _enemyScanInfluence;
        [SerializeField]
        private float _maxEnemyScanDistance;
        [SerializeField]
        private float _playerSmoothnessZoomOut;
        [SerializeField]
        private float _playerSmoothnessZoomIn;
        [Tooltip("If the screen is not 16:9 (our target aspect ratio), this formula is used to zoom closer to the player:\n\nzoomLevel = zoomLevel + Abs(TargetAspectRatio - CurrentAspectRatio) * AspectRatioZoomModifier")]
        [SerializeField]
        private float _aspectRatioZoomModifier;

        [Header("Killer Follow Settings")]
        [Tooltip("How many seconds we stay focused on the player's body before transitioning to the killer")]
        [SerializeField]
        private float _killerFollowDelay;
        [Tooltip("How many seconds the transition lasts when moving from focusing on the player to focusing on the killer")]
        [SerializeField]
        private float _killerFocusTime;

        [Header("Camera Shake Settings")]
        [Tooltip("How much to multiply a weapon's damage radius when determining how far from an explosion you feel its shake")]
        [SerializeField]
        private float _shakeFeltDistanceModifier;
        [Tooltip("Shake intensity")]
        [SerializeField]
        private float _shakeIntensity;

        /// <summary>
        /// Each entry pairs a map name with the value that GetArenaSpecateSoundSetting returns for
        /// it.
        /// </summary>
        [SerializeField]
        private List<ArenaSettings> _ratioToSpectateAudioSettings;

         public float OffsetMovementSpeed => _offsetMovementSpeed;
         public float PlayerVelocityOffsetStrength => _playerVelocityOffsetStrength;
         public float PlayerZoomCameraSize => _playerZoomCameraSize;
         public float PlayerMaxZoomCameraSize => _playerMaxZoomCameraSize;
         public float PlayerZoomTransitionTime => _playerZoomTransitionTime;
         public Cameras.CameraInfluenceData PlayerMovementInfluence => _playerMovementInfluence;
         public Cameras.CameraInfluenceData PlayerAimInfluence => _playerAimInfluence;
         public Cameras.CameraInfluenceData PlayerGunfireInfluence => _playerGunfireInfluence;
         public Cameras.CameraInfluenceData EnemyScanInfluence => _enemyScanInfluence;
         public float MaxEnemyScanDistance => _maxEnemyScanDistance;
         public float PlayerSmoothnessZoomIn => _playerSmoothnessZoomIn;
         public float PlayerSmoothnessZoomOut => _playerSmoothnessZoomOut;
         public float KillerFollowDelay => _killerFollowDelay;
         public float KillerFocusTime => _killerFocusTime;
         public float AspectRatioZoomModifier => _aspectRatioZoomModifier;
         public float ShakeFeltDistanceModifier => _shakeFeltDistanceModifier;
         public float ShakeIntensity => _shakeIntensity;

         /// <summary>
         /// Linear search that returns the value of the first entry whose name equals id under
         /// ordinal string comparison. Example: with entries ("Arena", 1.2) and ("Arena", 3), id
         /// "Arena" returns 1.2, and an unknown id returns 0.
         /// </summary>
         public float GetArenaSpecateSoundSetting(string id)
         {
             float ret = 0.0f;
             for (int i = 0; i < _ratioToSpectateAudioSettings.Count; ++i)
             {
                 ArenaSettings arenaSetting = _ratioToSpectateAudioSettings[i];
                 if (arenaSetting._mapName == id)
                 {
                     ret = arenaSetting._cameraZoomSetting;
                     break;
                 }
             }

             // A zero result counts as not found, so an entry whose stored value is 0 also logs
             // the warning, and callers get 0 in both cases.
             if (ret == 0.0f)
             {
                 Debug.LogWarningFormat("No valid ratio to spectate sound setting was found for map {0}", id);
             }
             return ret;
         }

         /// <summary>
         /// Public fields so Unity serializes them; the lookup reads them directly.
         /// </summary>
         [System.Serializable]
         public struct ArenaSettings
         {
             public string _mapName;
             public float _cameraZoomSetting;
         }
    }

    [System.Serializable]
    public struct GameplaySettings
    {
        [SerializeField]
        private bool _enableJoystickAreas;
        [SerializeField]
        private float _gibMinSpreadAmount;
        [SerializeField]
        private float _gibMaxSpreadAmount;
        [SerializeField]
        private float _gibVelocityMultiplier;
        [SerializeField]
        private float _ragdollVelocityMultiplier;
        [SerializeField]
        private int _lowDamageAudioThreshhold;
        [SerializeField]
        private int _mediumDamageAudioThreshhold;
        [SerializeField]
        private int _highDamageAudioThreshhold;

        public bool EnableJoystickAreas => _enableJoystickAreas;
        public float GibMinSpreadAmount => _gibMinSpreadAmount;
        public float GibMaxSpreadAmount => _gibMaxSpreadAmount;
        public float GibVelocityMultiplier => _gibVelocityMultiplier;
        public float RagdollVelocityMultiplier => _ragdollVelocityMultiplier;
        public int LowDamageAudioThreshhold => _lowDamageAudioThreshhold;
        public int MediumDamageAudioThreshhold => _mediumDamageAudioThreshhold;
        public int HighDamageAudioThreshhold => _highDamageAudioThreshhold;
    }

    /// <summary>
    /// The 2-second default applies to new assets until it is changed in the inspector.
    /// </summary>
    [System.Serializable]
    public class GameplayUISettings
    {
        [SerializeField, Tooltip("How long in seconds to show the \"Tap to Respawn\" text")]
        private float _tapToRespawnDuration = 2.0f;

        public float TapToRespawnDuration => _tapToRespawnDuration;
    }
    
    [System.Serializable]
    public class AnimationSettings
    {
        /// <summary>
        /// Defaults for new assets; saved assets keep their own values.
        /// </summary>
        [SerializeField]
        private float _maxRateOfFire = 500f;
        [SerializeField] 
        private float _maxFallHeight = 19f;
        [SerializeField]
        private float _hardLandingAudioVelocity = 19f;
        [SerializeField] 
        private float _maxHorizontalSpeed = 10f;

        public float MaxRateOfFire => _maxRateOfFire;
        /// <summary>
        /// Exposes the field serialized as _maxFallHeight; renaming that field would drop values
        /// already saved on assets, because Unity matches serialized fields by name.
        /// </summary>
        public float MaxFallVelocity => _maxFallHeight;
        public float HardLandingAudioVelocity => _hardLandingAudioVelocity;
        public float MaxHorizontalSpeed => _maxHorizontalSpeed;
    }

    [System.Serializable]
    public class EmissionRateSettings
    {
        /// <summary>
        /// Particle count returned when no tier contains the amount.
        /// </summary>
        private const int DefaultAmount = 15;
        
        [SerializeField]
        private List<EmissionRateTier> _coinFountainTiers;
        [SerializeField]
        private List<EmissionRateTier> _paragonTiers;
        [SerializeField]
        private List<EmissionRateTier> _xpTiers;

        /// <summary>
        /// The three getters differ only in which tier list they search.
        /// </summary>
        public int GetCoinAmount(int amount)
        {
            return GetEmissionRateFromCollection(_coinFountainTiers, amount);
        }
        
        public int GetParagonAmount(int amount)
        {
            return GetEmissionRateFromCollection(_paragonTiers, amount);
        }
        
        public int GetXPAmount(int amount)
        {
            return GetEmissionRateFromCollection(_xpTiers, amount);
        }

        /// <summary>
        /// Tiers are checked in list order and the first match wins. Example: tiers [0-9 → 5] and
        /// [10-99 → 20] give 20 for 10, and the default 15 for 150 or for any negative amount.
        /// </summary>
        private int GetEmissionRateFromCollection(List<EmissionRateTier> tiers, int amount)
        {
            int retVal = DefaultAmount;

            for (int i = 0; i < tiers.Count; ++i)
            {
                EmissionRateTier tier = tiers[i];
                // Both bounds are inclusive, so where tiers overlap the earlier one in the list is
                // used.
                if (amount >= tier.Min && amount <= tier.Max)
                {
                    retVal = tier.Amount; 
                    break;
                }
            }

            return retVal;
        }
    }
}
