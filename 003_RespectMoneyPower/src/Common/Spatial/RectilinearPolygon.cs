/*
 * Builds an outline of axis-aligned edges by merging the edges of added rectangles, then finds the
 * corners where two edges meet. AddRectangle passes each rectangle edge to MergeEdge, which either
 * widens an existing edge on the same line or appends the new one, flipping its direction by
 * IsEdgeInCorrectOrder. RecalculateVertices then rebuilds Vertices from the edge endpoints.
 * GetExternalCorners reads only Edges, so it reflects every rectangle added so far.
 */
using System.Collections.Generic;
using GTA.Math;
using System;
using System.Drawing;
using System.Linq;
using GTA;

namespace RespectMoneyPower.Common.Spatial
{
    [Serializable]
    public class RectilinearPolygon
    {
        /// <summary>
        /// Tolerance in world units for treating edges as flat, as lying on the same line, or as
        /// touching.
        /// </summary>
        private const float Epsilon = 1.0f; 
        public List<Vector2> Vertices { get; private set; }
        public List<Edge> Edges { get; private set; }
        /// <summary>
        /// Always true here, so edges and corners are oriented by the counter-clockwise tests.
        /// </summary>
        private readonly bool enforceCounterClockwise = true;
        public RectilinearPolygon()
        {
            Vertices = new List<Vector2>();
            Edges = new List<Edge>();
        }
        public void AddRectangle(Rectangle rectangle)
        {
            foreach (var newEdge in rectangle.GetEdges())
            {
                MergeEdge(newEdge);
            }
            RecalculateVertices();
        }

        /// <summary>
        /// Only the first mergeable edge is widened before the method returns, so the widened edge
        /// is not compared again with the remaining edges.
        /// </summary>
        private void MergeEdge(Edge newEdge)
        {
            for (int i = 0; i < Edges.Count; i++)
            {
                var existingEdge = Edges[i];
                if (CanMergeEdges(existingEdge, newEdge, out var mergedEdge))
                {
                    if (!IsEdgeInCorrectOrder(mergedEdge))
                    {
                        mergedEdge = new Edge(mergedEdge.End, mergedEdge.Start);
                    }
                    Edges[i] = mergedEdge;
                    return;
                }
            }

            if (!IsEdgeInCorrectOrder(newEdge))
            {
                newEdge = new Edge(newEdge.End, newEdge.Start);
            }
            Edges.Add(newEdge);
        }

        private bool CanMergeEdges(Edge edge1, Edge edge2, out Edge mergedEdge)
        {
            mergedEdge = default;

            // Edges that share a line merge only where they overlap or touch, so the span from the
            // lowest to the highest of the four endpoints is no longer than both edges together.
            if (IsCollinear(edge1, edge2))
            {
                var points = new List<Vector2> { edge1.Start, edge1.End, edge2.Start, edge2.End }
                    .OrderBy(p => p.X)
                    .ThenBy(p => p.Y)
                    .ToList();
                // Example: (0,0)-(10,0) and (5,0)-(20,0) span 20, which is no more than 10 + 15 +
                // 1, so they merge into (0,0)-(20,0). (0,0)-(10,0) and (15,0)-(20,0) span 20,
                // which exceeds 16, so they stay separate.
                if (points.First().DistanceTo(points.Last()) > edge1.Start.DistanceTo(edge1.End) + edge2.Start.DistanceTo(edge2.End) + Epsilon)
                    return false;

                mergedEdge = new Edge(points.First(), points.Last());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both edges must be flat on the same axis and lie within Epsilon of each other on the
        /// other axis. An edge shorter than Epsilon on both axes passes both tests.
        /// </summary>
        private bool IsCollinear(Edge edge1, Edge edge2)
        {
            bool isHorizontal = Math.Abs(edge1.Start.Y - edge1.End.Y) < Epsilon &&
                                Math.Abs(edge2.Start.Y - edge2.End.Y) < Epsilon &&
                                Math.Abs(edge1.Start.Y - edge2.Start.Y) < Epsilon;

            bool isVertical = Math.Abs(edge1.Start.X - edge1.End.X) < Epsilon &&
                              Math.Abs(edge2.Start.X - edge2.End.X) < Epsilon &&
                              Math.Abs(edge1.Start.X - edge2.Start.X) < Epsilon;

            return isHorizontal || isVertical;
        }

        /// <summary>
        /// The product of the direction's components is positive only when X and Y change with the
        /// same sign. With enforceCounterClockwise true, any other edge, including one that is
        /// exactly flat, makes this return false, and MergeEdge reverses it.
        /// </summary>
        private bool IsEdgeInCorrectOrder(Edge edge)
        {
            var direction = edge.End - edge.Start;
            float cross = direction.X * direction.Y;

            bool isCounterClockwise = cross > 0;
            return enforceCounterClockwise == isCounterClockwise;
        }

        /// <summary>
        /// Sign of the 2D cross product: positive when the turn from incoming to outgoing is
        /// counter-clockwise.
        /// </summary>
        private bool IsCornerInCorrectOrder(Vector2 incoming, Vector2 outgoing)
        {
            float cross = incoming.X * outgoing.Y - incoming.Y * outgoing.X;
            return enforceCounterClockwise ? cross > 0 : cross < 0;
        }

        /// <summary>
        /// Both vectors point away from the vertex, so a dot below -0.5 means the edges open wider
        /// than 120 degrees. A right-angle corner gives 0 and fails.
        /// </summary>
        private bool IsExternalFacingCorner(Vector2 incoming, Vector2 outgoing)
        {
            incoming = incoming.Normalized;
            outgoing = outgoing.Normalized;
            float dot = Vector2.Dot(incoming, outgoing);
            return dot < -0.5f;
        }

        public List<Corner> GetExternalCorners()
        {
            var allCorners = new List<Corner>();
            var externalCorners = new List<Corner>();
            foreach (var edge in Edges)
            {
                var vertices = new[] { edge.Start, edge.End };
                foreach (var vertex in vertices)
                {
                    // Edges are matched by exact endpoint equality, not by Epsilon. Only vertices
                    // touched by exactly two edges become corners.
                    var edgesAtVertex = Edges.Where(e => e.Start.Equals(vertex) ||
                                                         e.End.Equals(vertex)).ToList();
                    if (edgesAtVertex.Count != 2) continue;
                    var edgeA = edgesAtVertex[0];
                    var edgeB = edgesAtVertex[1];

                    Vector2 incoming, outgoing;
                    // Both vectors are built to point away from the vertex along their edge,
                    // whichever end of the edge the vertex is.
                    incoming = edgeA.End.Equals(vertex) ? edgeA.Start - edgeA.End : edgeA.End - edgeA.Start;
                    outgoing = edgeB.Start.Equals(vertex) ? edgeB.End - edgeB.Start : edgeB.Start - edgeB.End;
                    // The swap makes every corner turn counter-clockwise before the Corner is
                    // built from incoming and the negated outgoing.
                    if (!IsCornerInCorrectOrder(incoming, outgoing)) (incoming, outgoing) = (outgoing, incoming);
                    Corner corner = new(vertex, incoming, -outgoing);
                    allCorners.Add(corner);
                    if (IsExternalFacingCorner(incoming, outgoing)) externalCorners.Add(corner);
                }
            }
            // If no corner passes the external test, every found corner is returned. Each vertex
            // is found once per edge that touches it, so the same corner is returned only once.
            // Empty Edges gives an empty list.
            var retVal = externalCorners.Count > 0 ? externalCorners : allCorners;
            return retVal.Distinct().ToList();
        }

        public void RecalculateVertices()
        {
            // Distinct endpoints sorted by X and then Y, which is not the order around the
            // outline.
            Vertices = Edges.SelectMany(e => new[] { e.Start, e.End })
                           .Distinct()
                           .OrderBy(v => v.X)
                           .ThenBy(v => v.Y)
                           .ToList();
        }
    }
}
