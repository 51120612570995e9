// Stand-in for ProCamera2D's Com.LuisPedroFonseca.ProCamera2D.ProCamera2DCinematics and CinematicTarget:
// a sequence of targets the camera visits in turn (easing in, then holding) while playing; ProCamera2D
// takes its position from it each frame until the last target's hold is over.
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class CinematicTarget
    {
        public Transform TargetTransform;
        public float EaseInDuration;
        public float HoldDuration;
        public float Zoom;
        public EaseType EaseType;
    }

    public class ProCamera2DCinematics : BasePC2D
    {
        public List<CinematicTarget> CinematicTargets = new List<CinematicTarget>();

        public bool IsPlaying { get; private set; }

        private int _current;
        private float _elapsed;
        private bool _started;
        private Vector2 _from;

        public void AddCinematicTarget(Transform targetTransform, float easeInDuration = 1f, float holdDuration = 1f, float zoom = 1f, EaseType easeType = EaseType.EaseOutQuint)
        {
            CinematicTargets.Add(new CinematicTarget
            {
                TargetTransform = targetTransform,
                EaseInDuration = easeInDuration,
                HoldDuration = holdDuration,
                Zoom = zoom,
                EaseType = easeType
            });
        }

        public void Play()
        {
            if (CinematicTargets.Count == 0)
            {
                return;
            }
            IsPlaying = true;
            _current = 0;
            _elapsed = 0f;
            _started = false;
        }

        public void Stop()
        {
            IsPlaying = false;
        }

        // The camera position for this frame, starting from where the camera is.
        internal Vector2 Step(Vector2 cameraPosition, float deltaTime)
        {
            if (!_started)
            {
                _from = cameraPosition;
                _started = true;
            }
            if (_current >= CinematicTargets.Count)
            {
                IsPlaying = false;
                return cameraPosition;
            }

            CinematicTarget target = CinematicTargets[_current];
            Vector2 goal = target.TargetTransform != null ? (Vector2)target.TargetTransform.position : _from;
            _elapsed += deltaTime;
            // A target's Zoom is kept but never used here, so the camera only moves. ProCamera2D's
            // cinematics also zoom to each target's Zoom.
            Vector2 position = target.EaseInDuration > 0f
                ? Vector2.Lerp(_from, goal, Ease.Apply(target.EaseType, _elapsed / target.EaseInDuration))
                : goal;

            if (_elapsed >= target.EaseInDuration + target.HoldDuration)
            {
                _current++;
                _elapsed = 0f;
                _from = goal;
                // Playing ends on the last target, and the camera is not eased back to where it
                // began, as ProCamera2D's cinematics do at the end.
                if (_current >= CinematicTargets.Count)
                {
                    IsPlaying = false;
                }
            }
            return position;
        }
    }
}
