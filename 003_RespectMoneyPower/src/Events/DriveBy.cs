/*
 * Sends a carload of gang members to shoot from their vehicle at either a turf's vulnerable spot
 * or a specific ped, then flee. Each static Start serves one target kind and creates its own
 * relationship group before the shared instance Start spawns the squad and subscribes OnArrived.
 * On arrival the crew opens fire for a random window, after which Update switches the squad to
 * fleeing. Once the squad reports finished, Update calls Finish, which removes the group and takes
 * the event out of the pool.
 */
using System;
using System.Linq;
using Behaviours = RespectMoneyPower.Behaviours;
using BehavioursFramework;
using GTA;
using GTA.Math;
using GTA.Native;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Models;

namespace RespectMoneyPower.Events
{
    public class DriveBy : Event
    {
        private readonly Gang gang;
        private readonly Turf turf;
        private VehicleSquad squad;
        private RelationshipGroup relationshipGroup;
        private bool startedCombat;
        private GameTimer combatTimer;
        private GameTimer endTimer;
        private Vector3 targetPosition;
        private Gang targetGang;
        private Ped targetPed;
        private bool finished;

        private DriveBy(Gang gang, Turf turf = null)
        {
            this.gang = gang;
            this.turf = turf;
        }

        public static bool Start(Turf turf)
        {
            var availableGangs = Main.PlayableGangs.Where(x => x != turf.Gang).ToList();
            // The shooters come from the gang that the turf owner's GetMissionTargetGang picks,
            // and the turf owner becomes the target gang.
            var gang = turf.Gang.GetMissionTargetGang(turf);
            var driveby = new DriveBy(gang, turf);
            driveby.targetPosition = turf.GetVulnerablePosition();
            driveby.targetGang = turf.Gang;

            driveby.relationshipGroup = World.AddRelationshipGroup($"{turf.Gang.Name.ToUpper()}_DRIVEBY");
            // Mutual respect with the shooters' own gang is set up before the squad spawns.
            driveby.relationshipGroup.SetRelationshipBetweenGroups(gang.RelationshipGroup, GTA.Relationship.Respect, true);

            if (driveby.Start())
            {
                Main.ObjectPool.Add(driveby);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ped-targeted form: turf stays null and the group is named after the sending gang.
        /// </summary>
        public static bool Start(Ped targetPed, Gang targetGang, Gang gang)
        {
            var driveby = new DriveBy(gang);
            driveby.targetPed = targetPed;
            driveby.targetGang = targetGang;
            driveby.relationshipGroup = World.AddRelationshipGroup($"{gang.Name.ToUpper()}_DISPATCH");

            if (driveby.Start())
            {
                Main.ObjectPool.Add(driveby);
                return true;
            }
            return false;
        }

        protected override bool Start()
        {
            // For the turf form the vulnerable position is queried again here, so it may differ
            // from the targetPosition stored by Start(Turf).
            var pos = targetPed != null ? targetPed.Position : turf.GetVulnerablePosition();

            squad = VehicleSquad.TryCreate(gang, pos, true, relationshipGroup, targetGang, false, true);
            if (squad != null)
            {
                if (targetPed != null)
                {
                    squad.DriveTo(targetPed, 5, 25);
                }
                else
                {
                    squad.DriveTo(pos, 5, 25);
                }

                squad.Arrived += OnArrived;
                return true;
            }
            return false;
        }

        public override void Update()
        {
            squad.Process();

            if (startedCombat)
            {
                if (combatTimer.Ended)
                {
                    Flee();
                }
            }

            if (finished || squad.Finished)
            {
                Finish();
            }
        }

        private void OnArrived(object sender, EventArgs e)
        {
            if (squad != null)
            {
                DriveByShoot();

                squad.State = SquadState.Waiting;
                squad.Phase = 0;
                startedCombat = true;

                // Random.Next(15, 51) yields 15 to 50, so shooting lasts 1500 to 5000 ms; a roll
                // of 30 gives 3000 ms.
                var duration = (Random.Next(15, 51)) * 100;
                combatTimer = new GameTimer(duration);
            }
        }

        private void Flee()
        {
            // Update calls this on every tick after the timer ends; the state check keeps the
            // squad phase from being reset and the one-second pause from being applied again.
            if (squad.State != SquadState.Fleeing)
            {
                squad.State = SquadState.Fleeing;
                squad.Phase = 0;
                squad.Wait(1000);
            }
        }

        public override void Finish()
        {
            // Acts only once the squad has finished, then removes the group created by the static
            // Start.
            if (squad.Finished)
            {
                relationshipGroup.Remove();
                Main.ObjectPool.Remove(this);
            }
        }

        private void DriveByShoot()
        {
            var driver = squad.Driver;
            var vehicle = squad.Vehicle;
            // The driver keeps moving at road speed while the other occupants fight, so the car
            // does not stop at the target.
            driver.Task.CruiseWithVehicle(vehicle, Main.GetRoadSpeed(vehicle.Position), DrivingStyle.AvoidTrafficExtremely);

            if (targetPed == null)
            {
                squad.RegisterHatedPeds();
            }
            else
            {
                // With a ped target the squad's group is set to hate the player's group in both
                // directions instead of registering hated peds.
                relationshipGroup.SetRelationshipBetweenGroups(Player.RelationshipGroup, GTA.Relationship.Hate, true);
            }
            
            foreach (var ped in squad.Peds)
            {
                ped.SetConfigFlag(123, true);
                Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES, ped, 3, false);
                ped.Task.FightAgainstHatedTargets(ped.SeeingRange);

                // Seat indices start at -1 for the driver, so adding one maps each ped's seat to
                // the matching window index, e.g. driver -1 to window 0.
                var index = (int)ped.SeatIndex + 1;
                vehicle.Windows[(VehicleWindowIndex)index].RollDown();
            }
        }
    }

}
