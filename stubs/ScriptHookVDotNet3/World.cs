// Plain stand-in for the game and its script hook: one world of entities, its clock, the game and its cameras.
// The stand-in has no map: every point counts as ground, street, sidewalk and built-up area.
using System;
using System.Drawing;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public static class World
    {
        public static DateTime CurrentDate
        {
            get => StandIn.Clock;
            set => StandIn.Clock = value;
        }

        public static TimeSpan CurrentTimeOfDay
        {
            get => StandIn.Clock.TimeOfDay;
            set => StandIn.Clock = StandIn.Clock.Date + value;
        }

        public static Camera RenderingCamera { get; set; }

        public static Ped CreatePed(Model model, Vector3 position, float heading = 0f) => new Ped(model, position) { Heading = heading };

        public static Ped CreateRandomPed(Vector3 position)
        {
            var models = (PedHash[])Enum.GetValues(typeof(PedHash));
            // Picks any PedHash value at random, where the script hook lets the game create a
            // random ped.
            return CreatePed(models[Vector3.Random.Next(models.Length)], position);
        }

        public static Vehicle CreateVehicle(Model model, Vector3 position, float heading = 0f) => new Vehicle(model, position) { Heading = heading };

        public static Prop CreateProp(Model model, Vector3 position, bool dynamic, bool placeOnGround) => new Prop(model, position);

        public static Prop CreateAmbientPickup(PickupType type, Vector3 position, Model model, int value) => new Prop(model, position) { IsPickup = true, Cash = IsCash(type) ? value : 0 };

        public static Prop CreateAmbientPickup(PickupType type, Vector3 position, int flags, int value, Model model) => CreateAmbientPickup(type, position, model, value);

        private static bool IsCash(PickupType type) => type == PickupType.MoneyVariable || type == PickupType.MoneyMedBag || type == PickupType.PortableCashDropMoneyBagWithRandomValue;

        /// <summary>
        /// Ignores every argument and places nothing, where the script hook creates the pickup in
        /// the game.
        /// </summary>
        public static Pickup CreatePickup(PickupType type, Vector3 position, Vector3 rotation, Model model) => new Pickup();

        public static Blip CreateBlip(Vector3 position) => new Blip(position);

        public static Blip CreateBlip(Vector3 position, float radius) => new Blip(position) { Scale = radius };

        public static Camera CreateCamera(Vector3 position, Vector3 rotation, float fieldOfView) => new Camera();

        public static RelationshipGroup AddRelationshipGroup(string name) => new RelationshipGroup(Model.Joaat(name));

        public static Ped[] GetAllPeds(params Model[] models) => StandIn.World.OfType<Ped>().Where(p => models.Length == 0 || models.Contains(p.Model)).ToArray();

        public static Vehicle[] GetAllVehicles(params Model[] models) => StandIn.World.OfType<Vehicle>().Where(v => models.Length == 0 || models.Contains(v.Model)).ToArray();

        public static Ped[] GetNearbyPeds(Vector3 position, float radius, params Model[] models) => GetAllPeds(models).Where(p => p.Position.DistanceTo(position) <= radius).ToArray();

        // Around a ped: that ped is left out.
        public static Ped[] GetNearbyPeds(Ped ped, float radius, params Model[] models) => GetNearbyPeds(ped.Position, radius, models).Where(p => p != ped).ToArray();

        public static Vehicle[] GetNearbyVehicles(Vector3 position, float radius, params Model[] models) => GetAllVehicles(models).Where(v => v.Position.DistanceTo(position) <= radius).ToArray();

        public static Vehicle[] GetNearbyVehicles(Ped ped, float radius, params Model[] models) => GetNearbyVehicles(ped.Position, radius, models).Where(v => v != ped.CurrentVehicle).ToArray();

        public static Entity[] GetNearbyEntities(Vector3 position, float radius) => StandIn.World.Where(e => e.Position.DistanceTo(position) <= radius).ToArray();

        public static float GetDistance(Vector3 origin, Vector3 destination) => origin.DistanceTo(destination);

        /// <summary>
        /// Straight-line distance here, where the script hook asks the game for the distance along
        /// its roads.
        /// </summary>
        public static float CalculateTravelDistance(Vector3 origin, Vector3 destination) => origin.DistanceTo(destination);

        public static float GetGroundHeight(Vector3 position) => position.Z;

        public static bool GetGroundHeight(Vector3 position, out float height)
        {
            height = position.Z;
            return true;
        }

        public static Vector3 GetNextPositionOnStreet(Vector3 position, bool unoccupied = false) => position;

        public static Vector3 GetNextPositionOnSidewalk(Vector3 position) => position;

        public static Building GetClosestBuilding(Vector3 position, float radius) => new Building();

        /// <summary>
        /// Always empty here, where the script hook returns the name of the street at that point.
        /// </summary>
        public static string GetStreetName(Vector3 position) => "";

        public static string GetZoneDisplayName(Vector3 position) => StandIn.ZoneAt(position);

        public static string GetZoneLocalizedName(Vector3 position) => Game.GetLocalizedString(StandIn.ZoneAt(position));

        // A plain city: a ray that tests the map is blocked by buildings 50 m along it; entities block nothing.
        public static RaycastResult Raycast(Vector3 source, Vector3 target, IntersectFlags options, Entity ignoreEntity = null)
            => (options & IntersectFlags.Map) != 0 && source.DistanceTo(target) > 50f ? new RaycastResult(source + (target - source).Normalized * 50f) : new RaycastResult();

        public static void DrawMarker(MarkerType type, Vector3 pos, Vector3 dir, Vector3 rot, Vector3 scale, Color color)
        {
        }
    }

    public sealed class Building
    {
        internal Building()
        {
        }
    }

    public sealed class Pickup
    {
        internal Pickup()
        {
        }

        /// <summary>
        /// Always true here, unlike the script hook, which asks the game whether the pickup's
        /// object exists.
        /// </summary>
        public bool ObjectExists() => true;
    }

    public struct RaycastResult
    {
        internal RaycastResult(Vector3 hit)
        {
            DidHit = true;
            HitPosition = hit;
        }

        public bool DidHit { get; }
        public Vector3 HitPosition { get; }
        public Entity HitEntity => null;
    }

    public sealed class Camera
    {
        // The last camera made active is the one RENDER_SCRIPT_CAMS renders.
        internal static Camera Active;
        private bool active;
        public bool IsActive { get => active; set { active = value; Active = value ? this : Active == this ? null : Active; } }
        public void Delete() => IsActive = false;
        public void Destroy() => Delete();
        /// <summary>
        /// PointAt, Shake and InterpTo do nothing here, while the script hook's cameras aim, shake
        /// and blend into another camera.
        /// </summary>
        public void PointAt(Vector3 target) { }
        public void Shake(CameraShake type, float amplitude) { }
        public void InterpTo(Camera to, int duration, int easePosition, int easeRotation) { }
    }

    // The gameplay camera looks from the player along its heading.
    public static class GameplayCamera
    {
        public static Vector3 Position => StandIn.Player.Character.Position;
        public static Vector3 ForwardVector => StandIn.Player.Character.ForwardVector;
        public static Vector3 Direction => ForwardVector;
        public static bool IsHintActive { get; private set; }
        public static void SetEntityHint(Entity entity, Vector3 offset, bool relativeOffset, int duration, int easeInTime, int easeOutTime) => IsHintActive = true;
        public static void StopGameplayHint() => IsHintActive = false;
        public static void Shake(CameraShake type, float amplitude) { }
    }

    public static class Game
    {
        public static int GameTime => StandIn.Time;
        public static Player Player => StandIn.Player;

        public static bool IsControlPressed(Control control) => StandIn.IsPressed(control) && !StandIn.Disabled.Contains(control);
        public static bool IsControlJustPressed(Control control) => StandIn.JustPressed.Contains(control) && !StandIn.Disabled.Contains(control);
        public static bool IsControlJustReleased(Control control) => StandIn.JustReleased.Contains(control) && !StandIn.Disabled.Contains(control);
        public static void DisableControlThisFrame(Control control) => StandIn.Disabled.Add(control);

        // No text tables: a label reads as itself.
        public static string GetLocalizedString(string label) => label;
    }

    public static class Audio
    {
        /// <summary>
        /// Plays nothing and returns -1, where the script hook returns the id of the sound it
        /// starts.
        /// </summary>
        public static int PlaySoundAt(Entity entity, string soundFile, string soundSet) => -1;
        public static void PlaySoundAndForget(string soundFile, string soundSet) { }
        public static int PlaySoundFrontend(string soundFile, string soundSet) => -1;
        public static void PlaySoundFrontendAndForget(string soundFile, string soundSet) { }
    }
}

namespace GTA
{
    // Vehicle nodes: with no road map, the nth closest node to a point lies at that point, and no area holds a listed node.
    public static class PathFind
    {
        public static bool RequestPathNodesInAreaThisFrame(Vector2 min, Vector2 max) => true;

        public static PathNode[] GetVehicleNodesInArea(Vector3 min, Vector3 max, Func<VehiclePathNodePropertyFlags, bool> predicate = null) => new PathNode[0];

        public static bool GetNthClosestVehicleNodePositionWithHeading(Vector3 position, int nthClosest, out Vector3 nodePosition, out float heading, out int numLanes, GetClosestVehicleNodeFlags flags = GetClosestVehicleNodeFlags.None, float zMeasureMult = 3f, float zTolerance = 0f)
        {
            nodePosition = position;
            heading = 0f;
            numLanes = 1;
            return true;
        }
    }

    public sealed class PathNode
    {
        public Vector3 Position { get; }
        public int VehicleDensity { get; }
        public PathNodeLink[] GetAllPathNodeLinks() => new PathNodeLink[0];
        public VehiclePathNodePropertyFlags GetVehicleNodePropertyFlags() => VehiclePathNodePropertyFlags.None;
    }

    public sealed class PathNodeLink
    {
        public PathNode TargetPathNode { get; }
    }
}
