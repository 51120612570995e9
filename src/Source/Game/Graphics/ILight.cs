/*
 * Contract for a light's settable properties, including a Vector4 position, an axis-aligned
 * bounding box and a cached flag, plus a read-only transform.
 */
using UnityEngine;

namespace Source.Game.Graphics
{
    public interface ILight
    {
        bool Enable { get; set; }

        Color Color { get; set; }

        Vector4 Position { get; set; }

        float Range { get; set; }

        LightType LightType { get; set; }

        float Intensity { get; set; }

        Transform LightTransform { get; }

        Bounds AABB { get; set; }

        bool Cached { get; set; }
    }
}
