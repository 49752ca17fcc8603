/*
 * Checks the behaviours framework and pedestrian groups against the StandIn world. It covers the
 * task order, waits and termination of a GroupBehaviour, the pruning of dead peds, and how a
 * PedestrianGroup places its followers and switches between walking and idle. Each test resets
 * StandIn inside Harness.Fresh, then drives progress itself by calling Process and running frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BehavioursFramework;
using GTA;
using GTA.Math;
using PedestrianGroups;
using Xunit;
using Task = BehavioursFramework.Task;

namespace RespectMoneyPower.Tests
{
    public class FrameworkTests
    {
        /// <summary>
        /// A minimal GroupBehaviour whose ShouldTerminate returns Stop, so the test decides when
        /// termination can fire.
        /// </summary>
        private class Probe : GroupBehaviour
        {
            public bool Stop;

            public Probe(List<Ped> peds) : base(peds) { }

            protected override bool ShouldTerminate() => Stop;
        }

        [Fact]
        public void BehaviourRunsTasksInOrderHonoursWaitsAndTerminates()
        {
            Harness.Fresh(() =>
            {
                StandIn.Reset();
                StandIn.Frames(1);
                var log = new List<string>();
                var probe = new Probe(new List<Ped>());
                int completed = 0;
                probe.BehaviourCompleted += () => completed++;
                // The second task logs "b" plus its Phase before incrementing it and completes at
                // Phase 2, so it has to run twice, leaving "b0" and then "b1".
                probe.AddTask(
                    new Task(() => { log.Add("a"); probe.CurrentTask.MarkAsComplete(); probe.Wait(500); }),
                    new Task(() => { log.Add("b" + probe.CurrentTask.Phase++); if (probe.CurrentTask.Phase == 2) probe.CurrentTask.MarkAsComplete(); }));
                // The second call falls inside the 500 ms wait, so only "a" is logged and no
                // completion has been reported yet.
                probe.Process();
                probe.Process();
                Assert.Equal(new[] { "a" }, log);
                Assert.Equal(0, completed);
                // The wait ends strictly after 500 ms; until then not even termination is checked.
                probe.Stop = true;
                // Even with Stop set, the behaviour is still unfinished after ten frames, which
                // shows the wait has not ended.
                StandIn.Frames(10);
                probe.Process();
                Assert.False(probe.IsFinished);
                probe.Stop = false;
                StandIn.Frames(1);
                probe.Process();
                probe.Process();
                Assert.Equal(new[] { "a", "b0", "b1" }, log);
                // The last task done, the behaviour reports it is complete.
                Assert.Null(probe.CurrentTask);
                // BehaviourCompleted fired once, when the last task finished, even though the
                // behaviour itself has not terminated.
                Assert.Equal(1, completed);
                probe.Stop = true;
                // With no task left, Stop now finishes the behaviour, and the log shows that no
                // task ran again.
                probe.Process();
                Assert.True(probe.IsFinished);
                Assert.Equal(3, log.Count);
            });
        }

        [Fact]
        public void GroupBehaviourDropsItsDeadPeds()
        {
            Harness.Fresh(() =>
            {
                StandIn.Reset();
                StandIn.Frames(1);
                Ped alive = StandIn.Spawn(PedHash.Famfor01GMY, Vector3.Zero);
                Ped dead = StandIn.Spawn(PedHash.Famfor01GMY, Vector3.Zero);
                dead.IsPersistent = true;
                // The dead ped is listed first and is killed only after the group is built, so the
                // pruning has to happen in Process. Dropping the ped also clears its persistence.
                var probe = new Probe(new List<Ped> { dead, alive });
                StandIn.Kill(dead);
                probe.Process();
                Assert.Equal(new[] { alive }, probe.Peds);
                Assert.Equal(alive, probe.GetLeaderPed());
                Assert.False(dead.IsPersistent);
            });
        }

        [Fact]
        public void PedestrianGroupGivesEachFollowerASlotAndSwitchesBetweenWalkingAndIdle()
        {
            Harness.Fresh(() =>
            {
                StandIn.Reset();
                StandIn.Frames(1);
                Ped leader = StandIn.Spawn(PedHash.Famfor01GMY, new Vector3(10, 10, 0));
                var peds = Enumerable.Range(0, 5).Select(i => StandIn.Spawn(PedHash.Famfor01GMY, new Vector3(i, 0, 0))).ToList();
                var group = new PedestrianGroup(leader, peds);
                // Followers keep the input order and each gets its own slot; the fifth sits at
                // (-1.5, -1).
                Assert.Equal(peds, group.Followers.Select(f => f.Ped));
                Assert.Equal(5, group.Followers.Select(f => f.RelativeOffset).Distinct().Count());
                Assert.Equal(new Vector2(-1.5f, -1f), group.Followers[4].RelativeOffset);
                Assert.IsType<WalkingState>(group.CurrentState);

                // The leader stands still: the followers walk to their slots beside it.
                group.Process();
                Assert.IsType<IdleState>(group.CurrentState);
                Assert.All(peds, p => Assert.Equal("GoStraightTo", p.TaskName));

                // The leader walks: the followers follow it again.
                StandIn.Move(leader, new Vector3(12, 10, 0));
                // Moving the leader two metres is enough for the next Process to switch back to
                // walking.
                group.Process();
                Assert.IsType<WalkingState>(group.CurrentState);
                Assert.All(peds, p => Assert.Equal("FollowToOffsetFromEntity", p.TaskName));
                // The chat that the switch dropped is over: a follower starts a new one, and
                // another does when that speaker dies.
                Follower speaker = Assert.Single(group.Followers, f => f.CurrentTask != null);
                StandIn.Kill(speaker.Ped);
                for (int i = 0; i < 3; i++)
                {
                    group.Process();
                }
                Assert.Single(group.Followers, f => f.CurrentTask != null && f != speaker);
                // The leader has not moved since, so two frames later the group settles back to
                // idle.
                StandIn.Frames(2);
                group.Process();
                Assert.IsType<IdleState>(group.CurrentState);
            });
        }
    }
}
