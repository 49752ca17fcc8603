/*
 * Drives one gang ped through scripted confrontation steps on behalf of a shared GangGroup.
 * Confront, GoToEntityAiming and Surround return Task objects for a caller to schedule. Taunt
 * instead queues its three tasks itself through AddTask: the staged taunt, the gesture animation,
 * then a final turn and callback. Each task body is re-entered until it calls
 * CurrentTask.MarkAsComplete, and the inherited Phase counter records which step it has reached.
 * The group's speech state is checked before this ped talks, so that members speaking at once are
 * thinned out.
 */
using System;
using BehavioursFramework;
using GTA;
using GTA.Math;
using GTA.Native;

namespace RespectMoneyPower.Behaviours
{
    public class GangMember : PedBehaviours
    {
        /// <summary>
        /// Shared with the other members; its speech state and member count decide whether this ped
        /// speaks and which line it uses.
        /// </summary>
        private readonly GangGroup group;

        public GangMember(Ped ped, GangGroup group) : base(ped)
        {
            this.group = group;
        }

        protected override bool ShouldTerminate()
        {
            return Ped.IsDead;
        }

        /// <summary>
        /// Runs in a single pass. It confronts the ped, and for a non-player target it also calls
        /// the two-argument ConfrontPed with this member's ped. It shouts only if no group member
        /// is already talking, then completes at once.
        /// </summary>
        public Task Confront(Ped ped)
        {
            return new Task(() =>
            {
                ConfrontPed(ped);

                if (!ped.IsPlayer)
                {
                    ConfrontPed(ped, Ped);
                }

                if (!group.IsAnyAmbientSpeechPlaying())
                {
                    // More than two members counts as a crowd: with three members the line is
                    // SURROUNDED, with two it is PROVOKE_GENERIC.
                    if (group.Members.Count > 2)
                    {
                        Ped.PlayAmbientSpeech("SURROUNDED", SpeechModifier.ForceShouted);
                    }
                    else
                    {
                        Ped.PlayAmbientSpeech("PROVOKE_GENERIC", SpeechModifier.ForceShouted);
                    }
                }

                CurrentTask.MarkAsComplete();
            });
        }

        /// <summary>
        /// Issues the native once in phase 0, then on each later pass checks whether the ped is
        /// within stopRange of entityToWalkTo. The task completes only once the ped gets that
        /// close, so an unreachable stopRange keeps it open.
        /// </summary>
        public Task GoToEntityAiming(Entity entityToWalkTo, Entity entityToAimAt, float stopRange)
        {
            const uint walkingflag = 1;
            return new Task(() =>
            {
                if (Phase == 0)
                {
                    Function.Call(
                        Hash.TASK_GO_TO_ENTITY_WHILE_AIMING_AT_ENTITY,
                        Ped,
                        entityToWalkTo,
                        entityToAimAt,
                        2.0f,
                        false,
                        -1f,
                        1082130432,
                        walkingflag,
                        0,
                        0xC6EE6B4C
                    );

                    // Advancing the phase means the native task is issued only once, and later
                    // passes just check the distance.
                    Phase++;
                }
                else if (Ped.Position.DistanceTo(entityToWalkTo.Position) < stopRange)
                {
                    CurrentTask.MarkAsComplete();
                }
            });
        }

        /// <summary>
        /// Queues three tasks rather than returning one: the staged taunt below, the chosen gesture
        /// animation, and a closing task that turns to the target. onTauntStarted fires when the
        /// taunt moves past its first insult; onTauntComplete fires from the closing task.
        /// </summary>
        public void Taunt(Ped ped, Action onTauntStarted, Action onTauntComplete)
        {
            // Seeding from a new Guid's hash gives each call its own seed, so members taunting at
            // the same moment don't pick the same gesture and delays.
            var random = new Random(Guid.NewGuid().GetHashCode());

            string anim;
            string[] animEvents;

            var gender = Ped.Model.IsMalePed ? "m" : "f";
            var clipSet = new ClipSet($"move_{gender}@tough_guy@");

            var speechModifier = ped.IsPlayer ?
                SpeechModifier.ForceShoutedClear : SpeechModifier.ForceShouted;

            if (random.NextDouble() < 0.5)
            {
                anim = "mp_player_int_uppergang_sign_a";
                animEvents = new[] {"mp_player_int_gang_sign_a_enter", "mp_player_int_gang_sign_a_exit"};
            }
            else
            {
                anim = "mp_player_int_upperfinger";
                animEvents = new[] {"mp_player_int_finger_02_enter", "mp_player_int_finger_02_exit"};
            }

            AddTask(
                new Task(
                    () =>
                    {
                        if (Phase == 0)
                        {
                            Ped.Task.LookAt(ped);
                            WaitRandom(random, 500, 2000);
                            // The tough-guy movement clip set is requested here and applied in
                            // phase 1 only if it has loaded by then; otherwise the ped keeps its
                            // usual gait.
                            clipSet.Request();
                            
                            Phase++;
                        }
                        else if (Phase == 1)
                        {
                            ClearPedTasks();
                            Ped.Task.TurnTo(ped);
                            SetFacialExpression("mood_angry_1");

                            if (clipSet.IsLoaded)
                            {
                                Ped.SetMovementClipSet(clipSet);
                            }

                            var distance = Ped.Position.DistanceTo(ped.Position);
                            // A target closer than 6 gets a spoken insult and a farther one a
                            // shouted insult; for example, 4.5 gives GENERIC_INSULT_MED and 10
                            // gives SHOUT_INSULT.
                            var speech = distance < 6 ? "GENERIC_INSULT_MED" : "SHOUT_INSULT";

                            PlayConditionalAmbientSpeech(speech, speechModifier);
                            WaitRandom(random, 2000, 4000);
                            
                            Phase++;
                        }
                        else if (Phase == 2 && !Ped.IsAmbientSpeechPlaying)
                        {
                            onTauntStarted?.Invoke();
                            
                            // Whether the target faces this member within the 90 tolerance decides
                            // the line: a target looking away draws SHOUT_IGNORED, and one facing
                            // the member draws GENERIC_INSULT_HIGH.
                            if (!IsPedFacingPed(ped, Ped, 90))
                            {
                                PlayConditionalAmbientSpeech("SHOUT_IGNORED", speechModifier);
                            }
                            else
                            {
                                PlayConditionalAmbientSpeech("GENERIC_INSULT_HIGH", speechModifier);
                            }

                            if (random.NextDouble() < 0.5)
                            {
                                // The random wait is reused as the follow timeout, so the short
                                // step toward a random point about 2 from the target lasts about
                                // as long as the pause.
                                var time = WaitRandom(random, 500, 2500);
                                
                                using (var task = new TaskSequence())
                                {
                                    task.AddTask.FollowToOffsetFromEntity(ped, Vector3.RandomXY() * 2, 1.0f, time, 10.0f, true);
                                    task.AddTask.TurnTo(ped);
                                    task.Close();
                                    Ped.Task.PerformSequence(task);
                                }
                            }
                            else
                            {
                                WaitRandom(random, 1000, 3000);
                            }
                            
                            Phase++;
                        }
                        else if (Phase == 3 && IsPedFacingPed(ped, Ped, 90))
                        {
                            WaitRandom(random, 0, 1000);

                            Phase++;
                        }
                        else if (Phase == 4)
                        {
                            PlayConditionalAmbientSpeech("SHOUT_THREATEN_GANG", speechModifier);
                            CurrentTask.MarkAsComplete();
                        }
                    }
                )
            );

            AddTask(PlayAnimationSequence(anim, animEvents));

            AddTask(
                new Task(
                    () =>
                    {
                        Ped.Task.TurnTo(ped);
                        onTauntComplete?.Invoke();
                        CurrentTask.MarkAsComplete();
                    }
                )
            );
        }

        /// <summary>
        /// Approaches in two stages. From farther out the ped follows the target directly; within 9
        /// it switches to the assigned offset at a slower speed, which spreads members around the
        /// target. The task completes once the ped stops or comes within 3 of the target.
        /// </summary>
        public Task Surround(Ped target, Vector3 offset)
        {
            var random = new Random(Guid.NewGuid().GetHashCode());

            return new Task(() =>
            {
                if (Phase == 0)
                {
                    // A random delay of 0 to 300 staggers members that start together, so they
                    // don't all move and shout on the same pass.
                    WaitRandom(random, 0, 300);
                    Phase++;
                }
                else if (Phase == 1)
                {
                    PlayConditionalAmbientSpeech("PROVOKE_GENERIC", SpeechModifier.ForceShouted);
                    Ped.Task.FollowToOffsetFromEntity(target, Vector3.Zero, 2.0f, -1, 4.0f);
                    
                    Phase++;
                }
                else if (Phase == 2)
                {
                    if (Ped.Position.DistanceTo(target.Position) < 9.0f)
                    {
                        Ped.Task.FollowToOffsetFromEntity(target, offset, 1.5f, -1, 2.0f);
                        Phase++;
                    }
                }
                else if (Phase == 3)
                {
                    if (Ped.IsStopped || (Ped.Position.DistanceTo(target.Position) < 3.0f))
                    {
                        CurrentTask.MarkAsComplete();
                    }
                }
            });
        }

        /// <summary>
        /// Speaks freely when the group is silent; otherwise it speaks only by chance, and the
        /// chance grows with how many lines are already playing. With 5 group peds and 3 lines
        /// playing, count is 2, and random.Next(0, 5) must return 0 or 1: a 2 in 5 chance. With a
        /// single line playing, count is 0 and this ped stays quiet.
        /// </summary>
        private void PlayConditionalAmbientSpeech(string speech, SpeechModifier modifier)
        {
            if (!group.IsAnyAmbientSpeechPlaying())
            {
                Ped.PlayAmbientSpeech(speech, modifier);
                return;
            }

            var random = new Random(Guid.NewGuid().GetHashCode());
            var count = (group.GetCurrentAmbientSpeechCount() - 1);

            if (random.Next(0, group.Peds.Count) < count)
            {
                Ped.PlayAmbientSpeech(speech, modifier);
            }
        }
    }
}
