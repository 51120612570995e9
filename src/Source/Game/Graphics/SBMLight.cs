/*
 * Wraps a Unity Light so that a light controller can use its colour, range, intensity, position
 * and bounds while the Unity light itself stays switched off. Each property falls back to a
 * default when no light is assigned. OnEnable prepares the light and registers it, and OnDestroy
 * removes it from the controller's master list.
 */
using SBM;
using UnityEngine;

namespace Source.Game.Graphics
{
    public class SBMLight : SBMBehaviour, ILight
    {
        protected Bounds _aabb;
        private LightType _lightType;
        [SerializeField]
        protected Light _light;

        /// <summary>
        /// Setting this toggles the component and so fires OnEnable, which registers the light
        /// again.
        /// </summary>
        public virtual bool Enable { get => base.enabled; set => base.enabled = value; }
        public Color Color { get => _light is null ? Color.white : _light.color; set { if (_light is not null) _light.color = value; } }
        public bool Cached { get; set; }
        public Vector4 Position {
            get => (Vector4)(_transform is null ? Vector3.zero : _transform.position);
            set { if (_transform is not null) _transform.position = (Vector3)value; }
        }
        public float Range { get => _light is null ? 0.0f : _light.range; set { if (_light is not null) _light.range = value; } }
        /// <summary>
        /// The type comes from the value cached in OnEnable, not from the light, so writes here do
        /// not change the Unity light.
        /// </summary>
        public LightType LightType { get => _light is null ? LightType.Spot : _lightType; set { if (_light is not null) _lightType = value; } }
        public float Intensity { get => _light is null ? 0.0f : _light.intensity; set { if (_light is not null) _light.intensity = value; } }
        public Transform LightTransform => _transform;

        /// <summary>
        /// Each read moves the box to the transform's current position, so a moved light keeps its
        /// size but follows the position.
        /// </summary>
        public Bounds AABB
        {
            get
            {
                _aabb.center = _light is null ? Vector3.zero : _transform.position;
                return _aabb;
            }
            set => _aabb = value;
        }

        /// <summary>
        /// Bounds takes a full size, so range 5 gives a box 10 units wide whose half-extent equals
        /// the range.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (_light != null)
            {
                if (_light.type == LightType.Point)
                {
                    float sphereRadius = _light.range * 2.0f;
                    _aabb = new Bounds(_transform.position, new Vector3(sphereRadius, sphereRadius, sphereRadius));
                    // For point lights intensity is zeroed, and the Unity light is always
                    // disabled, so any light that appears comes from whatever reads this wrapper.
                    _light.intensity = 0.0f;
                }
                _light.enabled = false;
                _lightType = _light.type;
            }
            LightController.AddLight(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Only destruction removes the light; disabling the component leaves its registration
            // in place.
            LightController.RemoveLightFromMasterList(this);
        }
    }
}
