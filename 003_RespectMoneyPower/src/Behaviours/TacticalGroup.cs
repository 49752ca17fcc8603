/*
 * Groups several CombatVehicle crews into one GroupBehaviour whose peds are all of their peds
 * combined, and ends once every vehicle group has finished. Create spawns the vehicles one after
 * another along nearby roads and deletes everything it spawned if any step fails. Process runs the
 * group logic and then each vehicle group. The two task factories coordinate them: a drive where
 * one leader drives and the rest escort it, and a pull-over that waits for every vehicle.
 */
using BehavioursFramework;
using GTA;
using GTA.Math;
using RespectMoneyPower.Common.Map;
using RespectMoneyPower.Models;
using System.Collections.Generic;
using System.Linq;

namespace RespectMoneyPower.Behaviours
{
    public class TacticalGroup : GroupBehaviour
    {
        public Gang Gang { get; }
        public List<CombatVehicle> VehicleGroups { get; }
        public RelationshipGroup RelationshipGroup { get; }

        /// <summary>
        /// With no vehicle groups All returns true, so a group created with zero vehicles
        /// terminates at once.
        /// </summary>
        protected override bool ShouldTerminate() => VehicleGroups.All(vg => vg.IsFinished);

        private TacticalGroup(Gang gang, List<CombatVehicle> vehicleGroups) : base([.. vehicleGroups.SelectMany(vg => vg.Peds)])
        {
            Gang = gang;
            VehicleGroups = vehicleGroups;
            RelationshipGroup = gang.RelationshipGroup;
        }

        public static bool Create(Gang gang, Vector3 initialPosition, float baseRadius, int numberOfVehicles, out TacticalGroup party)
        {
            party = null;

            var vehicleGroups = new List<CombatVehicle>();
            var position = initialPosition;
            var additionalRadius = 15f;

            for (int i = 0; i < numberOfVehicles; i++)
            {
                // Each street point is searched near the previous one: the first within baseRadius
                // of initialPosition, later ones within 15 units of the last spawn point. For
                // example, with 3 vehicles and baseRadius 100, vehicle 2 is within 15 of vehicle
                // 1, which is within 15 of vehicle 0.
                var radius = i < 1 ? baseRadius : additionalRadius;
                if (SpawnPoint.GetRandomStreetPoint(position, radius, NodeType.Road, false, out SpawnPoint spawnPoint))
                {
                    if (CombatVehicle.Create(gang, spawnPoint.Position, spawnPoint.Heading, out CombatVehicle vehicle))
                    {
                        vehicleGroups.Add(vehicle);
                        position = spawnPoint.Position;
                    }
                    else
                    {
                        // A failed spawn deletes every vehicle group already created, so no
                        // partial group is left, and party stays null.
                        DeleteVehicleGroups(vehicleGroups);
                        return false;
                    }
                }
                else
                {
                    DeleteVehicleGroups(vehicleGroups);
                    return false;
                }
            }

            party = new TacticalGroup(gang, vehicleGroups);
            return true;
        }

        public override void Process()
        {
            base.Process();
            foreach (var cruiser in VehicleGroups)
            {
                cruiser.Process();
            }
        }

        public Task DriveToLocation(Vector3 destination, float radius)
        {
            return new Task(() =>
            {
                var leaderVehicle = GetLeaderVehicleGroup();
                if (Phase == 0)
                {
                    // Phase 0 gives the leader the drive and every other vehicle a rear escort of
                    // the leader; later ticks only watch for the end.
                    leaderVehicle?.AddTask(leaderVehicle.DriveToLocation(destination, radius));
                    foreach (var cruiser in VehicleGroups)
                    {
                        if (cruiser != leaderVehicle)
                            cruiser.AddTask(cruiser.Escort(leaderVehicle, VehicleEscortType.Rear));
                    }
                    Phase++;
                }
                else if (Phase == 1)
                {
                    // The leader is looked up again on every tick, so this can become another
                    // vehicle if the first loses its driver; with no driver left the drive ends.
                    if (leaderVehicle == null || leaderVehicle.CurrentTask == null || leaderVehicle.CurrentTask.IsComplete)
                    {
                        CurrentTask.MarkAsComplete();
                        Phase++;
                    }
                }

                Wait(250);
            });
        }

        public Task PullOver(Vector3 destination)
        {
            return new Task(() =>
            {
                if (Phase == 0)
                {
                    foreach (var cruiser in VehicleGroups)
                        cruiser.AddTask(cruiser.PullOver(destination));

                    Phase++;
                }
                else if (Phase == 1)
                {
                    // Completes only once every vehicle group's current task is complete.
                    if (VehicleGroups.All(vg => vg.CurrentTask.IsComplete))
                    {
                        CurrentTask.MarkAsComplete();
                        Phase++;
                    }
                }

                Wait(250);
            });
        }

        /// <summary>
        /// The leader is the first vehicle group in creation order that still has a driver, or null
        /// when none do.
        /// </summary>
        public VehicleGroup GetLeaderVehicleGroup() => VehicleGroups.FirstOrDefault(vg => vg.Vehicle.Driver != null);

        private static void DeleteVehicleGroups(List<CombatVehicle> vehicleGroups)
        {
            foreach (var cruiser in vehicleGroups)
                cruiser.Delete();

            vehicleGroups.Clear();
        }
    }
}
