// Stand-in for ProCamera2D's Com.LuisPedroFonseca.ProCamera2D.EaseType, CameraTarget, IPostMover and
// ISizeDeltaChanger: the easing the game asks for, a followed target with its influence, and the two
// extension interfaces that the game's camera influences implement (exactly their members).
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public enum EaseType
    {
        EaseOutQuint
    }

    public interface IPostMover
    {
        void PostMove(float deltaTime);
        int PMOrder { get; set; }
    }

    public interface ISizeDeltaChanger
    {
        float AdjustSize(float deltaTime, float originalDelta);
        int SDCOrder { get; set; }
    }

    // A transform the camera follows. Its influence (0..1 on each axis) says how strongly it pulls the
    // camera; changes of influence are spread over a duration.
    public class CameraTarget
    {
        public Transform TargetTransform;

        internal float InfluenceH;
        internal float InfluenceV;
        internal Vector2 Offset;
        internal bool RemoveWhenFaded;

        private float _fromH, _fromV, _toH, _toV, _duration, _elapsed;

        internal void SetInfluence(float influenceH, float influenceV, float duration)
        {
            _fromH = InfluenceH;
            _fromV = InfluenceV;
            _toH = influenceH;
            _toV = influenceV;
            _duration = duration;
            _elapsed = 0f;
            if (duration <= 0f)
            {
                InfluenceH = influenceH;
                InfluenceV = influenceV;
            }
        }

        // Advances the influence change; true once it has reached its end value.
        internal bool Step(float deltaTime)
        {
            if (_elapsed >= _duration)
            {
                InfluenceH = _toH;
                InfluenceV = _toV;
                return true;
            }
            _elapsed += deltaTime;
            float t = Mathf.Clamp01(_elapsed / _duration);
            InfluenceH = Mathf.Lerp(_fromH, _toH, t);
            InfluenceV = Mathf.Lerp(_fromV, _toV, t);
            return t >= 1f;
        }
    }

    internal static class Ease
    {
        public static float Apply(EaseType easeType, float t)
        {
            t = Mathf.Clamp01(t);
            float inverse = 1f - t;
            return 1f - inverse * inverse * inverse * inverse * inverse;
        }
    }
}
