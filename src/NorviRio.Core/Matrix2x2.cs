/*
 * 2x2 matrix used to rotate vectors. The product gives (X*M00 + Y*M01, X*M10 + Y*M11). Rotation
 * builds the standard rotation for an angle in degrees, so 90 turns (1, 0) into about (0, 1).
 */
namespace NorviRio.Core
{
    public struct Matrix2x2
    {
        public float M00;
        public float M01;
        public float M10;
        public float M11;

        public static Vector2D operator *(Matrix2x2 lhs, Vector2D rhs)
        {
            return new Vector2D(((rhs.X * lhs.M00) + (rhs.Y * lhs.M01)), ((rhs.X * lhs.M10) + (rhs.Y * lhs.M11)));
        }

        public static Matrix2x2 Rotation(float angle)
        {
            float rad = angle * MathUtils.Deg2Rad;
            return new Matrix2x2()
            {
                M00 = MathUtils.Cos(rad), M01 = -MathUtils.Sin(rad), M10 = MathUtils.Sin(rad), M11 = MathUtils.Cos(rad)
            };
        }
    }
}
