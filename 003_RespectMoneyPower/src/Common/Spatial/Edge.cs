/*
 * A 2D line segment stored by value, whose equality ignores direction, so (A,B) equals (B,A).
 */
using System;
using GTA.Math;

namespace RespectMoneyPower.Common.Spatial
{
    public struct Edge : IEquatable<Edge>
    {
        public Vector2 Start { get; private set; }
        public Vector2 End { get; private set; }

        public Edge(Vector2 start, Vector2 end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// Swaps the endpoints in place. Because Edge is a struct, calling this on a copy leaves
        /// the original unchanged.
        /// </summary>
        public void Reverse()
        {
            Vector2 temp = Start;
            Start = End;
            End = temp;
        }
        
        public bool Equals(Edge other)
        {
            return (Start == other.Start && End == other.End) || (Start == other.End && End == other.Start);
        }

        public override bool Equals(object obj)
        {
            return obj is Edge other && Equals(other);
        }

        public override int GetHashCode()
        {
            // XOR does not depend on order, so reversed edges hash alike, which matches Equals.
            return Start.GetHashCode() ^ End.GetHashCode();
        }
    }
}
