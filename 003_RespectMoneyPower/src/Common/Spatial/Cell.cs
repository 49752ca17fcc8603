/*
 * Models a rectangular map area, which may be rotated, and tests it against live game data. Its
 * corners come from the Rectangle base, built either from a center, size and rotation or from four
 * given points; the center and size are then kept in properties. IsValid accepts a cell by the
 * zone names at its corners and by summed vehicle-node density. TryGetJunctionNodePositions looks
 * for busy junctions. Both query path nodes over the axis-aligned bounding box and then work on
 * the nodes found there. ConvertToTerritoryCell turns a cell into a gang-owned TerritoryCell.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using GTA.Math;
using GTA;
using GTA.Native;
using GTA.NaturalMotion;
using Rectangle = RespectMoneyPower.Common.Spatial.Rectangle;

namespace RespectMoneyPower.Common.Spatial
{
    [Serializable]
    public class Cell : Rectangle
    {
        /// <summary>
        /// Random cell sides are drawn from 80 up to, but not including, 150 units on each axis.
        /// </summary>
        private const float MIN_WIDTH = 80;
        private const float MAX_WIDTH = 150;
        private const float MIN_HEIGHT = 80;
        private const float MAX_HEIGHT = 150;
        /// <summary>
        /// System.Random is not thread-safe, and this one instance is shared by every call to
        /// TryCreateRandomCell.
        /// </summary>
        private static readonly Random random = new Random();
        public Vector2 Center { get; private set; }
        public float Rotation { get; private set; }
        public float Width { get; private set; }
        public float Height { get; private set; }

        public Cell(Vector2 center, float width, float height, float rotation = 0) :
            base(Rectangle.CalculateCorners(center, rotation, width, height))
        {
            Center = center;
            Rotation = rotation;
            Width = width;
            Height = height;
        }
        /// <summary>
        /// The base receives the corners in top-left, top-right, bottom-right, bottom-left order,
        /// which differs from the parameter order. Center, Width and Height are read back from the
        /// base, while the rotation is stored as given and is not derived from the points.
        /// </summary>
        public Cell(Vector2 topLeft, Vector2 topRight, Vector2 bottomLeft, Vector2 bottomRight, float rotation = 0) : 
            base(topLeft, topRight, bottomRight, bottomLeft)
        {
            Center = GetCenter();
            Rotation = rotation;
            Width = GetWidth();
            Height = GetHeight();
        }
        /// <summary>
        /// Copies center, size and rotation into a new TerritoryCell owned by the given gang,
        /// leaving this cell unchanged.
        /// </summary>
        public TerritoryCell ConvertToTerritoryCell(Models.Gang gang)
        {
            return new TerritoryCell(Center, Width, Height, Rotation, gang);
        }
        /// <summary>
        /// Always returns true. Only width and height are random, so the given center and rotation
        /// are kept exactly.
        /// </summary>
        public static bool TryCreateRandomCell(Vector2 center, float rotation, out Cell newCell)
        {
            float width = NextFloat(random, MIN_WIDTH, MAX_WIDTH);
            float height = NextFloat(random, MIN_HEIGHT, MAX_HEIGHT);
            newCell = new Cell(center, width, height, rotation);
            return true;
        }
        /// <summary>
        /// Axis-aligned box around the corners, so for a rotated cell it is larger than the cell
        /// itself. A cell with no vertices would make Min throw.
        /// </summary>
        public (Vector2 BoundMin, Vector2 BoundMax) GetBoundingBox()
        {
            float minX = Vertices.Min(c => c.X);
            float minY = Vertices.Min(c => c.Y);
            float maxX = Vertices.Max(c => c.X);
            float maxY = Vertices.Max(c => c.Y);
            return (new Vector2(minX, minY), new Vector2(maxX, maxY));
        }
        public int CalculateVehicleNodeDensity()
        {
            (Vector2 min, Vector2 max) = GetBoundingBox();
            // The query covers the whole bounding box and keeps nodes flagged Highway that are not
            // SwitchedOff.
            PathNode[] nodes = PathFind.GetVehicleNodesInArea((Vector3)min, (Vector3)max, flags => 
                flags.HasFlag(VehiclePathNodePropertyFlags.Highway) && !flags.HasFlag(VehiclePathNodePropertyFlags.SwitchedOff)
            );
            int totalDensity = 0;
            foreach (var node in nodes)
            {
                // Names are upper-cased so the FWY and PKWY tests ignore case. ContainsPoint then
                // drops nodes that lie in the box but outside a rotated cell.
                string nodeStreet = World.GetStreetName(node.Position).ToUpperInvariant();
                if (!nodeStreet.Contains("FWY") && !nodeStreet.Contains("PKWY") && ContainsPoint((Vector2)node.Position))
                    totalDensity += node.VehicleDensity;
            }
            // Sum of VehicleDensity over the kept nodes, or 0 when none are found.
            return totalDensity;
        }
        /// <summary>
        /// A cell passes only when at least one corner lies in a whitelisted zone and the summed
        /// density is at least 2. The zone test runs first, so the node query is skipped for cells
        /// outside the whitelist.
        /// </summary>
        public bool IsValid(string[] zoneWhitelist)
        {
            bool anyWhitelisted = false;
            foreach (Vector2 corner in Vertices)
            {
                string zone = World.GetZoneDisplayName(corner);
                if (zoneWhitelist.Contains(zone))
                {
                    anyWhitelisted = true;
                    break;
                }
            }
            if (!anyWhitelisted)
                return false;

            return CalculateVehicleNodeDensity() > 1;
        }
        public bool TryGetJunctionNodePositions(out List<Vector2> positions)
        {
            positions = new List<Vector2>();
            (Vector2 min, Vector2 max) = GetBoundingBox();
            // When the area's nodes are not loaded this frame, the method returns false with an
            // empty list, so a caller can try again on a later frame.
            if (!PathFind.RequestPathNodesInAreaThisFrame(min, max))
                return false;
            PathNode[] nodes = PathFind.GetVehicleNodesInArea((Vector3)min, (Vector3)max, flags =>
                flags.HasFlag(VehiclePathNodePropertyFlags.Highway) && !flags.HasFlag(VehiclePathNodePropertyFlags.SwitchedOff)
            );
            foreach (PathNode node in nodes)
            {
                PathNodeLink[] links = node.GetAllPathNodeLinks();
                // Nodes with fewer than three links can never reach three strong connections, so
                // they are skipped early.
                if (links == null || links.Length < 3) continue;
                int strongConnections = 0;
                foreach (PathNodeLink link in links)
                {
                    PathNode neighborNode = link.TargetPathNode;
                    VehiclePathNodePropertyFlags neighborProps = neighborNode.GetVehicleNodePropertyFlags();
                    // A link counts only when its target node is active and carries both the
                    // Highway and TrafficLight flags.
                    if (!neighborProps.HasFlag(VehiclePathNodePropertyFlags.SwitchedOff) &&
                        neighborProps.HasFlag(VehiclePathNodePropertyFlags.Highway) &&
                        neighborProps.HasFlag(VehiclePathNodePropertyFlags.TrafficLight))
                    {
                        strongConnections++;
                    }
                }
                if (strongConnections >= 3) positions.Add((Vector2)node.Position);
            }
            return positions.Count > 0;
        }
        public Blip AddDebugBlip()
        {
            // Area blip at height 0 with the cell's width and height. Rotation is applied
            // afterwards, and the blip is kept in Main.Blips as well as returned.
            var blip = Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Center.X, Center.Y, 0f, Width, Height);
            blip.Color = BlipColor.Yellow2;
            blip.RotationFloat = Rotation;
            blip.Alpha = 125;
            Main.Blips.Add(blip);
            return blip;
        }
        private static float NextFloat(Random rand, float min, float max)
        {
            // Maps NextDouble's range [0, 1) onto [min, max). For example, 0.5 with 80 and 150
            // gives 115.
            return (float)(rand.NextDouble() * (max - min) + min);
        }
    }
}
