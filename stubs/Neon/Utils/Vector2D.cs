// Stand-in for the Neon engine's Neon.Core.Utils.Vector2D: the simulation's 2-D vector (angles in degrees).
using System;

namespace Neon.Core.Utils
{
    [Serializable]
    public struct Vector2D : IEquatable<Vector2D>
    {
        public float X;
        public float Y;

        public Vector2D(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2D Zero => new Vector2D(0f, 0f);
        public static Vector2D One => new Vector2D(1f, 1f);

        [Newtonsoft.Json.JsonIgnore]
        public float Magnitude => (float)System.Math.Sqrt(X * X + Y * Y);

        [Newtonsoft.Json.JsonIgnore]
        public float SquareMagnitude => X * X + Y * Y;

        [Newtonsoft.Json.JsonIgnore]
        public Vector2D Normalized
        {
            get
            {
                float m = Magnitude;
                return m > 0f ? new Vector2D(X / m, Y / m) : Zero;
            }
        }

        public static float Dot(Vector2D a, Vector2D b) => a.X * b.X + a.Y * b.Y;

        public static Vector2D Lerp(Vector2D a, Vector2D b, float t)
        {
            return new Vector2D(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
        }

        public static Vector2D Rotate(Vector2D v, float degrees)
        {
            double r = degrees * System.Math.PI / 180.0;
            float c = (float)System.Math.Cos(r);
            float s = (float)System.Math.Sin(r);
            return new Vector2D(v.X * c - v.Y * s, v.X * s + v.Y * c);
        }

        public static Vector2D Reflect(Vector2D v, Vector2D normal)
        {
            float d = 2f * Dot(v, normal);
            return new Vector2D(v.X - d * normal.X, v.Y - d * normal.Y);
        }

        public static Vector2D operator +(Vector2D a, Vector2D b) => new Vector2D(a.X + b.X, a.Y + b.Y);
        public static Vector2D operator -(Vector2D a, Vector2D b) => new Vector2D(a.X - b.X, a.Y - b.Y);
        public static Vector2D operator -(Vector2D a) => new Vector2D(-a.X, -a.Y);
        public static Vector2D operator *(Vector2D a, Vector2D b) => new Vector2D(a.X * b.X, a.Y * b.Y);
        public static Vector2D operator *(Vector2D a, float f) => new Vector2D(a.X * f, a.Y * f);
        public static Vector2D operator *(float f, Vector2D a) => new Vector2D(a.X * f, a.Y * f);
        public static Vector2D operator /(Vector2D a, float f) => new Vector2D(a.X / f, a.Y / f);
        public static bool operator ==(Vector2D a, Vector2D b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Vector2D a, Vector2D b) => !(a == b);

        public bool Equals(Vector2D other) => this == other;
        public override bool Equals(object obj) => obj is Vector2D v && this == v;
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => $"({X}, {Y})";
    }
}
