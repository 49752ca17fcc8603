/*
 * Gang state that makes the group escape from a threat position and then go back to wandering. On
 * Enter, a VehicleGroup with a driveable vehicle boards that vehicle and flees. Any other group,
 * or a VehicleGroup whose vehicle is missing or broken, looks for a nearby driveable vehicle to
 * take, or runs on foot if none is found. Update measures the leader's distance from the threat
 * position on every tick. Once that distance passes the safe distance, the group changes to a
 * fresh WanderState with nothing to ignore.
 */
using GTA;
using BehavioursFramework;
using GTA.Math;
using System.Linq;
using GTA.Native;

namespace RespectMoneyPower.Behaviours.States
{
    public class FlightState : GangGroupState
    {
        private readonly Vector3 threatPosition;
        /// <summary>
        /// When this is null, on-foot members flee from threatPosition instead; the value is also
        /// passed to EnterVehicleAiming.
        /// </summary>
        private readonly Ped threatEntity; // optional specific threat (like a player or rival gang)
        /// <summary>
        /// The flight is complete once the leader is farther than the safe distance from the threat
        /// position.
        /// </summary>
        private readonly float safeDistance = 200f; // Distance to consider "safe"
        /// <summary>
        /// Once set, this is never cleared, so the change to WanderState is attempted on every
        /// later Update.
        /// </summary>
        private bool isFlightComplete = false;

        private bool isVehicleGroup;

        public FlightState(GangGroup gangGroup, Vector3 threatPosition, Ped threatEntity = null) : base(gangGroup)
        {
            this.threatPosition = threatPosition;
            this.threatEntity = threatEntity;

            // Decided once at construction; Enter uses it to choose between the vehicle escape and
            // the on-foot escape.
            isVehicleGroup = Behaviour is VehicleGroup;
        }

        public override void Enter()
        {
            if (isVehicleGroup)
            {
                HandleVehicleGroupEscape();
            }
            else
            {
                HandlePedGroupEscape();
            }
        }

        public override void Update()
        {
            var leader = Behaviour.GetLeaderPed();
            // A missing leader leaves the flag unchanged, so the group keeps fleeing. Example: a
            // leader 201 units from the threat, against the safe distance of 200, completes the
            // flight.
            if (leader != null && leader.Position.DistanceTo(threatPosition) > safeDistance)
            {
                isFlightComplete = true;
            }

            if (isFlightComplete)
            {
                TransitionToSafeState();
            }
        }

        private void HandleVehicleGroupEscape()
        {
            // VehicleGroup-specific escape logic
            var vehicleGroup = Behaviour as VehicleGroup;

            if (vehicleGroup?.Vehicle != null && vehicleGroup.Vehicle.IsDriveable)
            {
                // The board task is queued before the flee task; 2f is passed through to
                // EnterVehicle unchanged.
                vehicleGroup.AddTask(vehicleGroup.EnterVehicle(2f));
                vehicleGroup.AddTask(vehicleGroup.FleeFrom(threatPosition));
            }
            else
            {
                HandlePedGroupEscape(); // Fallback to on-foot escape if vehicle is invalid
            }
        }

        private void HandlePedGroupEscape()
        {
            var leader = Behaviour.GetLeaderPed();

            // Searches an 80-unit radius, nearest vehicle first, so the closest match wins. The
            // group count minus one leaves the driver seat for the leader, so a group of 4 needs
            // at least 3 passenger seats.
            var vehicle = World.GetNearbyVehicles(leader.Position, 80)
                               .OrderBy(vehicle => vehicle.Position.DistanceTo(leader.Position))
                               .FirstOrDefault(vehicle => vehicle.IsDriveable && vehicle.PassengerCapacity >= Behaviour.Count - 1 && vehicle.IsSeatFree(VehicleSeat.Driver));

            if (vehicle != null) // Found nearby vehicle
            {
                // Tasks are cleared first so the enter and flee tasks are the only ones queued.
                Behaviour.ClearTasks();
                Behaviour.AddTask(Behaviour.EnterVehicleAiming(vehicle, threatEntity)); // fires out of window while entering vehicle
                Behaviour.AddTask(Behaviour.FleeFrom(vehicle, threatPosition));
            }
            else
            {
                // If no vehicle, set them to run on foot
                foreach (var member in Behaviour.Members)
                {
                    // With a known threat ped, members flee from that ped rather than from the
                    // fixed position.
                    if (threatEntity != null)
                    {
                        member.Ped.Task.FleeFrom(threatEntity);
                    }
                    else
                    {
                        member.Ped.Task.FleeFrom(threatPosition);
                    }
                }

            }
        }

        private void TransitionToSafeState()
        {
            Behaviour.ChangeState(new WanderState(Behaviour));
        }

        protected override void HandleTransitions()
        {
            base.HandleTransitions();
        }
    }
}
