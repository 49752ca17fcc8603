/*
 * Finds street positions with headings for spawning out of the player's sight.
 * GetRandomStreetPoint samples random points around a centre and snaps each to a road node through
 * the private helper, which skips nodes near mission entities and nodes on freeways or parkways.
 * It accepts the first result that IsVisibleToPlayer returns false for.
 */
using GTA;
using GTA.Math;
using GTA.Native;

namespace RespectMoneyPower.Common.Map
{
    public readonly struct SpawnPoint
    {
        public Vector3 Position { get; }
        public float Heading { get; }

        public SpawnPoint(Vector3 position, float heading)
        {
            Position = position;
            Heading = heading;
        }

        public static bool GetRandomStreetPoint(Vector3 center, float radius, NodeType roadtype, bool sidewalk, out SpawnPoint spawnPoint)
        {
            // At most 10 samples; if all fail, the out value is default and the result is false.
            for(int i = 0; i < 10; i++)
            {
                var position = center.Around(radius);
                (var point, var heading) = GetNextPositionOnStreetWithHeading(position, roadtype, sidewalk);
                // Vector3.Zero is the helper's failure marker, so a node found exactly at the
                // origin is also rejected.
                if(point != Vector3.Zero)
                {
                    spawnPoint = new SpawnPoint(point, heading);
                    if(!spawnPoint.IsVisibleToPlayer())
                    {
                        return true;
                    }
                }
            }
            spawnPoint = default;
            return false;
        }

        /// <summary>
        /// True only if the point is within 100 units, in front of the camera, and the ray to it
        /// hits no map or objects.
        /// </summary>
        public bool IsVisibleToPlayer()
        {
            var cameraPos = GameplayCamera.Position;

            if (Vector3.Distance(cameraPos, Position) > 100f)
                return false;

            var dirToTarget = (Position - cameraPos).Normalized;
            var camForward = GameplayCamera.Direction;

            // In front?
            if (Vector3.Dot(camForward, dirToTarget) <= 0f)
                return false;

            // Check line of sight
            var raycast = World.Raycast(cameraPos, Position, IntersectFlags.Map | IntersectFlags.Objects, Game.Player.Character);
            return !raycast.DidHit;
        }

        private static (Vector3 position, float heading) GetNextPositionOnStreetWithHeading(Vector3 position, NodeType roadtype, bool sidewalk)
        {
            var nodeflags = GetNodeFlags(roadtype);

            for (var i = 1; i < 40; i++)
            {

                // Position is both the input and an out argument, so after a skipped node the next
                // search starts from that node rather than from the original point.
                if (PathFind.GetNthClosestVehicleNodePositionWithHeading(position, i, out position, out float heading, out _, nodeflags, 3f, 0))
                {
                    // Nodes with a mission entity inside a 5-unit box around them are skipped.
                    if (Function.Call<bool>(Hash.IS_POINT_OBSCURED_BY_A_MISSION_ENTITY, position.X, position.Y, position.Z, 5f, 5f, 5f, 0))
                        continue;

                    // Street names are upper-cased so the freeway and parkway checks match any
                    // casing.
                    var streetname = World.GetStreetName(position).ToUpperInvariant();
                    if (streetname.Contains("FWY") || streetname.Contains("PKWY"))
                        continue;

                    if(sidewalk)
                    {
                        // The sidewalk move keeps the road node's heading.
                        position = World.GetNextPositionOnSidewalk(position);
                    }

                    return (position, heading);
                }
            }

            return (Vector3.Zero, 0f);
        }

        private static GetClosestVehicleNodeFlags GetNodeFlags(NodeType roadtype)
        {
            switch(roadtype)
            {
                case NodeType.AnyRoad:
                case NodeType.Road:
                    // AnyRoad and Road get the same flags as any unmatched value.
                    return GetClosestVehicleNodeFlags.None;
                case NodeType.Offroad:
                    return GetClosestVehicleNodeFlags.IncludeSwitchedOffNodes;
                case NodeType.Water:
                    return GetClosestVehicleNodeFlags.IncludeBoatNodes;
                default:
                    return GetClosestVehicleNodeFlags.None;
            }
        }
    }
}
