/*
 * Base for gang group states. It supplies proximity thresholds and a player-nearby check that
 * needs both distance and line of sight from some member. It also provides a default switch into
 * CombatState once any ped in the group is in combat. Subclasses override AllowedTransitions to
 * whitelist the states that CanTransitionTo accepts, and Exit clears group tasks through Cleanup.
 */
using BehavioursFramework;
using GTA;
using RespectMoneyPower.Common;
using RespectMoneyPower.Helpers;
using RespectMoneyPower.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RespectMoneyPower.Behaviours.States
{
    public abstract class GangGroupState(GangGroup behaviour) : BehaviourState<GangGroup>(behaviour)
    {
        protected const float PlayerProximityThreshold = 20f;
        protected const float RivalGangProximityThreshold = 30f;

        // Override this to specify allowed transitions
        protected virtual HashSet<Type> AllowedTransitions => [typeof(CombatState)];

        protected bool IsPlayerNearby(float distance)
        {
            var player = Game.Player.Character;
            // Needs a single member that is both close enough and able to see the player; a member
            // 15 units away but out of sight gives false.
            return Behaviour.Members.Any(m => m.Position.DistanceTo(player.Position) <= distance && m.CanSeeEntity(player));
        }

        protected bool CanTransitionTo<T>() where T : GangGroupState
        {
            // Returns false when the group is already in state T, so a state is not re-entered.
            return AllowedTransitions.Contains(typeof(T)) && Behaviour.CurrentState is not T;
        }

        protected bool ShouldTransitionToAlertState()
        {
            return IsPlayerNearby(PlayerProximityThreshold);
        }

        protected virtual void Cleanup()
        {
            Behaviour.ClearTasks();
        }

        protected virtual void HandleTransitions()
        {
            if (Behaviour.Peds.Any(p => p.IsInCombat)) Behaviour.ChangeState(new CombatState(Behaviour));
        }

        public override void Exit()
        {
            Cleanup();
        }
    }
}
