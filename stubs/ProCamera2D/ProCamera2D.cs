// Stand-in for ProCamera2D's Com.LuisPedroFonseca.ProCamera2D.ProCamera2D: the 2-D camera rig. It keeps
// its targets (with their influences), its screen size (zoom), its post movers and size-delta changers,
// and each frame (LateUpdate, called by the host) moves its transform towards the weighted position of
// its targets plus the influences applied to it (but those that are not a number), plays a running cinematic, keeps the view inside the
// numeric boundaries and adds the running shake. It sits on the game's Camera (its GameCamera), whose
// orthographic size it sets. Nothing is rendered.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    [RequireComponent(typeof(Camera))]
    public class ProCamera2D : MonoBehaviour
    {
        // Seconds the camera takes to catch up with its targets.
        private const float FollowSmoothness = 0.15f;

        private static ProCamera2D _instance;

        public static ProCamera2D Instance => _instance;

        public Action OnReset;

        public Camera GameCamera { get; private set; }

        private readonly List<CameraTarget> _targets = new List<CameraTarget>();

        public List<CameraTarget> CameraTargets => _targets;
        private readonly List<IPostMover> _postMovers = new List<IPostMover>();
        private readonly List<ISizeDeltaChanger> _sizeDeltaChangers = new List<ISizeDeltaChanger>();

        private Vector2 _position;
        private Vector2 _velocity;
        private Vector2 _influenceSum;

        // Orthographic size (half the screen height in world units) and its change over time.
        private float _size;
        private float _startSize;
        private float _zoomFrom, _zoomTo, _zoomDuration, _zoomElapsed;
        private bool _zooming;

        public Vector2 ScreenSizeInWorldCoordinates
        {
            get
            {
                float height = _size * 2f;
                float aspect = GameCamera != null ? GameCamera.aspect : 1f;
                return new Vector2(height * aspect, height);
            }
        }

        private void Awake()
        {
            _instance = this;
            GameCamera = GetComponent<Camera>();
            _size = GameCamera != null ? GameCamera.orthographicSize : 0f;
            _startSize = _size;
            _position = transform.position;
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        public CameraTarget AddCameraTarget(Transform targetTransform, float targetInfluenceH = 1f, float targetInfluenceV = 1f, float duration = 0f, Vector2 targetOffset = default(Vector2))
        {
            var target = new CameraTarget { TargetTransform = targetTransform, Offset = targetOffset };
            target.SetInfluence(targetInfluenceH, targetInfluenceV, duration);
            _targets.Add(target);
            return target;
        }

        public CameraTarget RemoveCameraTarget(Transform targetTransform, float duration = 0f)
        {
            CameraTarget target = _targets.Find(t => t.TargetTransform == targetTransform);
            if (target != null)
            {
                Remove(target, duration);
            }
            return target;
        }

        public void RemoveAllCameraTargets(float duration = 0f)
        {
            foreach (CameraTarget target in _targets.ToArray())
            {
                Remove(target, duration);
            }
        }

        private void Remove(CameraTarget target, float duration)
        {
            if (duration <= 0f)
            {
                _targets.Remove(target);
                return;
            }
            target.SetInfluence(0f, 0f, duration);
            target.RemoveWhenFaded = true;
        }

        public void AdjustCameraTargetInfluence(CameraTarget cameraTarget, float targetInfluenceH, float targetInfluenceV, float duration = 0f)
        {
            cameraTarget.RemoveWhenFaded = false;
            cameraTarget.SetInfluence(targetInfluenceH, targetInfluenceV, duration);
        }

        public void AdjustCameraTargetInfluence(Transform cameraTargetTransform, float targetInfluenceH, float targetInfluenceV, float duration = 0f)
        {
            CameraTarget target = _targets.Find(t => t.TargetTransform == cameraTargetTransform);
            if (target != null)
            {
                AdjustCameraTargetInfluence(target, targetInfluenceH, targetInfluenceV, duration);
            }
        }

        // newSize is the orthographic size (half the screen height), reached over duration.
        public void UpdateScreenSize(float newSize, float duration = 0f, EaseType easeType = EaseType.EaseOutQuint)
        {
            if (duration <= 0f)
            {
                _zooming = false;
                SetSize(newSize);
                return;
            }
            _zoomFrom = _size;
            _zoomTo = newSize;
            _zoomDuration = duration;
            _zoomElapsed = 0f;
            _zooming = true;
        }

        public void Reset(bool centerOnTargets = true, bool resetSize = true, bool resetExtensions = true)
        {
            _velocity = Vector2.zero;
            _influenceSum = Vector2.zero;
            if (centerOnTargets)
            {
                MoveCameraInstantlyToPosition(TargetsPosition(_position));
            }
            if (resetSize)
            {
                _zooming = false;
                SetSize(_startSize);
            }
            if (resetExtensions)
            {
                OnReset?.Invoke();
            }
        }

        public void MoveCameraInstantlyToPosition(Vector2 cameraPos)
        {
            _position = cameraPos;
            _velocity = Vector2.zero;
            WritePosition(_position);
        }

        // An influence that is not a number (the enemy scan's, in a free for all, where the local pawn is among
        // the enemies at distance 0) moves nothing.
        public void ApplyInfluence(Vector2 influence)
        {
            if (float.IsNaN(influence.x) || float.IsNaN(influence.y))
            {
                return;
            }
            _influenceSum += influence;
        }

        public void AddPostMover(IPostMover postMover)
        {
            if (!_postMovers.Contains(postMover))
            {
                _postMovers.Add(postMover);
            }
        }

        public void RemovePostMover(IPostMover postMover)
        {
            _postMovers.Remove(postMover);
        }

        public void AddSizeDeltaChanger(ISizeDeltaChanger sizeDeltaChanger)
        {
            if (!_sizeDeltaChangers.Contains(sizeDeltaChanger))
            {
                _sizeDeltaChangers.Add(sizeDeltaChanger);
            }
        }

        public void RemoveSizeDeltaChanger(ISizeDeltaChanger sizeDeltaChanger)
        {
            _sizeDeltaChangers.Remove(sizeDeltaChanger);
        }

        private void LateUpdate()
        {
            float deltaTime = Time.deltaTime;

            foreach (CameraTarget target in _targets.ToArray())
            {
                if (target.Step(deltaTime) && target.RemoveWhenFaded)
                {
                    _targets.Remove(target);
                }
            }

            UpdateSize(deltaTime);

            ProCamera2DCinematics cinematics = GetComponent<ProCamera2DCinematics>();
            if (cinematics != null && cinematics.IsPlaying)
            {
                _position = cinematics.Step(_position, deltaTime);
                _velocity = Vector2.zero;
            }
            else
            {
                Vector2 goal = TargetsPosition(_position) + _influenceSum;
                _position = Vector2.SmoothDamp(_position, goal, ref _velocity, FollowSmoothness, float.PositiveInfinity, deltaTime);
            }
            _influenceSum = Vector2.zero;

            ProCamera2DNumericBoundaries boundaries = GetComponent<ProCamera2DNumericBoundaries>();
            if (boundaries != null && boundaries.enabled)
            {
                _position = boundaries.Limit(_position, ScreenSizeInWorldCoordinates);
            }

            Vector2 shakeOffset = Vector2.zero;
            ProCamera2DShake shake = GetComponent<ProCamera2DShake>();
            if (shake != null && shake.enabled)
            {
                shakeOffset = shake.Step(deltaTime);
            }
            WritePosition(_position + shakeOffset);

            var postMovers = new List<IPostMover>(_postMovers);
            postMovers.Sort((a, b) => a.PMOrder.CompareTo(b.PMOrder));
            foreach (IPostMover postMover in postMovers)
            {
                postMover.PostMove(deltaTime);
            }
        }

        private void UpdateSize(float deltaTime)
        {
            if (_zooming)
            {
                _zoomElapsed += deltaTime;
                float t = _zoomDuration > 0f ? _zoomElapsed / _zoomDuration : 1f;
                SetSize(Mathf.Lerp(_zoomFrom, _zoomTo, Ease.Apply(EaseType.EaseOutQuint, t)));
                _zooming = t < 1f;
            }

            // Changers work on the screen height; the size is half of it.
            var changers = new List<ISizeDeltaChanger>(_sizeDeltaChangers);
            changers.Sort((a, b) => a.SDCOrder.CompareTo(b.SDCOrder));
            float delta = 0f;
            foreach (ISizeDeltaChanger changer in changers)
            {
                delta = changer.AdjustSize(deltaTime, delta);
            }
            if (delta != 0f)
            {
                SetSize(Mathf.Max(0f, _size + delta / 2f));
            }
        }

        private void SetSize(float size)
        {
            _size = size;
            if (GameCamera != null)
            {
                GameCamera.orthographicSize = size;
            }
        }

        // Where the targets pull the camera: each moves it from `from` towards the target by its influence;
        // several targets share the pull (weighted mean once their influences add up to more than one).
        private Vector2 TargetsPosition(Vector2 from)
        {
            float sumH = 0f, sumV = 0f;
            float pullX = 0f, pullY = 0f;
            foreach (CameraTarget target in _targets)
            {
                if (target.TargetTransform == null)
                {
                    continue;
                }
                Vector3 position = target.TargetTransform.position;
                pullX += (position.x + target.Offset.x - from.x) * target.InfluenceH;
                pullY += (position.y + target.Offset.y - from.y) * target.InfluenceV;
                sumH += target.InfluenceH;
                sumV += target.InfluenceV;
            }
            return new Vector2(from.x + pullX / Mathf.Max(1f, sumH), from.y + pullY / Mathf.Max(1f, sumV));
        }

        private void WritePosition(Vector2 position)
        {
            transform.position = new Vector3(position.x, position.y, transform.position.z);
        }
    }
}
