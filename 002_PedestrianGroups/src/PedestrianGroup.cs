/*
 * Coordinates a leader ped and its followers as one group. The constructor gives each follower a
 * formation slot and starts in WalkingState. Each Process call runs the base behaviour, the
 * current state's Update and the chat scheduler, then drops finished followers before processing
 * the rest. State changes go through ChangeState, which also resets the chat flag, and at most one
 * chat runs at a time, with a random pause after each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Math;
using GTA.Native;
using BehavioursFramework;

namespace PedestrianGroups
{
    public sealed class PedestrianGroup : GroupBehaviour
    {
        private bool isChatting;
        private Follower chatSpeaker;

        public Ped Leader { get; private set; }
        public List<Follower> Followers { get; }
        public PedestrianGroupState CurrentState { get; private set; }
        private readonly GameTimer chatTimer = new GameTimer();

        /// <summary>
        /// The base gets a new list holding the followers plus the leader, so the caller's list is
        /// not changed. offsets[i] belongs to followers[i].
        /// </summary>
        public PedestrianGroup(Ped leader, List<Ped> followers) : base(new List<Ped>(followers) { leader })
        {
            Leader = leader;
            Followers = new List<Follower>();
            var offsets = GenerateFormationOffsets(followers.Count);

            for (int i = 0; i < followers.Count; i++)
            {
                Followers.Add(new Follower(followers[i], offsets[i]));
            }

            ChangeState(new WalkingState(this));
        }

        public override void Process()
        {
            base.Process();
            CurrentState?.Update();
            HandleGroupChat();
            // Removal comes before the loop, so finished followers are not processed and are out
            // of the next tick's chat picks and ShouldTerminate check.
            Followers.RemoveAll(m => m.IsFinished);

            foreach (var follower in Followers)
            {
                follower.Process();
            }
        }

        public void ChangeState(PedestrianGroupState newState)
        {
            CurrentState?.Exit();
            CurrentState = newState;
            // Entering a state clears every follower's tasks, so a running chat ends with them.
            isChatting = false;
            CurrentState?.Enter();
        }

        private void HandleGroupChat()
        {
            // A chat whose speaker has finished (its ped died) never completes, so it ends here.
            if (isChatting && chatSpeaker.IsFinished) isChatting = false;
            // Two followers are needed because the listener must differ from the speaker; with
            // only one, the pick loop below could never end.
            if ((isChatting || chatTimer.IsWaiting) || Followers.Count < 2) return;

            var rnd = new Random();
            var speakerIndex = rnd.Next(Followers.Count);
            int listenerIndex;
            do
            {
                listenerIndex = rnd.Next(Followers.Count);
            }
            while (listenerIndex == speakerIndex);

            var speaker = Followers[speakerIndex];
            chatSpeaker = speaker;
            var listener = Followers[listenerIndex];
            var chatTask = speaker.ChatWithGroupMember(listener);

            chatTask.TaskCompleted += () =>
            {
                isChatting = false;
                // The upper bound of Next is exclusive, so the pause before another chat can start
                // is 5000 to 9999 ms.
                chatTimer.Wait(rnd.Next(5000, 10000));
            };

            // isChatting stays true until the task completes or is dropped, so only one chat runs
            // at a time.
            speaker.AddTask(chatTask);
            isChatting = true;
        }

        /// <summary>
        /// Slots are (right, forward) offsets. A single follower stands on a random side, 1.25 out
        /// and 0.3 ahead. Three followers fill one front side at random, plus two rear slots 1.0
        /// behind. Two and four use fixed slots. Any other count, including 0 (empty list) and 5 or
        /// more, alternates left and right at 1.5, with each pair 0.5 further back: index 3 is row
        /// 1 at (1.5, -0.5), and index 4 is row 2 at (-1.5, -1.0).
        /// </summary>
        public static List<Vector2> GenerateFormationOffsets(int followers)
        {
            var offsets = new List<Vector2>();
            var rnd = new Random();

            switch (followers)
            {
                case 1:
                    offsets.Add(new Vector2(rnd.Next(2) == 0 ? -1.25f : 1.25f, 0.3f));
                    break;
                case 2:
                    offsets.Add(new Vector2(-1.25f, 0.3f));
                    offsets.Add(new Vector2(1.25f, 0.3f));
                    break;
                case 3:
                    if (rnd.NextDouble() > 0.5)
                    {
                        offsets.Add(new Vector2(-1.25f, 0.3f));
                    }
                    else
                    {
                        offsets.Add(new Vector2(1.25f, 0.3f));
                    }
                    offsets.Add(new Vector2(-0.75f, -1.0f));
                    offsets.Add(new Vector2(0.75f, -1.0f));
                    break;
                case 4:
                    offsets.Add(new Vector2(-1.25f, 0.3f));
                    offsets.Add(new Vector2(1.25f, 0.3f));
                    offsets.Add(new Vector2(-0.75f, -1.0f));
                    offsets.Add(new Vector2(0.75f, -1.0f));
                    break;
                default:
                    for (int i = 0; i < followers; i++)
                    {
                        var row = i / 2;
                        var side = (i % 2 == 0) ? -1 : 1;
                        offsets.Add(new Vector2(side * 1.5f, -0.5f * row));
                    }
                    break;
            }

            return offsets;
        }

        protected override bool ShouldTerminate()
        {
            // TrueForAll is true on an empty list, so the group also ends once every follower has
            // been removed.
            return Leader == null || Followers.TrueForAll(f => f.Ped.IsDead);
        }
    }
}
