/*
 * Describes a polygon vertex as a value: its position plus the unit directions of the edges
 * entering and leaving it. Equality compares all three fields. AddBlips is a map helper that
 * places two small yellow blips just off the corner along those directions.
 */
using System.Collections.Generic;
using GTA.Math;
using GTA;
using RespectMoneyPower;
using RespectMoneyPower.Common;

namespace RespectMoneyPower.Common.Spatial
{
    public struct Corner : System.IEquatable<Corner>
    {
        public Vector2 Position { get; private set; }
        public Vector2 IncomingVector { get; private set; }
        public Vector2 OutgoingVector { get; private set; }

        public Corner(Vector2 position, Vector2 incomingEdge, Vector2 outgoingEdge)
        {
            Position = position;
            // Normalizing makes equality and the blip offsets depend only on the direction of each
            // edge, not on its length.
            IncomingVector = incomingEdge.Normalized;
            OutgoingVector = outgoingEdge.Normalized;
        }

        public bool Equals(Corner other)
        {
            return Position == other.Position &&
                   IncomingVector == other.IncomingVector &&
                   OutgoingVector == other.OutgoingVector;
        }

        public override bool Equals(object obj)
        {
            return obj is Corner other && Equals(other);
        }

        public override int GetHashCode()
        {
            // XOR combines the three field hashes, so equal corners always produce equal hashes,
            // as Equals requires.
            return Position.GetHashCode() ^
                   IncomingVector.GetHashCode() ^
                   OutgoingVector.GetHashCode();
        }
        
        public List<Blip> AddBlips()
        {
            // Each blip sits 15 units along a direction; for example, a corner at (0,0) with
            // outgoing (1,0) puts the second blip at (15,0).
            var blip1 = World.CreateBlip(Position + (IncomingVector * 15));
            var blip2 = World.CreateBlip(Position + (OutgoingVector * 15));
                
            blip1.Color = BlipColor.Yellow;
            blip2.Color = BlipColor.Yellow;
                
            blip1.Scale = 0.5f;
            blip2.Scale = 0.5f;
                
            // Besides being returned, the blips are also stored in the shared Main.Blips list.
            Main.Blips.Add(blip1);
            Main.Blips.Add(blip2);
            return new List<Blip>{blip1, blip2};
        }

    }
}
