/*
 * Axis-aligned 2D box stored as a center and half-size extents. Min, Max and Size are worked out
 * from those two fields on every read. Setting a corner rebuilds the box through FromMinMax, which
 * sorts the corners per axis, so any update made through a corner leaves non-negative extents.
 * Containment, overlap and segment tests read the derived corners. The Encompass overloads only
 * ever grow the box.
 */
using NorviRio.Core;
using Newtonsoft.Json;

namespace NorviRio.Core
{
    public struct AABB2D
    {
        private Vector2D _center;
        private Vector2D _extents;

        public Vector2D Center
        {
            get { return _center; }
            set { _center = value; }
        }

        public Vector2D Extents
        {
            get { return _extents; }
            set { _extents = value; }
        }

        /// <summary>
        /// Size is the full width and height, twice the extents. It and both corners are left out
        /// of JSON because they follow from Center and Extents.
        /// </summary>
        [JsonIgnore]
        public Vector2D Size
        {
            get { return _extents * 2.0f; }
            set { _extents = value * 0.5f; }
        }

        [JsonIgnore]
        public Vector2D Min
        {
            get { return _center - _extents; }
            set
            {
                // The opposite corner is read before FromMinMax rewrites both fields, so setting
                // Min keeps Max where it was. The Max setter works the same way.
                Vector2D max = Max;
                FromMinMax(value, max);
            }
        }

        [JsonIgnore]
        public Vector2D Max
        {
            get { return _center + _extents; }
            set
            {
                Vector2D min = Min;
                FromMinMax(min, value);
            }
        }

        public void FromMinMax(Vector2D min, Vector2D max)
        {
            // Corners are sorted per axis first. Passing (4,1) and (0,3) gives the box from (0,1)
            // to (4,3), with center (2,2) and extents (2,1).
            Vector2D realMin = new Vector2D(MathUtils.Min(min.X, max.X), MathUtils.Min(min.Y, max.Y));
            Vector2D realMax = new Vector2D(MathUtils.Max(min.X, max.X), MathUtils.Max(min.Y, max.Y));
            Vector2D center = (realMin + realMax) * 0.5f;
            _center = center;
            _extents = realMax - center;
        }

        public bool Contains(Vector2D point)
        {
            // Edges are inclusive, so a point lying exactly on Min or Max counts as inside.
            bool xCheck = point.X >= Min.X && point.X <= Max.X;
            bool yCheck = point.Y >= Min.Y && point.Y <= Max.Y;
            return xCheck && yCheck;
        }

        public bool Intersects(AABB2D other)
        {
            //https://gamedev.stackexchange.com/questions/586/what-is-the-fastest-way-to-work-out-2d-bounding-box-intersection
            var distance = new Vector2D(MathUtils.Abs(other.Center.X - Center.X), MathUtils.Abs(other.Center.Y - Center.Y));
            // Overlap needs the center distance on each axis to be less than the summed extents.
            // Because the test is strict, boxes that only touch along an edge do not intersect.
            if (distance.X < Extents.X + other.Extents.X &&
                distance.Y < Extents.Y + other.Extents.Y)
            {
                return true;
            }

            return false;
        }

        public bool IntersectsLineSegment(Vector2D a, Vector2D b, out float t)
        {
            Vector2D ab = b - a;
            float maxLength = ab.Magnitude;
            // Normalising the direction makes t a distance from a that can be compared with
            // maxLength. For a=(0,0), b=(10,0) and a box centred at (5,0) with extents (1,1), the
            // slabs give tmin 4 and tmax 6, so the method returns true with t 4.
            ab = ab / maxLength;

            Vector2D sabInv = new Vector2D(1.0f/ab.X, 1.0f/ab.Y);
            Vector2D amin = (Min - a) * sabInv;
            Vector2D amax = (Max - a) * sabInv;

            Vector2D min = new Vector2D(MathUtils.Min(amin.X, amax.X), MathUtils.Min(amin.Y, amax.Y));
            Vector2D max = new Vector2D(MathUtils.Max(amin.X, amax.X), MathUtils.Max(amin.Y, amax.Y));

            float tmin = min.X > min.Y ? min.X : min.Y;
            float tmax = max.X < max.Y ? max.X : max.Y;

            // tmax > 0 rejects boxes lying wholly behind a. tmin can be negative when a starts
            // inside the box, and that still passes. An entry beyond b sets t but returns false.
            if (tmax >= tmin && tmax > 0)
            {
                t = tmin;

                if (tmin <= maxLength)
                {
                    return true;
                }

                return false;
            }

            t = 0.0f;
            return false;
        }

        public void Encompass(AABB2D other)
        {
            var localMin = Min;
            var localMax = Max;

            localMin.X = MathUtils.Min(localMin.X, other.Min.X);
            localMin.Y = MathUtils.Min(localMin.Y, other.Min.Y);
            localMax.X = MathUtils.Max(localMax.X,   other.Max.X);
            localMax.Y = MathUtils.Max(localMax.Y,   other.Max.Y);
            FromMinMax(localMin, localMax);
        }

        public void Encompass(Vector2D point)
        {
            var localMin = Min;
            var localMax = Max;

            localMin.X = MathUtils.Min(localMin.X, point.X);
            localMin.Y = MathUtils.Min(localMin.Y, point.Y);
            localMax.X = MathUtils.Max(localMax.X, point.X);
            localMax.Y = MathUtils.Max(localMax.Y, point.Y);
            FromMinMax(localMin, localMax);
        }
    }
}
