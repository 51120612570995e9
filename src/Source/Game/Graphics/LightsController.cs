/*
 * Keeps a static registry of scene lights and copies the visible ones into global shader arrays
 * every frame, so that any shader can read light position, color, range, type and intensity by
 * index. Lights join through AddLight and leave through RemoveLight or RemoveLightFromMasterList.
 * Update then adds point lights that enter the camera viewport and drops those that leave it.
 * Directional lights are added to the active set as soon as they are registered. All lists are
 * static, so every controller instance shares one registry. Start, Update and OnDestroy on any
 * instance act on that same data.
 */
using System.Collections.Generic;
using Source.Game.Cameras;
using SBM;
using SBM.DependencyInjection;
using UnityEngine;

using Object = UnityEngine.Object;
using Shader = UnityEngine.Shader;

namespace Source.Game.Graphics {
    /// <summary>
    /// The camera comes from the injected ISceneCameras in DelayedInitialize, or from Camera.main
    /// in Update if injection gave none.
    /// </summary>
    public sealed class LightController : SBMBehaviour, ILightController, IDelayedInitialize {
        /// <summary>
        /// Property IDs are resolved once, so each frame's uploads skip string lookups.
        /// </summary>
        private static readonly int LightPositions = Shader.PropertyToID("LightPositions");
        private static readonly int LightColors = Shader.PropertyToID("LightColors");
        private static readonly int LightRanges = Shader.PropertyToID("LightRanges");
        private static readonly int LightTypes = Shader.PropertyToID("LightTypes");
        private static readonly int LightIntensities = Shader.PropertyToID("LightIntensities");
        /// <summary>
        /// Length reserved for the global arrays in Start.
        /// </summary>
        private const int MaxLights = 18;
        /// <summary>
        /// These five lists run parallel to _activeLights: index i in each of them describes
        /// _activeLights[i]. Every add and remove touches all six lists together to keep that
        /// alignment.
        /// </summary>
        private static List<Vector4> _lightPositions;
        private static List<Vector4> _lightColors;
        private static List<float> _lightTypes;
        private static List<float> _lightRanges;
        private static List<float> _lightIntensities;
        private static List<int> _lightActive;
        private static List<ILight> _activeLights;
        private ISceneCameras _sceneCameras;
        private Camera _currentCamera;
        private Transform _cameraTransform;
        /// <summary>
        /// Master list of registered lights, whether visible or not. Update scans it for point
        /// lights.
        /// </summary>
        private static List<ILight> _lights;

        private bool _updateShaderConstants;

        /// <summary>
        /// Set by the container after construction. DelayedInitialize reads it.
        /// </summary>
        [DelayInject]
        public ISceneCameras SceneCameras {
            get { return _sceneCameras; }
            set { _sceneCameras = value; }
        }

        private void Start()
        {
            // Setup runs only when no registry exists yet. A later instance, or an earlier
            // AddLight call, finds _lights set and skips this block.
            if (_lights == null) {
                _lights = new List<ILight>();
                _activeLights = new List<ILight>();

                if (_lightPositions == null)
                    _lightPositions = new List<Vector4>();
                if (_lightColors == null)
                    _lightColors = new List<Vector4>();
                if (_lightRanges == null)
                    _lightRanges = new List<float>();
                if (_lightTypes == null)
                    _lightTypes = new List<float>();
                if (_lightIntensities == null)
                    _lightIntensities = new List<float>();

                // Zero-filled arrays of MaxLights set the global array length up front, because
                // Unity caps later uploads to the first length it saw.
                Shader.SetGlobalVectorArray(LightPositions, new Vector4[MaxLights]);
                Shader.SetGlobalVectorArray(LightColors, new Vector4[MaxLights]);
                Shader.SetGlobalFloatArray(LightRanges, new float[MaxLights]);
                Shader.SetGlobalFloatArray(LightTypes, new float[MaxLights]);
                Shader.SetGlobalFloatArray(LightIntensities, new float[MaxLights]);
            }
        }

        /// <summary>
        /// If injection gave no camera, Update falls back to Camera.main.
        /// </summary>
        public void DelayedInitialize() {
            if (_sceneCameras != null)
                _currentCamera = _sceneCameras.SceneCamera;
            if (_currentCamera != null)
                _cameraTransform = _currentCamera.transform;
        }

        private void Update() {
            if (_currentCamera == null && Camera.main != null) {
                _currentCamera = Camera.main;
                _cameraTransform = _currentCamera.transform;
            }

            // First pass: only point lights are checked against the view.
            if (_currentCamera != null && !ReferenceEquals(_lights, null) && _lights.Count > 0) {
                for (int i = 0; i < _lights.Count; i++) {
                    ILight pl = _lights[i];
                    if (pl == null || pl.LightType != LightType.Point) continue;

                    // Only x and y are tested, on the open range 0..1. A light at viewport (0.5,
                    // 1.2) counts as out of view, and so does one exactly on the edge at x = 0.
                    var pos = _currentCamera.WorldToViewportPoint(pl.Position);
                    bool pointInViewBounds =
                        pos.x > 0 && pos.x < 1 &&
                        pos.y > 0 && pos.y < 1;

                    // Cached stops a light that stays in view from being appended again on each
                    // frame. A light with zero intensity is never added, even when it is in view.
                    if (pointInViewBounds && pl.Intensity > 0 && !pl.Cached) {
                        pl.Cached = true;
                        pl.Enable = true;
                        _activeLights.Add(pl);

                        _lightPositions.Add(pl.Position);
                        _lightColors.Add(pl.Color);
                        _lightRanges.Add(pl.Range);
                        _lightTypes.Add((int)pl.LightType);
                        _lightIntensities.Add(pl.Intensity);
                    } else if (!pointInViewBounds && pl.Enable) {
                        pl.Enable = false;
                        RemoveLight(pl);
                    }
                }

                // Second pass: the current values of each enabled active light are written into
                // its own slot, and then all the lists are uploaded together with the active count
                // as MaxLights.
                if (_activeLights != null && _activeLights.Count > 0) {
                    for (int i = 0; i < _activeLights.Count; i++) {
                        ILight pl = _activeLights[i];
                        if (pl == null || !pl.Enable) continue;

                        Vector4 finalPos;
                        // A directional light sends its direction instead of a position: the
                        // negated forward vector with w = 0, normalized. A light facing down
                        // (0,-1,0) is sent as (0,1,0,0).
                        if (pl.LightType == LightType.Directional) {
                            var dir = -pl.LightTransform.TransformDirection(Vector3.forward);
                            finalPos = new Vector4(dir.x, dir.y, dir.z, 0);
                            finalPos.Normalize();
                        } else {
                            finalPos = pl.Position;
                        }

                        _lightPositions[i] = finalPos;
                        _lightColors[i] = pl.Color;
                        _lightRanges[i] = pl.Range;
                        _lightTypes[i] = (int)pl.LightType;
                        _lightIntensities[i] = pl.Intensity;
                    }

                    // Assign the final data as arrays to the shader
                    Shader.SetGlobalInt("MaxLights", _activeLights.Count);
                    Shader.SetGlobalVectorArray(LightPositions, _lightPositions);
                    Shader.SetGlobalVectorArray(LightColors, _lightColors);
                    Shader.SetGlobalFloatArray(LightRanges, _lightRanges);
                    Shader.SetGlobalFloatArray(LightTypes, _lightTypes);
                    Shader.SetGlobalFloatArray(LightIntensities, _lightIntensities);

                    if (!ReferenceEquals(_transform, null)) {
                        Shader.SetGlobalVector("viewPosition", _cameraTransform.position);
                    }
                }
            }
        }

        /// <summary>
        /// Clears and then nulls all the static lists. This ends the registry for every instance,
        /// and the next Start or AddLight builds a new one.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            if (_lights != null) {
                for (int i = 0; i < _lights.Count; i++)
                    _lights[i] = null;
                _lights.Clear();
            }

            if (_lightPositions != null)
                _lightPositions.Clear();

            if (_lightColors != null)
                _lightColors.Clear();

            if (_lightTypes != null)
                _lightTypes.Clear();

            if (_lightRanges != null)
                _lightRanges.Clear();

            if (_lightIntensities != null)
                _lightIntensities.Clear();

            if (_activeLights != null)
                _activeLights.Clear();

            _activeLights = null;
            _lights = null;
            _lightPositions = null;
            _lightColors = null;
            _lightTypes = null;
            _lightRanges = null;
            _lightIntensities = null;
        }

        /// <summary>
        /// Creates the registry on demand, so lights can register before any controller has
        /// started.
        /// </summary>
        public static void AddLight(ILight light) {
            if (_lights == null) {
                _lights = new List<ILight>();
                _activeLights = new List<ILight>();
                _lightPositions = new List<Vector4>();
                _lightColors = new List<Vector4>();
                _lightRanges = new List<float>();
                _lightTypes = new List<float>();
                _lightIntensities = new List<float>();
            }

            // Duplicates are ignored, and a new light is marked Enable.
            if (_lights != null && !_lights.Contains(light)) {
                light.Enable = true;
                _lights.Add(light);
            }

            // Cache directional lights
            if (light != null && light.LightType == LightType.Directional && !_activeLights.Contains(light)) {
                // Directional lights skip the viewport test, so they are placed straight into the
                // active set.
                _activeLights.Add(light);

                _lightPositions.Add(light.Position);
                _lightColors.Add(light.Color);
                _lightRanges.Add(light.Range);
                _lightTypes.Add((int)light.LightType);
                _lightIntensities.Add(light.Intensity);
            }
        }

        /// <summary>
        /// Removes the light's slot from all six parallel lists at the same index. It does nothing
        /// if the light is not active.
        /// </summary>
        public static void RemoveLight(ILight light) {
            // No need to check for null because its cache has already been checked previously
            if (_activeLights != null && _activeLights.Count > 0 && _activeLights.Contains(light)) {
                int pos = _activeLights.IndexOf(light);

                _activeLights.RemoveAt(pos);
                _lightPositions.RemoveAt(pos);
                _lightColors.RemoveAt(pos);
                _lightTypes.RemoveAt(pos);
                _lightRanges.RemoveAt(pos);
                _lightIntensities.RemoveAt(pos);

                // Resetting these flags lets Update's first pass add the light again later.
                light.Cached = false;
                light.Enable = false;
            }
        }

        /// <summary>
        /// Unregisters a light entirely: it is taken out of the master list and then out of the
        /// active set.
        /// </summary>
        public static void RemoveLightFromMasterList(ILight light) {
            if (_lights != null) {
                _lights.Remove(light);
                // Shrinks the list's capacity after the removal.
                _lights.TrimExcess();
                RemoveLight(light);
            }
        }
    }
}
