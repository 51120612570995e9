// Stand-in for ProCamera2D's Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake and ShakePreset: keeps the
// presets and the running shakes; each frame ProCamera2D adds their summed offset to its position. A shake
// swings `vibrato` times over its duration along its angle, fading out; randomness turns the angle each swing.
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class ShakePreset : ScriptableObject
    {
        public float Duration = 0.5f;
        public Vector2 Strength;
        public int Vibrato = 10;
        public float Randomness = 0.1f;
        public float InitialAngle = -1f;
        public Vector3 Rotation;
        public float Smoothness = 0.1f;
        public bool IgnoreTimeScale;
    }

    public class ProCamera2DShake : BasePC2D
    {
        public List<ShakePreset> ShakePresets = new List<ShakePreset>();

        private readonly List<RunningShake> _shakes = new List<RunningShake>();

        private sealed class RunningShake
        {
            public float Duration;
            public Vector2 Strength;
            public int Vibrato;
            public float Randomness;
            public float Angle;
            public Vector3 Rotation;
            public float Smoothness;
            public bool IgnoreTimeScale;
            public float Elapsed;
            public int Swing;
        }

        // A negative initialAngle picks a random one.
        public void Shake(float duration, Vector2 strength, int vibrato = 10, float randomness = 0.1f, float initialAngle = -1f, Vector3 rotation = default(Vector3), float smoothness = 0.1f, bool ignoreTimeScale = false)
        {
            if (duration <= 0f)
            {
                return;
            }
            _shakes.Add(new RunningShake
            {
                Duration = duration,
                Strength = strength,
                Vibrato = Mathf.Max(1, vibrato),
                Randomness = randomness,
                Angle = initialAngle < 0f ? Random.Range(0f, 360f) : initialAngle,
                Rotation = rotation,
                Smoothness = smoothness,
                IgnoreTimeScale = ignoreTimeScale
            });
        }

        // Advances the running shakes and answers their offset for this frame.
        internal Vector2 Step(float deltaTime)
        {
            Vector2 offset = Vector2.zero;
            for (int i = _shakes.Count - 1; i >= 0; i--)
            {
                RunningShake shake = _shakes[i];
                shake.Elapsed += deltaTime;
                float t = shake.Elapsed / shake.Duration;
                if (t >= 1f)
                {
                    _shakes.RemoveAt(i);
                    continue;
                }

                float swings = t * shake.Vibrato;
                int swing = (int)swings;
                if (swing != shake.Swing)
                {
                    shake.Swing = swing;
                    shake.Angle += Random.Range(-180f, 180f) * shake.Randomness;
                }

                // Rotation, Smoothness and IgnoreTimeScale are stored but not used here. The shake
                // only offsets the position and advances by the deltaTime it is given, while
                // ProCamera2D's shake also turns the camera by Rotation and smooths the motion.
                float radians = shake.Angle * Mathf.Deg2Rad;
                float amplitude = (1f - t) * Mathf.Sin(swings * Mathf.PI * 2f);
                offset += new Vector2(Mathf.Cos(radians) * shake.Strength.x, Mathf.Sin(radians) * shake.Strength.y) * amplitude;
            }
            return offset;
        }
    }
}
