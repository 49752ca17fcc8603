/*
 * Gang state where the leader wanders and the other peds follow it as a PedestrianGroup while the
 * group watches for the player or a rival group to confront. Each update either falls back to the
 * group's wandering state when the leader is gone or dead, or processes the group and checks
 * transitions. Peds passed in as targetsToIgnore, such as those just confronted, are never picked
 * as targets by this state.
 */
using RespectMoneyPower.Behaviours;
using GTA;
using System.Linq;
using BehavioursFramework;
using RespectMoneyPower.Common;
using GTA.Math;
using PedestrianGroups;
using RespectMoneyPower.Models;
using System.Collections.Generic;
using System;

namespace RespectMoneyPower.Behaviours.States
{
    public class WanderState : GangGroupState
    {
        private PedestrianGroup group;

        private Ped leader;
        private readonly List<Ped> targetsToIgnore = [];

        /// <summary>
        /// Only TauntState is whitelisted, so CanTransitionTo&lt;TauntState&gt; gates the player
        /// check below.
        /// </summary>
        protected override HashSet<Type> AllowedTransitions => [typeof(TauntState)];

        public WanderState(GangGroup behaviour, List<Ped> targetsToIgnore = null) : base(behaviour)
        {
            if (targetsToIgnore is not null)
                this.targetsToIgnore.AddRange(targetsToIgnore);
        }

        public override void Enter()
        {
            leader = Behaviour.GetLeaderPed();

            if (leader is not null)
            {
                leader.Task.ClearAll();
                leader.Task.Wander(40000, false);
                // Every ped except the leader becomes a follower.
                group = new PedestrianGroup(leader, Behaviour.Peds.Where(p => p != leader).ToList());
            }
        }

        public override void Update()
        {
            if (leader == null || !leader.Exists() || leader.IsDead)
            {
                Behaviour.SetWanderingState();
            }
            else
            {
                group?.Process();
                HandleTransitions();
            }
        }

        protected override void HandleTransitions()
        {
            base.HandleTransitions();

            var player = Game.Player.Character;
            // Needs a gang other than the player's, the player on foot and not ignored, and some
            // member within 20 units who can see the player.
            if (Behaviour.Gang != Main.PlayerGang && CanTransitionTo<TauntState>() && !targetsToIgnore.Contains(player) && !player.IsInVehicle() && IsPlayerNearby(PlayerProximityThreshold))
            {
                Models.Relationship relationship = Behaviour.Gang.PlayerRelationship;

                if (relationship.Category == RelationshipCategory.Tense || relationship.Category == RelationshipCategory.Hostile)
                {
                    // For a Tense or Hostile relationship, 40% of these checks rob the player. The
                    // other 60%, and every other category, fall through to taunting.
                    if (Main.Random.NextDouble() < 0.40)
                    {
                        Behaviour.SetRobberyState([player]);
                        return;
                    }
                }
                Behaviour.SetTauntingState([player]);
            }
            else if (Common.GangSpawner.GetClosestRivalGroup(Behaviour, RivalGangProximityThreshold, out var closestRivalGroup) && !closestRivalGroup.Peds.Any(targetsToIgnore.Contains))
            {
                // A rival group is skipped if any one of its peds is in the ignore list.
                Behaviour.ChangeState(new TauntState(Behaviour, closestRivalGroup));
            }
        }

        public override void Exit()
        {
            leader?.Task.ClearAll();
        }
    }
}
