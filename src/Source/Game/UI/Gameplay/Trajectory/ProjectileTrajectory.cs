namespace Source.Game.UI.Gameplay.Trajectory
{
    using NorviRio.Core;
    using Source.Core.ZalbenexClientService;
    using Source.Core.Util;
    using SBM.Logging;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Source.Game.Cameras;

    /// <summary>
    /// ProjectileTrajectory is a container for all the logic used for displaying the firing trajectory for all projectiles with gravity.
    /// </summary>
    public sealed class ProjectileTrajectory : IDisposable
    {
        /// <summary>
        /// The skip distance
        /// </summary>
        private const float SkipDistance = 2.0f;

        /// <summary>
        /// The maximum distance
        /// </summary>
        private const float MaxDistance = 15.0f;

        /// <summary>
        /// The fade frames
        /// </summary>
        private const int FadeFrames = 4;

        /// <summary>
        /// The fade charge
        /// </summary>
        private const float FadeCharge = 0.2f;

        /// <summary>
        /// The segment length
        /// </summary>
        private const float SegmentLength = 0.4f;

        /// <summary>
        /// The alpha appear
        /// </summary>
        private const float AlphaAppear = 0.2f;

        /// <summary>
        /// The dim factor.
        /// </summary>
        private const float DimFactor = 0.65f;

        /// <summary>
        /// Number of pixels per world unit
        /// </summary>
        private const float PixelsPerMeter = 64.0f;

        /// <summary>
        /// A list of all trajectory objects
        /// </summary>
        private List<TrajectorySegment> _trajectoryObjects;

        /// <summary>
        /// Whether or not this ProjectileTrajectory is enabled
        /// </summary>
        private bool _enabled;

        /// <summary>
        /// The alpha of all segments in the trajectory
        /// </summary>
        private float _alpha;

        /// <summary>
        /// The TrajectorySegment factory
        /// </summary>
        private TrajectoryFactory _trajectoryFactory;

        /// <summary>
        /// Signal for toggling the trajectory UI.
        /// </summary>
        private ToggleFireTrajectorySignal _toggleFireTrajectorySignal;

        /// <summary>
        /// Signal for updating the trajectory UI.
        /// </summary>
        private UpdateFireTrajectorySignal _updateFireTrajectorySignal;

        /// <summary>
        /// Logger for logging
        /// </summary>
        private ISBMLog _logger;

        /// <summary>
        /// Cached rotation vector
        /// </summary>
        private Vector3 _cachedRotationVector;

        /// <summary>
        /// signal for disabling and enabling the trajectory game.
        /// </summary>
        private GameStateChangedSignal _gameStateChangedSignal;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectileTrajectory"/> class.
        /// </summary>
        /// <param name="logger">Logger used for debugging.</param>
        /// <param name="canvas">Root Canvas transform.</param>
        /// <param name="rootTransform">Root Transform used as the base when spawning trajectory segments.</param>
        /// <param name="trajectoryFactory">Factory is used to spawn trajectory segments.</param>
        /// <param name="toggleFireTrajectorySignal">Signal for toggling the trajectory UI.</param>
        /// <param name="updateFireTrajectorySignal">Signal for updating the trajectory UI.</param>
        /// <param name="cameraController">CameraController used to get various screen size dimensions from.</param>
        /// <param name="gameStateChangedSignal">Signal for telling this class when the current GameState changes</param>
        public ProjectileTrajectory(
            ISBMLog logger,
            RectTransform canvas,
            RectTransform rootTransform,
            TrajectoryFactory trajectoryFactory, 
            ToggleFireTrajectorySignal toggleFireTrajectorySignal, 
            UpdateFireTrajectorySignal updateFireTrajectorySignal,
            ICameraController cameraController,
            GameStateChangedSignal gameStateChangedSignal)
        {
            _logger = logger;
            _trajectoryFactory = trajectoryFactory;
            _toggleFireTrajectorySignal = toggleFireTrajectorySignal;
            _updateFireTrajectorySignal = updateFireTrajectorySignal;
            _gameStateChangedSignal = gameStateChangedSignal;

            _trajectoryObjects = new List<TrajectorySegment>();
            if (_trajectoryObjects != null && _trajectoryFactory != null)
            {
                for (int i = 0; i < _trajectoryFactory.PoolSize; i++)
                {
                    TrajectorySegment spawnedSegment = _trajectoryFactory.Spawn();
                    if (!ReferenceEquals(spawnedSegment, null))
                    {
                        var size = spawnedSegment.Size;
                        size.y = SegmentLength;
                        spawnedSegment.Size = size;
                        _trajectoryObjects.Add(spawnedSegment);
                    }
                }
            }

            if (_toggleFireTrajectorySignal != null)
            {
                _toggleFireTrajectorySignal.Register(OnToggleFireTrajectorySignal);
            }
            else
            {
                _logger.LogError("ToggleFireTrajectorySignal has not been set!");
            }

            if (_updateFireTrajectorySignal != null)
            {
                _updateFireTrajectorySignal.Register(OnUpdateFireTrajectorySignal);
            }
            else
            {
                _logger.LogError("UpdateFireTrajectorySignal has not been set!");
            }

            if(_gameStateChangedSignal != null)
            {
                _gameStateChangedSignal.Register(OnGameStateChanged);
            }
            else
            {
                _logger.LogError("On Game State Changed signal failed to be injected");
            }
        }

        /// <summary>
        /// Dispose of members and clean up.
        /// </summary>
        public void Dispose()
        {
            if (_toggleFireTrajectorySignal != null)
            {
                _toggleFireTrajectorySignal.UnRegister(OnToggleFireTrajectorySignal);
            }

            if (_updateFireTrajectorySignal != null)
            {
                _updateFireTrajectorySignal.UnRegister(OnUpdateFireTrajectorySignal);
            }

            if(_gameStateChangedSignal != null)
            {
                _gameStateChangedSignal.UnRegister(OnGameStateChanged);
            }

            CleanUpTrajectory();

            _trajectoryFactory = null;
            _trajectoryObjects = null;
            _toggleFireTrajectorySignal = null;
            _updateFireTrajectorySignal = null;
            _gameStateChangedSignal = null;

        }

        /// <summary>
        /// Updates the trajectory.
        /// </summary>
        /// <param name="charge">The current Charge percentage.</param>
        /// <param name="forceBase">Force base.</param>
        /// <param name="weaponForce">Weapon force.</param>
        /// <param name="forceAcceleration">Force acceleration.</param>
        /// <param name="startPosition">Starting position.</param>
        /// <param name="aimDirection">The aim direction.</param>
        /// <param name="ammoPercent">Ammo percent.</param>
        /// <param name="gravity">The gravity.</param>
        public void UpdateTrajectory(float charge, float forceBase, float weaponForce, float forceAcceleration, Vector2 startPosition, Vector2 aimDirection, float ammoPercent, float gravity)
        {
            if (_enabled && _trajectoryObjects != null && _trajectoryObjects.Count > 0)
            {
                float force = 0f;

                if (charge > 1)
                {
                    charge = 1;
                }

                if (charge == 0)
                {
                    force = forceBase > 0 ? forceBase : weaponForce;
                }
                else
                {
                    force = forceBase + charge * (weaponForce - forceBase);
                }

                aimDirection.x *= force;
                aimDirection.y *= force;

                float forceMagnitude = aimDirection.magnitude;

                Vector2 lastSegmentPosition = Vector2.zero;
                Vector2 segmentPosition = Vector2.zero;
                
                // Used for correctly turning on/off the tail when approaching the fade position
                int validSegments = 0;
                int skipFrames = 0;

                float dist = 0.0f;
                float preCalcFactor = 0.05f;

                while (dist <= MaxDistance)
                {
                    dist += Mathf.Abs(forceMagnitude * preCalcFactor) / PixelsPerMeter;

                    if (dist < SkipDistance)
                    {
                        skipFrames++;
                    }

                    validSegments++;

                    if (validSegments > _trajectoryObjects.Count)
                    {
                        validSegments = _trajectoryObjects.Count;
                    }
                }

                Vector2 pos;
                Vector2 aimOffset = startPosition;

                int totalSegments = _trajectoryObjects.Count;

                if (_alpha > 1f)
                {
                    _alpha = 1f;
                }
                else
                {
                    _alpha += AlphaAppear;
                }

                // Reduce alpha of trajectory lines slightly if there is no ammo
                if (ammoPercent == 0f)
                {
                    _alpha *= DimFactor;
                }

                //Write to segments
                for (int s = 0; s < totalSegments; s++)
                {
                    TrajectorySegment spawnedSegment = _trajectoryObjects[s];

                    if (ReferenceEquals(spawnedSegment, null))
                    {
                        continue;
                    }

                    if (s > validSegments)
                    {
                        spawnedSegment.Release();
                        continue;
                    }

                    //Calculate gravity
                    if (gravity != 0 && charge != 0)
                    {
                        aimDirection.y += gravity * preCalcFactor;
                    }

                    //Next position - 1 - multiplied by pixels per unit
                    pos.x = aimOffset.x + (aimDirection.x * preCalcFactor / PixelsPerMeter);
                    pos.y = aimOffset.y + (aimDirection.y * preCalcFactor / PixelsPerMeter);

                    segmentPosition.x = pos.x - aimOffset.x;
                    segmentPosition.y = pos.y - aimOffset.y;
                    float angle = MathUtility.Atan2(segmentPosition.y, segmentPosition.x) * Mathf.Rad2Deg - 90f;

                    if (s < skipFrames)
                    {
                        spawnedSegment.Release();
                        aimOffset = pos;
                        continue;
                    }

                    Transform segmentTransform = spawnedSegment.Transform;
                    spawnedSegment.Create();
                    segmentTransform.localPosition = aimOffset;
                    _cachedRotationVector.z = angle;
                    segmentTransform.localEulerAngles = _cachedRotationVector;

                    Color color = spawnedSegment.Color;

                    if (s - skipFrames < FadeFrames)
                    {
                        color.a = ((float)s - skipFrames) / FadeFrames;
                    }
                    else if (s >= validSegments - FadeFrames)
                    {
                        color.a = ((float)validSegments - s) / FadeFrames;
                    }
                    else
                    {
                        color = Color.white;
                    }

                    if(charge < FadeCharge)
                    {
                        color.a *= (charge / FadeCharge);
                    }

                    color.a *= _alpha;

                    spawnedSegment.Color = color;

                    aimOffset = pos;

                    continue;
                }
            }
        }

        /// <summary>
        /// Toggles the trajectory.
        /// </summary>
        /// <param name="enable">True if enabled.</param>
        public void ToggleTrajectory(bool enable)
        {
            if (_enabled ^ enable)
            {
                if (_trajectoryObjects != null && _trajectoryObjects.Count > 0)
                {
                    for (int s = 0; s < _trajectoryObjects.Count; s++)
                    {
                        TrajectorySegment spawnedSegment = _trajectoryObjects[s];
                        if (ReferenceEquals(spawnedSegment, null))
                        {
                            continue;
                        }

                        if (enable)
                        {
                            spawnedSegment.Create();
                            continue;
                        }

                        spawnedSegment.Release();
                    }
                }

                _enabled = enable;
                _alpha = 0.0f;
            }
        }

        /// <summary>
        /// Cleans up the trajectory by despawning all trajectory segments if the trajectory objects is not null.
        /// </summary>
        public void CleanUpTrajectory()
        {
            if (_trajectoryObjects != null)
            {
                for (int i = 0; i < _trajectoryObjects.Count; i++)
                {
                    TrajectorySegment segment = _trajectoryObjects[i];
                    if (!ReferenceEquals(segment, null) && _trajectoryFactory != null)
                    {
                        _trajectoryFactory.Despawn(segment);
                    }
                }

                _trajectoryObjects.Clear();
            }
        }

        /// <summary>
        /// Called by Toggle Fire Trajectory Signal and toggles the trajectory UI. 
        /// </summary>
        /// <param name="toggled">If set to <c>true</c> toggled.</param>
        private void OnToggleFireTrajectorySignal(bool toggled)
        {
            ToggleTrajectory(toggled);
        }

        /// <summary>
        /// Called by Update Fire Trajectory Signal and updates the trajectory UI.
        /// </summary>
        /// <param name="fireTrajectory">The necessary data for updating the trajectory.</param>
        private void OnUpdateFireTrajectorySignal(FireTrajectory fireTrajectory)
        {
            UpdateTrajectory(
                fireTrajectory.ChargeDuration,
                fireTrajectory.ForceBase,
                fireTrajectory.WeaponForce,
                fireTrajectory.ForceAcceleration,
                fireTrajectory.StartPosition,
                fireTrajectory.AimDirection,
                fireTrajectory.AmmoPercent,
                fireTrajectory.Gravity);
        }
        
        /// <summary>
        /// Called by OnGameStateChanged signal and toggles the trajectory UI based GameState
        /// </summary>
        private void OnGameStateChanged(GameState state)
        {
            if (!state.IsInProgress())
            {
                ToggleTrajectory(false);
            }
        }
    }
}
