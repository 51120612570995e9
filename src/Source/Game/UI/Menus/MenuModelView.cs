using SBM;
using Source.Game.UI.Menus.Armory;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus
{
    /// <summary>
    /// A preview model rotated by dragging, with decaying inertia, optional idle weaving, and a
    /// timed slerp back to its starting rotation. Rotations are applied to the anchor.
    /// </summary>
    public abstract class MenuModelView : SBMBehaviour
    {
        private const float WaitForSecondsTime = 5.0f;

        private const float RotationSpeed = 2.0f;
        private const float RotationMaxSpeed = 10.0f;
        private const float RotationDeceleration = 0.9f;
        private const float WeavingAmount = 0.1f;

        private const float ResetDuration = 2.0f;

        [SerializeField] protected Renderer _renderer;
        protected Bounds _bounds;
        protected Quaternion _originRotation;
        private WaitForSeconds _waitDuration;
        private SBMCoroutine _resetRoutine;
        private Vector3 _lastDragPosition;
        private float _resetDuration;
        protected bool _resetAnchorRotation;
        private MaterialPropertyBlock _levelLockedProperty;

        private float _rotationSpeed;
        private float _weaveSpeed;
        private bool _isWeaving;

        [SerializeField] private Transform _anchor;

        [SerializeField] private GameObject _weaponEffects;

        protected MenuModelView()
        {
        }

        /// <summary>
        /// Get the Renderer of the GameObject.
        /// </summary>
        public Renderer ModelRenderer
        {
            get
            {
                return _renderer;
            }
        }

        /// <summary>
        /// Get the Bounds from the Renderer.
        /// </summary>
        public Bounds Bounds
        {
            get
            {
                return _bounds;
            }
        }

        /// <summary>
        /// Get/Set the Anchor for rotations.
        /// </summary>
        public Transform Anchor
        {
            get
            {
                return _anchor;
            }
            set
            {
                _anchor = value;
            }
        }

        /// <summary>
        /// Called when the script instance is being loaded.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _resetAnchorRotation = true;
            _waitDuration = new WaitForSeconds(WaitForSecondsTime);
            // The origin is taken from this object's transform, while the anchor is the one
            // rotated. The reset slerps the anchor's world rotation to this value.
            _originRotation = _transform.rotation;
            _resetDuration = ResetDuration;

            if (_renderer != null)
            {
                // The bounds are cached once. Later moves or scaling of the renderer are not
                // reflected.
                _bounds = _renderer.bounds;
            }
            else
            {
                LogError("No renderer reference set! GameObject: {0}", name);
            }
        }

        /// <summary>
        /// This function is called when the object becomes enabled and active.
        /// </summary>
        private void OnEnable()
        {
            if (_resetAnchorRotation)
            {
                // The anchor must be assigned. It is dereferenced here without a check.
                _anchor.localRotation = Quaternion.identity; // Reset rotation
            }
        }

        private void Update()
        {
            // Stop rotating at very low speeds
            if (Mathf.Abs(_rotationSpeed) < 0.05f)
            {
                _rotationSpeed = 0f;
            }

            // Handle Rotation Speed and Weaving Rotation Speed
            if (_rotationSpeed != 0f)
            {
                _anchor.Rotate(Vector3.up, _rotationSpeed, Space.World);
                // Decays per frame, not per second. A speed of 10 drops below 0.05 after about 51
                // frames.
                _rotationSpeed *= RotationDeceleration;
            }
            else if (_isWeaving)
            {
                // Slow weaving to the sides.
                _anchor.Rotate(Vector3.up, _weaveSpeed, Space.World);
                // Computed after rotating, so each frame uses the previous frame's value, which
                // ranges within ±0.1 degrees.
                _weaveSpeed = Mathf.Sin(Time.time) * WeavingAmount;
            }
        }

        /// <summary>
        /// Set the material of our renderer.
        /// </summary>
        /// <param name="iBLMaterial"></param>
        public virtual void SetMaterial(Material iBLMaterial)
        {
            if (_renderer != null && iBLMaterial != null)
            {
                _renderer.material = iBLMaterial;
            }
        }

        /// <summary>
        /// Handle the rotation reset routine of our gameObject.
        /// </summary>
        /// <returns></returns>
        private System.Collections.IEnumerator ResetRoutine()
        {
            // The reset waits the release time first. BeginVisualRotation can stop the routine
            // during this wait.
            yield return _waitDuration;

            float elapsed = 0f;
            Quaternion startRotation = _anchor.rotation;
            
            // A reset duration of zero or less skips the loop and snaps straight to the origin.
            while (elapsed < _resetDuration)
            {
                float t = elapsed / _resetDuration;
                _anchor.rotation = Quaternion.Slerp(startRotation, _originRotation, t);
                elapsed += Time.deltaTime;
                yield return null;
            }
            // The loop exits before t reaches 1, so the final rotation is set explicitly.
            _anchor.rotation = _originRotation; // Ensure it's exactly the origin rotation
            _resetRoutine = null;
        }

        internal void SetLockedColor(Color color)
        {           
                // The existing block is read first so other properties survive. Only the colour
                // and a grayscale of 1 are overridden.
                _levelLockedProperty = new MaterialPropertyBlock();
                _renderer.GetPropertyBlock(_levelLockedProperty);
                _levelLockedProperty.SetColor("_Color", color);
                _levelLockedProperty.SetFloat("_GrayScalePercentage", 1f);
                _renderer.SetPropertyBlock(_levelLockedProperty);

            if (_weaponEffects != null)
            {
                _weaponEffects.SetActive(false);
            }
        }
        
        /// <summary>
        /// Update the release time and reset duration on the fly.
        /// </summary>
        /// <param name="waitTime"></param>
        /// <param name="resetDuration"></param>
        public void UpdateReleaseTime(float waitTime, float resetDuration)
        {
            // The WaitForSeconds is cached and reused by ResetRoutine, so a new wait time needs a
            // new instance.
            _waitDuration = new WaitForSeconds(waitTime);
            _resetDuration = resetDuration;
        }

        /// <summary>
        /// Begin the Rotation for this object when there are interactions are being handled.
        /// </summary>
        /// <param name="currentPosition"></param>
        public void BeginVisualRotation(Vector3 currentPosition)
        {
            // A pending or running reset is stopped so the slerp does not fight the drag.
            if (_resetRoutine != null && _resetRoutine.IsRunning)
            {
                _resetRoutine.Stop();
            }
            _lastDragPosition = currentPosition;
        }

        /// <summary>
        /// Rotate the object based off the drag movements.
        /// </summary>
        /// <param name="currentPosition"></param>
        public void DragVisualRotation(Vector3 currentPosition)
        {
            // A rightward drag gives negative speed. For example, dragging 10 units at a deltaTime
            // of 0.016 adds -0.32.
            var newSpeed = Time.deltaTime *-((currentPosition - _lastDragPosition).x * RotationSpeed);
            // Input is ignored once the speed magnitude reaches 10. One large step can still push
            // it past that limit.
            if (Mathf.Abs(_rotationSpeed) < RotationMaxSpeed)
            {
                _rotationSpeed += newSpeed;
            }
            _lastDragPosition = currentPosition;
        }

        /// <summary>
        /// End our Rotation Logic.
        /// </summary>
        public void EndVisalRotation()
        {
            _lastDragPosition = Vector3.zero;
            _resetRoutine = SBMStartCoroutine(ResetRoutine());
        }
        /// <summary>
        /// Start off a weaving routine for the object.
        /// </summary>
        public void StartWeaving()
        {
            if (!_isWeaving)
            {
                _isWeaving = true;
            }
        }

        /// <summary>
        /// Stop our Weaving Routine.
        /// </summary>
        public void StopWeaving()
        {
            if (_isWeaving)
            {
                _isWeaving = false; 
                // When weaving stops, the model eases back to its origin after the wait.
                _resetRoutine = SBMStartCoroutine(ResetRoutine());
            }
        }
    }
}
