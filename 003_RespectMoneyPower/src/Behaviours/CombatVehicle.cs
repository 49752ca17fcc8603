/*
 * Wraps a spawned gang vehicle and its crew as a persistent VehicleGroup that ends only once every
 * ped is dead. Create spawns through CreateVehicleGroup and yields an instance only on success, so
 * callers must check its result before using the out value. Each Process call runs the base logic,
 * drops blips flagged for termination and refreshes the combat flag. The two task factories give
 * every ped its orders in one step.
 */
using BehavioursFramework;
using GTA;
using GTA.Math;
using RespectMoneyPower.Common.Map;
using RespectMoneyPower.Models;
using System.Collections.Generic;

namespace RespectMoneyPower.Behaviours
{
    public class CombatVehicle : VehicleGroup
    {
        public RelationshipGroup RelationshipGroup { get; }
        private bool isInCombat = false;
        private readonly List<EntityBlip> blips = [];

        /// <summary>
        /// Private, so instances come only from Create after the vehicle and peds exist.
        /// </summary>
        private CombatVehicle(Gang gang, Vehicle vehicle, List<Ped> peds) : base(gang, vehicle, peds)
        {
            RelationshipGroup = gang.RelationshipGroup;
            IsPersistent = true;
        }

        protected override bool ShouldTerminate() => AllPedsDead;

        public static bool Create(Gang gang, Vector3 position, float heading, out CombatVehicle combatVehicle)
        {
            combatVehicle = null;
            if (CreateVehicleGroup(gang, position, heading, out Vehicle vehicle, out List<Ped> peds))
            {
                combatVehicle = new CombatVehicle(gang, vehicle, peds);
                return true;
            }
            return false;
        }

        public override void Process()
        {
            base.Process();

            foreach (var blip in blips)
            {
                if (blip.Terminate)
                    blip.Delete();
            }
            // Blips are deleted inside the loop and removed from the list afterwards, because
            // removing them inside the foreach would break the enumeration.
            blips.RemoveAll(b => b.Terminate);

            if (!isInCombat && IsGroupInCombat())
                isInCombat = true;
            else if (isInCombat && !IsGroupInCombat())
                isInCombat = false;
        }

        public Task CombatHatedPeds()
        {
            return new Task(() =>
            {
                foreach (var ped in Peds)
                {
                    // Each ped fights hated targets within 1000 units, and the task completes as
                    // soon as the orders are issued, not when the fighting stops.
                    ped.Task.CombatHatedTargetsAroundPed(1000, TaskCombatFlags.None);
                }
                CurrentTask.MarkAsComplete();
            });
        }

        public Task PatrolArea(Vector3 position, float radius)
        {
            return new Task(() =>
            {
                foreach (var ped in Peds)
                {
                    ped.Task.WanderAround(position, radius);
                }
                CurrentTask.MarkAsComplete();
            });
        }
    }
}
