/*
 * Sends a gang car to a target ped, has its passengers rob the target on foot and then drives
 * everyone away. Start creates the squad and subscribes OnArrived. Arrival sets the robbing flag,
 * after which each Update advances the DismountAndRob phase machine and processes the per-robber
 * RobberOld behaviours. Once all robbers are back in the car, the event hands the squad to its own
 * fleeing logic, and it leaves the pool once the squad has finished.
 */
using System.Linq;
using BehavioursFramework;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Models;
using GTA;

namespace RespectMoneyPower.Events
{
    public class Robbery : Event
    {
        private const float DistanceToRob = 6;
        private const float FlightDistance = 12;
        private readonly Gang gang;
        private readonly Ped target;
        private VehicleSquad squad;
        private RelationshipGroup relationshipGroup;
        private bool robbing;
        
        GameTimer robberyTimer;

        private GTA.Math.Vector3 targetPosition;
        private Gang targetGang;
        private bool finished;

        private System.Collections.Generic.List<RobberOld> behaviours = new System.Collections.Generic.List<RobberOld>();

        private Robbery(Gang gang, Ped targetPed)
        {
            this.gang = gang;
            target = targetPed;
        }
        public static bool Start(Gang gang, Ped target)
        {
            var robbery = new Robbery(gang, target);

            // The robbers use their gang's own relationship group, which Finish does not remove.
            robbery.relationshipGroup = gang.RelationshipGroup;

            if (robbery.Start())
            {
                Main.ObjectPool.Add(robbery);
                return true;
            }
            return false;
        }
        protected override bool Start()
        {
            var spawnPos = target.Position;
            
            
            squad = VehicleSquad.TryCreate(gang, spawnPos, true, relationshipGroup, targetGang, true, true);
            if (squad != null)
            {
                squad.DriveTo(target, 10, 20);
                squad.Arrived += OnArrived;
                return true;
            }
            return false;
        }
        public override void Update()
        {
            squad.Process();

            if (robbing)
            {
                DismountAndRob();

                foreach (var behaviour in behaviours)
                {
                    behaviour.Process();
                }
            }

            if (finished || squad.Finished)
            {
                Finish();
            }
        }

        private void OnArrived(object sender, System.EventArgs e)
        {
            if (squad != null)
            {
                robbing = true;
                // Resets the event's own phase so DismountAndRob starts at parking.
                Phase = 0;
                squad.State = SquadState.Waiting;
                squad.Phase = 0;
            }
        }
        /// <summary>
        /// One-time switch to fleeing; the state check stops repeated calls from resetting the
        /// squad phase and pause.
        /// </summary>
        private void Flee()
        {
            if (squad.State != SquadState.Fleeing)
            {
                squad.State = SquadState.Fleeing;
                squad.Phase = 0;
                squad.Wait(1000);
            }
        }

        public override void Finish()
        {
            if (squad.Finished)
            {
                Main.ObjectPool.Remove(this);
            }
        }

        private void DismountAndRob()
        {
            switch (Phase)
            {
                // Park vehicle
                case 0:
                    // The driver, if any, pulls over at the player's current position keeping the
                    // vehicle heading; with no driver the phase still advances.
                    squad.Vehicle.Driver?.Task.ParkVehicle(squad.Vehicle, Player.Position, squad.Vehicle.Heading, ParkType.PullOverImmediate, 180, true);
                    Phase++;
                    break;

                case 1:
                    if (squad.Vehicle.IsStopped)
                    {
                        foreach (var ped in squad.Peds)
                        {
                            if (ped != squad.Vehicle.Driver)
                            {
                                var behaviour = new RobberOld(ped, target, squad.Vehicle, true);
                                behaviours.Add(behaviour);
                            }
                        }
                        Phase++;
                    }
                    // The half-second wait runs on each pass through phase 1, so the stop check
                    // repeats every 500 ms; it also pauses squad processing, since Event.Process
                    // skips Update while waiting.
                    Wait(500);
                    
                    break;

                case 2:
                    // If the car held only a driver, no behaviours exist, so this never matches
                    // and the event stays in phase 2.
                    if (behaviours.Any(x => x.State == RobberOld.RobberState.Fleeing))
                    {
                        foreach (var behaviour in behaviours)
                        {
                            behaviour.State = RobberOld.RobberState.Fleeing;
                            behaviour.IsRobbing = false;
                        }
                        Phase++;
                    }
                   
                    break;
                case 3:
                    // Waits until every robber flees and is seated in the squad vehicle before
                    // handing control to the squad; clearing robbing stops this phase machine.
                    if (behaviours.All(x => x.State == RobberOld.RobberState.Fleeing && x.Ped.IsInVehicle(squad.Vehicle)))
                    {
                        squad.State = SquadState.Fleeing;
                        squad.Phase = 0;
                        squad.Wait(1000);
                        robbing = false;
                        Phase++;
                    }
                    break;
            }
        }
    }
}
