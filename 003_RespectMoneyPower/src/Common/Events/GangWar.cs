/*
 * Runs a gang war around the player. The constructor builds a warzone at the player's position and
 * places The Families and one rival gang on it. Process then advances the warzone and, once the
 * GameTimer has ended, deploys a vehicle group from each eligible deployment point. Each
 * deployment uses up one of its gang's reinforcement points, adds the group to the shared object
 * pool and sets hostility again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BehavioursFramework;
using GTA;
using GTA.Math;
using GTA.UI;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Common.Map;
using RespectMoneyPower.Models;
using Ped = GTA.Ped;

namespace RespectMoneyPower.Common.Events
{
    public class GangWar : Event
    {
        private readonly Warzone warzone;
        
        private readonly GameTimer timer = new();

        public List<CombatVehicle> VehicleGroups { get; }

        /// <summary>
        /// Always false, so this event never asks to be terminated.
        /// </summary>
        protected override bool ShouldTerminate() => false;

        public GangWar()
        {
            VehicleGroups = new List<CombatVehicle>();
            
            warzone = new Warzone((Vector2)Game.Player.Character.Position, 4, 4);
            
            var families = Main.FindGangByName("The Families");
            // Random.Next(Count) gives an index from 0 to Count-1, so The Families needs at least
            // one turf; the rival is whatever GetMissionTargetGang returns for that turf.
            var rivalGang = families.GetMissionTargetGang(families.Turves[Main.Random.Next(families.Turves.Count)]);
            // Each gang starts from a random point inside its first turf.
            warzone.GenerateBattlefield(new List<(Gang gang, Vector2 position)>
            {
                (families, families.Turves[0].Area.GetRandomPoint()), (rivalGang, rivalGang.Turves[0].Area.GetRandomPoint())
            });
          
            SetRelationshipHostility();
        }
        
        protected override void Start()
        {

        }

        public override void Process()
        {
            base.Process();
            warzone.Process();

            if (timer.Ended)
            {
                foreach (var deployPoint in warzone.DeploymentPoints)
                {
                    if (warzone.ReinforcementPoints[deployPoint.Gang] <= 0
                        || !deployPoint.IsValid
                        || deployPoint.Deployed
                        || !deployPoint.Deploy(out var deployedGroup))
                        continue;
                    VehicleGroups.Add(deployedGroup);
                    Main.ObjectPool.Add(deployedGroup);
                    // Run again after every add so the new group hates each group of another gang
                    // already present; pairs that were already set are simply set again.
                    SetRelationshipHostility();
                    warzone.ReinforcementPoints[deployPoint.Gang]--;
                    Notification.PostTicker($"Spawned {deployedGroup.Vehicle.Model}", false, true);
                }
            };
            
            timer.Wait(500);
        }

        private void SetRelationshipHostility()
        {
            foreach (var group in VehicleGroups)
            {
                // Groups of the same gang are skipped, and because every group is visited as the
                // source, both directions of each rival pair get Hate.
                var opposingGroups = VehicleGroups
                    .Where(g => g != group && g.Gang != group.Gang);

                foreach (var opposing in opposingGroups)
                {
                    group.RelationshipGroup.SetRelationshipBetweenGroups(
                        opposing.RelationshipGroup, GTA.Relationship.Hate, true);
                }
            }
        }

    }
}
