using System;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace RespectMoneyPower.Common.Spatial
{
    /// <summary>
    /// Vertices are expected in the order top-left, top-right, bottom-right, bottom-left; width,
    /// height and the containment test all rely on that order.
    /// </summary>
    [System.Serializable]
    public class Rectangle
    {
        public Vector2[] Vertices { get; private set; }
        public Rectangle(Vector2[] corners)
        {
            Vertices = corners;
        }

        public Rectangle(Vector2 topLeft, Vector2 topRight, Vector2 bottomRight, Vector2 bottomLeft)
        {
            Vertices = new Vector2[] { topLeft, topRight, bottomRight, bottomLeft };
        }

        /// <summary>
        /// Rotation is given in degrees, counterclockwise about the center. Example: 90° maps the
        /// local corner (1,0) to (0,1).
        /// </summary>
        public static Vector2[] CalculateCorners(Vector2 center, float rotation, float width, float height)
        {
            double angle = rotation * Math.PI / 180.0;
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);

            double halfWidth = width / 2;
            double halfHeight = height / 2;

            Vector2[] corners =
            {
                new() { X = (float)-halfWidth, Y = (float)-halfHeight },
                new() { X = (float)halfWidth, Y = (float)-halfHeight },
                new() { X = (float)halfWidth, Y = (float)halfHeight },
                new() { X = (float)-halfWidth, Y = (float)halfHeight }
            };

            var rotatedCorners = new Vector2[4];

            for (int i = 0; i < 4; i++)
            {
                float x = (float)(corners[i].X * cos - corners[i].Y * sin);
                float y = (float)(corners[i].X * sin + corners[i].Y * cos);
                rotatedCorners[i] = new Vector2(center.X + x, center.Y + y);
            }

            return rotatedCorners;
        }

        public bool ContainsPoint(Vector2 point)
        {
            for (var i = 0; i < Vertices.Length; i++)
            {
                // The modulo is fixed at 4, so this assumes exactly four vertices; more would skip
                // edges, fewer would throw.
                Vector2 edge = Vertices[(i + 1) % 4] - Vertices[i];
                Vector2 toPoint = point - Vertices[i];

                // Use cross product to determine if the point is outside the rectangle
                float crossProduct = (edge.X * toPoint.Y) - (edge.Y * toPoint.X);
                // The tolerance counts points on or just outside an edge as inside. A negative
                // cross product is only "outside" when the vertices wind counterclockwise.
                if (crossProduct < -0.001f)
                {
                    return false; // Point is outside of rectangle
                }
            }

            return true; // Point is within the rectangle
        }

        
        public List<Edge> GetEdges()
        {
            var edges = new List<Edge>();
            for (var i = 0; i < Vertices.Length; i++)
            {
                edges.Add(new Edge(Vertices[i], Vertices[(i + 1) % Vertices.Length]));
            }
            return edges;
        }
        
        public Vector2 GetCenter()
        {
            // This is the vertex average, which equals the center only for four vertices.
            return (Vertices[0] + Vertices[1] + Vertices[2] + Vertices[3]) / 4.0f;
        }

        public float GetWidth()
        {
            return Vertices[1].DistanceTo(Vertices[0]);
        }

        public float GetHeight()
        {
            return Vertices[0].DistanceTo(Vertices[3]);
        }

        public bool IsWithinBoundary(Rectangle boundary)
        {
            return Vertices.All(corner => boundary.ContainsPoint(corner));
        }


        /// <summary>
        /// Separating axis test. It is valid only for convex shapes, and shapes that merely touch
        /// count as overlapping.
        /// </summary>
        public bool Overlaps(Rectangle other)
        {
            // Get the axes to test for this rectangle and the other rectangle
            var axes = GetAxes(this).Concat(GetAxes(other)).ToArray();

            foreach (var axis in axes)
            {
                // Project this rectangle and the other rectangle onto the current axis
                var (minA, maxA) = ProjectPolygonOnAxis(this.Vertices, axis);
                var (minB, maxB) = ProjectPolygonOnAxis(other.Vertices, axis);

                // If there is no overlap on this axis, return false
                if (maxA < minB || maxB < minA)
                {
                    return false;
                }
            }

            // If there is overlap on all axes, return true
            return true;
        }

        private static IEnumerable<Vector2> GetAxes(Rectangle cell)
        {
            for (var i = 0; i < cell.Vertices.Length; i++)
            {
                var p1 = cell.Vertices[i];
                var p2 = cell.Vertices[(i + 1) % cell.Vertices.Length];

                // Calculate the edge vector
                var edge = p2 - p1;

                // Get the perpendicular axis (normal)
                var axis = new Vector2(-edge.Y, edge.X); // Normal is perpendicular to the edge
                // Normalizing keeps the projections in world units; a degenerate edge yields a
                // non-finite axis.
                axis = axis.Normalized;

                yield return axis;
            }
        }

        private static (float min, float max) ProjectPolygonOnAxis(Vector2[] corners, Vector2 axis)
        {
            float min = float.MaxValue;
            float max = float.MinValue;

            foreach (var corner in corners)
            {
                // Project the corner onto the axis using the dot product
                float projection = Vector2.Dot(corner, axis);

                // Update the min and max projection values
                if (projection < min) min = projection;
                if (projection > max) max = projection;
            }

            return (min, max);
        }
    }
}
