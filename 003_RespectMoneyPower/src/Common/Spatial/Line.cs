/*
 * An infinite 2D line stored as a point and a unit direction, with perpendicular distance to a
 * point and intersection with another line.
 */
using GTA.Math;

namespace RespectMoneyPower.Common.Spatial
{
    public struct Line
    {
        public Vector2 Point { get; private set; }
        public Vector2 Direction { get; private set; }

        public Line(Vector2 point, Vector2 direction)
        {
            Point = point;
            Direction = Vector2.Normalize(direction);
        }

        /// <summary>
        /// Projects the offset onto the unit normal. For example, a line through (0,0) along (1,0)
        /// and the point (3,4) give 4.
        /// </summary>
        public float DistanceFrom(Vector2 point)
        {
            Vector2 pointToLine = point - Point;
            Vector2 normal = new(-Direction.Y, Direction.X);
            return System.Math.Abs(Vector2.Dot(pointToLine, normal));
        }

        public bool TryIntersect(Line other, out Vector2 intersection)
        {
            Vector2 p1 = Point;
            Vector2 v1 = Direction;
            Vector2 p2 = other.Point;
            Vector2 v2 = other.Direction;

            // Both directions are unit length, so cross is the sine of the angle between them, and
            // near-parallel lines return false.
            float cross = v1.X * v2.Y - v1.Y * v2.X;
            if (System.Math.Abs(cross) < 1e-5)
            {
                intersection = default;
                return false;
            }

            // t1 is the distance along this line. For example, (0,0) along (1,0) and (2,-1) along
            // (0,1) give t1 = 2 and the intersection (2,0).
            float t1 = ((p2.X - p1.X) * v2.Y - (p2.Y - p1.Y) * v2.X) / cross;
            intersection = p1 + t1 * v1;
            return true;
        }
    }
}
