/*
 * Implements the group's two modes, switching on whether the leader is walking. WalkingState puts
 * followers on the follow task and adjusts their speed each update, while IdleState sends them to
 * stand at their slots. Each Enter re-tasks every follower. Both concrete states override Exit
 * with an empty body, so the base Cleanup does not run when leaving them.
 */
using GTA;
using GTA.Native;
using System;
using System.Collections.Generic;
using BehavioursFramework;

namespace PedestrianGroups
{
    public class WalkingState : PedestrianGroupState
    {
        public WalkingState(PedestrianGroup behaviour) : base(behaviour) {}

        public override void Enter()
        {
            foreach (var follower in Behaviour.Followers)
            {
                follower.FollowLeader(Behaviour.Leader);
            }
        }

        public override void Update()
        {
            foreach (var follower in Behaviour.Followers)
            {
                follower.MatchSpeed(Behaviour.Leader);
            }

            if (!Behaviour.Leader.IsWalking)
            {
                Behaviour.ChangeState(new IdleState(Behaviour));
            }
        }

        public override void Exit() {}
    }

    public class IdleState : PedestrianGroupState
    {
        public IdleState(PedestrianGroup behaviour) : base(behaviour) {}

        public override void Enter()
        {
            foreach (var follower in Behaviour.Followers)
            {
                follower.WaitNextToLeader(Behaviour.Leader);
            }
        }

        public override void Update()
        {
            if (Behaviour.Leader.IsWalking)
            {
                Behaviour.ChangeState(new WalkingState(Behaviour));
            }
        }

        public override void Exit() {}
    }

    public abstract class PedestrianGroupState : BehaviourState<PedestrianGroup>
    {
        protected const float CrossRoadProximityThreshold = 5.0f;

        protected virtual HashSet<Type> AllowedTransitions => new HashSet<Type>
        {
            typeof(WalkingState),
            typeof(IdleState)
        };

        protected PedestrianGroupState(PedestrianGroup behaviour) : base(behaviour) { }

        /// <summary>
        /// False when T is not in AllowedTransitions or the group is already in a T, so
        /// HandleTransitions does not re-enter WalkingState.
        /// </summary>
        protected bool CanTransitionTo<T>() where T : PedestrianGroupState
        {
            return AllowedTransitions.Contains(typeof(T)) &&
                   !(Behaviour.CurrentState is T);
        }

        protected bool IsLeaderWaitingToCrossRoad()
        {
            var leader = Behaviour.Leader;
            // A stopped leader, or one using the road-crossing wait scenario, counts as waiting; a
            // null leader does not.
            return leader != null && (leader.IsStopped || IsPedPlayingScenario(leader, "code_human_cross_road_wait"));
        }

        protected bool IsPedPlayingScenario(Ped ped, string scenario)
        {
            return Function.Call<bool>(Hash.IS_PED_USING_SCENARIO, ped, scenario);
        }

        protected virtual void Cleanup()
        {
            Behaviour.ClearTasks();
        }

        /// <summary>
        /// Waiting is checked first and switches to a fresh IdleState even when already idle. A
        /// walking leader switches state only if the group is not already walking.
        /// </summary>
        protected virtual void HandleTransitions()
        {
            if (IsLeaderWaitingToCrossRoad())
            {
                Behaviour.ChangeState(new IdleState(Behaviour));
            }
            else if (Behaviour.Leader.IsWalking && CanTransitionTo<WalkingState>())
            {
                Behaviour.ChangeState(new WalkingState(Behaviour));
            }
        }

        public override void Exit()
        {
            Cleanup();
        }
    }
}
