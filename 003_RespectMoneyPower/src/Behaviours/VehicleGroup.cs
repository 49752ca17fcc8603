/*
 * Extends a gang group with a shared vehicle. The constructor makes the vehicle and its peds
 * persistent, and the group supplies driving tasks. Each task wraps a lambda that reads the
 * group's Phase. At 0 it issues an order to the driver or peds and advances. At 1 it polls every
 * 250 ms until a condition holds, then calls CurrentTask.MarkAsComplete. The group terminates when
 * it has no peds, all are dead, or the player dies. Once the despawn timer ends, it also
 * terminates when its first ped is over 150 units from the player.
 */
using System.Collections.Generic;
using System.Linq;
using BehavioursFramework;
using GTA;
using GTA.Math;
using GTA.Native;
using RespectMoneyPower.Models;
using static RespectMoneyPower.Main;

namespace RespectMoneyPower.Behaviours
{
    public class VehicleGroup : GangGroup
    {
        public Vehicle Vehicle { get; private set; }

        public VehicleGroup(Gang gang, Vehicle vehicle, List<Ped> peds) : base(gang, peds)
        {
            Vehicle = vehicle;
            IsPersistent = true;
        }

        /// <summary>
        /// Write-only. Applies the value to the vehicle and to each ped in Peds at the time of the
        /// call.
        /// </summary>
        public bool IsPersistent
        {
            set
            {
                Vehicle.IsPersistent = value;
                foreach (var ped in Peds)
                {
                    ped.SetIsPersistentNoClearTask(value);
                }
            }
        }

        public override void Process()
        {
            base.Process();
        }

        protected override bool ShouldTerminate()
        {
            // These cases end the group without waiting for the despawn timer.
            if (Peds.Count == 0 || AllPedsDead || Game.Player.Character.IsDead)
            {
                return true;
            }
            else if (DespawnTimer.Ended)
            {
                // Only the first ped's distance is checked.
                var ped = Peds.First();
                if (ped.Position.DistanceTo(Game.Player.Character.Position) > 150f)
                {
                    return true;
                }
            }
            return false;
        }

        public Ped GetDriverPed()
        {
            return Vehicle.Driver;
        }

        public bool IsGroupInCombat()
        {
            return Peds.Any(p => p.IsInCombat);
        }

        public bool IsGroupInVehicle()
        {
            return Peds.All(p => p.IsInVehicle(Vehicle));
        }

        public static bool CreateVehicleGroup(Gang gang, Vector3 position, float heading, out Vehicle vehicle, out List<Ped> peds)
        {
            // peds stays null if vehicle creation fails. If passenger creation fails or yields
            // none, the vehicle is deleted, so false never leaves a vehicle behind.
            peds = null;
            if (gang.CreateVehicle(position, heading, out vehicle) == false)
            {
                return false;
            }
            if (gang.CreatePassengers(vehicle, out peds) == false || peds.Count == 0)
            {
                vehicle.Delete();
                return false;
            }
            return true;
        }

        public Task CruiseWithVehicle()
        {
            return new Task(() =>
            {
                var speed = Main.GetRoadSpeed(Vehicle.Position);
                Vehicle.Driver?.Task.CruiseWithVehicle(Vehicle, speed, VehicleDrivingFlags.DrivingModeAvoidVehiclesStopForPedsObeyLights);
                // Completes right after issuing the cruise order, and the driver keeps cruising.
                CurrentTask.MarkAsComplete();
            });
        }

        public Task DriveToLocation(Vector3 destination, float radius)
        {
            return new Task(() =>
            {
                if (Phase == 0)
                {
                    // Drives at twice the road speed and aims to stop at half the radius, but
                    // completes inside the full radius. With radius 20, the target is 10 and
                    // completion comes at 20 units.
                    var speed = Main.GetRoadSpeed(Vehicle.Position) * 2;
                    // With no driver the order is skipped, yet Phase still advances, so the task
                    // then only polls distance.
                    Vehicle.Driver?.Task.DriveTo(Vehicle, destination, speed, VehicleDrivingFlags.DrivingModeAvoidVehicles, radius / 2f);
                    Phase++;
                }
                else if (Phase == 1)
                {
                    var dist = Vehicle.Position.DistanceTo(destination);
                    if (dist <= radius)
                    {
                        CurrentTask.MarkAsComplete();
                    }
                }
                Wait(250);
            });
        }

        public Task Escort(VehicleGroup vehicleGroup, VehicleEscortType escortType)
        {
            return new Task(() =>
            {
                if (Phase == 0)
                {
                    var speed = Main.GetRoadSpeed(Vehicle.Position);
                    Vehicle.Driver?.Task.VehicleEscort(Vehicle, vehicleGroup.Vehicle, escortType, speed, VehicleDrivingFlags.DrivingModeAvoidVehicles, -1f, 20, 20f);
                    Phase++;
                }
                else if (Phase == 1)
                {
                    // Completes when the escorted group has no task or its current task is
                    // complete.
                    if (vehicleGroup.CurrentTask == null || vehicleGroup.CurrentTask.IsComplete)
                    {
                        CurrentTask.MarkAsComplete();
                    }
                }
                Wait(250);
            });
        }

        public Task EnterVehicle(float speed)
        {
            return EnterVehicle(Vehicle, speed);
        }

        public Task FleeFrom(Vector3 position)
        {
            return FleeFrom(Vehicle, position);
        }

        public Task LeaveVehicle()
        {
            return new Task(() =>
            {
                if (Phase == 0)
                {
                    foreach (var ped in Peds)
                    {
                        ped.Task.LeaveVehicle(LeaveVehicleFlags.None);
                    }
                    Phase++;
                }
                else if (Phase == 1)
                {
                    // Completes only once every ped is out of this group's vehicle.
                    var noneInVehicle = Peds.All(p => p.IsInVehicle(Vehicle) == false);
                    if (noneInVehicle)
                    {
                        CurrentTask.MarkAsComplete();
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
                    // Parks at a roadside point near the destination, keeping the vehicle's
                    // current heading.
                    var parkPos = Main.GetPointOnRoadSide(destination);
                    GetDriverPed()?.Task.ParkVehicle(Vehicle, parkPos, Vehicle.Heading, ParkType.PullOverImmediate, 90f, false);
                    Phase++;
                }
                else if (Phase == 1)
                {
                    if (Vehicle.IsStopped)
                    {
                        CurrentTask.MarkAsComplete();
                    }
                }

                Wait(250);
            });
        }

        public void Delete()
        {
            Vehicle.Delete();
            // Finish runs the base cleanup and then marks the vehicle as no longer needed.
            Finish();
        }

        public override void Finish()
        {
            base.Finish();
            Vehicle.MarkAsNoLongerNeeded();
        }
    }
}
