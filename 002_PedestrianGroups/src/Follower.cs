/*
 * Keeps one ped in formation around a leader, using a slot offset in the leader's frame (X to its
 * right, Y ahead). The group calls FollowLeader or WaitNextToLeader to replace the queued task,
 * queues chat tasks built by ChatWithGroupMember, and calls MatchSpeed while walking to nudge the
 * move rate toward the slot. Tasks branch on the inherited Phase counter, doing one step per call
 * until they mark themselves complete.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using BehavioursFramework;

namespace PedestrianGroups
{
    public class Follower : PedBehaviours
    {
        public Vector2 RelativeOffset { get; }
        private float currentMoveRateOverride = 1.0f;
        private readonly GameTimer speedCheckTimer = new GameTimer(500);

        public Follower(Ped ped, Vector2 relativeOffset) : base(ped)
        {
            RelativeOffset = relativeOffset;
        }

        protected override bool ShouldTerminate() => Ped == null || Ped.IsDead;

        /// <summary>
        /// Returns false, with follower null, when no ground height is found under the slot.
        /// Otherwise ped creation is retried with a Script.Yield between attempts, so the caller
        /// waits until a ped exists.
        /// </summary>
        public static bool Create(Ped leader, Vector2 relativeOffset, out Follower follower)
        {
            follower = null;

            var position = CalculateOffsetPosition(leader, relativeOffset);
            if (World.GetGroundHeight(position, out var groundZ))
            {
                position.Z = groundZ;
                Ped ped = null;

                while (ped == null)
                {
                    ped = World.CreateRandomPed(position);
                    Script.Yield();
                }

                ped.PopulationType = EntityPopulationType.RandomAmbient;
                follower = new Follower(ped, relativeOffset);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The queued task runs once. It clears the ped's game tasks, starts a native follow toward
        /// a jittered slot and completes at once, leaving that follow running.
        /// </summary>
        public void FollowLeader(Ped leader)
        {
            ClearTasks();
            AddTask(new Task(() =>
            {
                ClearPedTasks();
                Ped?.Task.FollowToOffsetFromEntity(leader, GetRandomizedOffset(leader), 1.0f, -1, 0.25f, true);
                CurrentTask.MarkAsComplete();
            }));
        }

        public void WaitNextToLeader(Ped leader)
        {
            ClearTasks();
            // The walk target is fixed here, but phase 1 tests arrival against the slot recomputed
            // from the leader's current position. On arrival the ped is sent again with the
            // leader's heading, so it faces the same way.
            var position = GetWaitingPosition(leader);
            AddTask(new Task(() =>
            {
                if (Phase == 0)
                {
                    Ped.Task.ClearAll();
                    Ped.Task.GoStraightTo(position, -1, 0f, 0f);
                    Phase++;
                }
                else if (Phase == 1 && Ped.Position.DistanceTo(GetWaitingPosition(leader)) < 1.5f)
                {
                    Ped.Task.ClearAll();
                    Ped.Task.GoStraightTo(position, -1, leader.Heading, 0f);
                    CurrentTask.MarkAsComplete();
                }
            }));
        }

        /// <summary>
        /// Returned unqueued, for the caller to add to this follower, and stepped by this
        /// follower's Phase. The speaker talks and the task waits for silence. The target then
        /// replies, and once the reply ends both look-ats are cleared.
        /// </summary>
        public Task ChatWithGroupMember(Follower target)
        {
            return new Task(() =>
            {
                switch (Phase)
                {
                    case 0:
                        Ped.Task.LookAt(target.Ped);
                        Ped.PlayAmbientSpeech("CHAT_STATE", SpeechModifier.Force);
                        Phase++;
                        break;
                    case 1:
                        if (!Ped.IsAnySpeechPlaying)
                        {
                            Phase++;
                        }
                        break;
                    case 2:
                        target.Ped.Task.LookAt(Ped);
                        target.Ped.PlayAmbientSpeech("CHAT_RESP", SpeechModifier.Force);
                        Phase++;
                        break;
                    case 3:
                        if (!target.Ped.IsAnySpeechPlaying)
                        {
                            Ped.Task.ClearLookAt();
                            target.Ped.Task.ClearLookAt();
                            CurrentTask.MarkAsComplete();
                        }
                        break;
                }
            });
        }

        public void MatchSpeed(Ped leader)
        {
            // Distance is sampled only when the timer is idle, and the timer is then re-armed for
            // 250 ms, so the rate moves at most 0.025 per sample.
            if (!speedCheckTimer.IsWaiting)
            {
                var targetPosition = CalculateOffsetPosition(leader, RelativeOffset);
                var distance = (Ped.Position - targetPosition).Length();
                AdjustSpeed(distance);
                speedCheckTimer.Wait(250);
            }

            Function.Call(Hash.SET_PED_MOVE_RATE_OVERRIDE, Ped, currentMoveRateOverride);
        }

        /// <summary>
        /// Between 0.5 and 1.0 m the rate holds. Starting from 1.0, a lagging ped reaches the 1.15
        /// cap after six samples. Starting from 1.15, a ped that stays too close needs 26 samples
        /// to reach the 0.5 floor.
        /// </summary>
        private void AdjustSpeed(float distanceToTarget)
        {
            if (distanceToTarget > 1.0f)
            {
                currentMoveRateOverride = System.Math.Min(currentMoveRateOverride + 0.025f, 1.15f);
            }
            else if (distanceToTarget < 0.5f)
            {
                currentMoveRateOverride = System.Math.Max(currentMoveRateOverride - 0.025f, 0.5f);
            }
        }

        /// <summary>
        /// Each axis gets up to ±0.1, so slot (1.25, 0.3) lands within 1.15–1.35 by 0.2–0.4.
        /// </summary>
        private Vector3 GetRandomizedOffset(Ped leader)
        {
            // Seeded from a new Guid, so followers offset in the same tick get their own jitter.
            var rnd = new System.Random(System.Guid.NewGuid().GetHashCode());
            var randomizedOffsetX = (float)(rnd.NextDouble() * 2 - 1) * 0.1f;
            var randomizedOffsetY = (float)(rnd.NextDouble() * 2 - 1) * 0.1f;

            return (Vector3)(RelativeOffset + new Vector2(randomizedOffsetX, randomizedOffsetY));
        }

        private Vector3 GetWaitingPosition(Ped leader)
        {
            return leader.Position + leader.RightVector * RelativeOffset.X + leader.ForwardVector * RelativeOffset.Y;
        }

        /// <summary>
        /// Slot (-1.25, 0.3) resolves to 1.25 left of and 0.3 ahead of the leader.
        /// GetWaitingPosition uses the same formula with this follower's own slot.
        /// </summary>
        private static Vector3 CalculateOffsetPosition(Ped leader, Vector2 relativeOffset)
        {
            return leader.Position + leader.RightVector * relativeOffset.X + leader.ForwardVector * relativeOffset.Y;
        }
    }
}
