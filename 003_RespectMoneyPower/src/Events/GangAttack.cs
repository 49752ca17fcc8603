/*
 * Runs a multi-car assault on a turf: two or three vehicle squads of an enemy gang drive to the
 * turf's vulnerable position, dismount and fight. Each squad's Arrived event switches it to a
 * dismounted attack and restarts the shared combat timer and kill goal. Update processes every
 * squad. Once combat has begun, it retreats all squads either when enough target-gang peds lie
 * dead nearby or when the timer runs out. Finish then waits until every squad reports finished
 * before finishing them, removing the relationship group and leaving the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Models;
using BehavioursFramework;
using GTA;
using GTA.Math;
using RespectMoneyPower.Logic;

namespace RespectMoneyPower.Events
{
    public class GangAttack : Event
    {
        private readonly List<VehicleSquad> vehicleSquads = new List<VehicleSquad>();
        private readonly Gang gang;
        private readonly Turf turf;
        private RelationshipGroup relationshipGroup;
        private int killGoal;
        private bool startedCombat;
        private GameTimer combatTimer;
        private Vector3 targetPosition;
        private Gang targetGang;
        private bool finished;

        private GangAttack(Gang gang, Turf turf)
        {
            this.gang = gang;
            this.turf = turf;
        }

        public static bool Start(Turf turf)
        {
            // choose a gang thats enemies with turf owner
            var gang = turf.Gang.GetMissionTargetGang(turf);
            var gangAttack = new GangAttack(gang, turf);
            gangAttack.targetPosition = turf.GetVulnerablePosition();
            gangAttack.targetGang = turf.Gang;

            gangAttack.relationshipGroup = World.AddRelationshipGroup($"{turf.Gang.Name.ToUpper()}_ATTACK");
            gangAttack.relationshipGroup.SetRelationshipBetweenGroups(turf.Gang.RelationshipGroup, GTA.Relationship.Respect, true);

            if (gangAttack.Start())
            {
                Main.ObjectPool.Add(gangAttack);
                return true;
            }
            return false;
        }

        protected override bool Start()
        {
            // Random.Next(2, 4) returns 2 or 3; failed spawns just reduce the number of squads.
            var count = Random.Next(2, 4);
            var isFirst = true;
            
            
            var pos = turf.GetVulnerablePosition();
            var spawnPos = pos;
            for (var i = 0; i < count; i++)
            {
                // Only the first successfully created squad gets isFirst = true; later squads
                // spawn at the next street position past the previous vehicle.
                var vehicleSquad = VehicleSquad.TryCreate(gang, spawnPos, isFirst, relationshipGroup, targetGang, true, true);
                if (vehicleSquad != null)
                {
                    isFirst = false;
                    spawnPos = World.GetNextPositionOnStreet(vehicleSquad.Vehicle.Position, true);
                    vehicleSquad.DriveTo(pos, 15, 20);
                    vehicleSquad.Arrived += OnArrived;
                    vehicleSquads.Add(vehicleSquad);
                }
            }
            return vehicleSquads.Count != 0;
        }

        public override void Update()
        {
            foreach (var squad in vehicleSquads)
            {
                squad.Process();
            }

            if (startedCombat)
            {
                if (!combatTimer.Ended)
                {
                    // This counts every dead ped of the target gang's models within 200 units of
                    // targetPosition, whoever killed them.
                    var deads = World.GetNearbyPeds(targetPosition, 200, targetGang.PedModels)
                        .Where(p => p.IsDead);
                    if (deads.Count() > killGoal)
                    {
                        foreach (var squad in vehicleSquads)
                        {
                            squad.Cheer();
                        }
                        Retreat();
                    }
                }
                else
                {
                    Retreat();
                }
            }

            if (finished || vehicleSquads.All(x => x.Finished))
            {
                Finish();
            }
        }

        /// <summary>
        /// The state check keeps repeated calls from resetting squads that already flee.
        /// </summary>
        private void Retreat()
        {
            foreach (var squad in vehicleSquads)
            {
                if (squad.State != SquadState.Fleeing)
                {
                    squad.State = SquadState.Fleeing;
                    squad.Phase = 0;
                    squad.Wait(1000);
                    
                }
            }
            finished = true;

        }
        private void OnArrived(object sender, EventArgs e)
        {
            var squad = (VehicleSquad)sender;
            if (squad != null)
            {
                squad.State = SquadState.DismountedAttack;
                squad.Phase = 0;
                startedCombat = true;
                
                // 100 to 899 times 100 gives 10,000 to 89,900 ms; each arriving squad replaces the
                // timer, so the last arrival sets when combat ends.
                var duration = (Random.Next(100, 900)) * 100;
                combatTimer = new GameTimer(duration);

                var peds = World.GetNearbyPeds(targetPosition, 125, targetGang.PedModels)
                    .Where(p => p.IsAlive);
                // Random.Next(n) returns 0 to n-1, then halved and truncated: with 9 living
                // targets the goal is 0 to 4, and with none it is 0, so a single dead target then
                // suffices.
                killGoal = (int)(Random.Next(peds.Count()) * 0.5f);
            }
        }

        public override void Finish()
        {
            // Until all squads are finished this does nothing, and Update calls it again each
            // tick.
            if (vehicleSquads.All(v => v.Finished))
            {
                foreach (var squad in vehicleSquads)
                {
                    squad.Finish();
                }

                relationshipGroup.Remove();
                Main.ObjectPool.Remove(this);
            }
        }
    }
}
