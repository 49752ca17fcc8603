using BehavioursFramework;
using GTA;
using GTA.Math;
using LemonUI.Scaleform;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RespectMoneyPower.Behaviours.States
{
    /// <summary>
    /// Moves a group onto the targets it was given, waits for the player's defuse or antagonize
    /// response, then hands off to RobberyState after antagonizing or WanderState after defusing.
    /// </summary>
    public class ConfrontationState : GangGroupState
    {
        private readonly List<Ped> targets;
        private readonly InstructionalButtons buttons;
        /// <summary>
        /// One entry per target, false until that target has responded; only the player answers,
        /// so other targets start as responded. The state leaves phase 1 only once every value is
        /// true.
        /// </summary>
        private readonly Dictionary<Ped, bool> targetResponses;
        private bool displayPrompt = false;
        /// <summary>
        /// Phase only moves forward: each completed surround task bumps it from 0 to 1 at most, and
        /// Update moves it from 1 to 2 when all targets have responded.
        /// </summary>
        private int phase = 0; // 0 = Move into place, 1 = Prompt for response, 2 = Transition

        private bool isPlayerTarget; // True if the player is among targets
        private bool isPlayerBeingConfronted; // True if the player is being actively confronted
        private readonly GameTimer defuseTimer = new GameTimer();
        private bool isEscalationTriggered;
        /// <summary>
        /// Respect changes are small fractions: antagonizing adds 0.005, defusing takes away 0.01.
        /// </summary>
        private const float AntagonizeRespect = 5E-3f;
        private const float DefuseRespect = -0.01f;

        public ConfrontationState(GangGroup gangGroup, List<Ped> targets) : base(gangGroup)
        {
            this.targets = targets;
            // ToDictionary throws on a repeated ped, so the targets list must hold no duplicates.
            targetResponses = targets.ToDictionary(target => target, target => !target.IsPlayer);
            buttons = new InstructionalButtons(
                new InstructionalButton("Defuse", Control.Enter),
                new InstructionalButton("Antagonize", Control.Context)
            );
            // The button list is built once here and only drawn later, while the prompt is
            // showing.
            buttons.Update();
            buttons.Visible = true;
        }

        public override void Enter()
        {
            // Check if the player is among the targets
            isPlayerTarget = targets.Any(t => t.IsPlayer);
            isPlayerBeingConfronted = isPlayerTarget;

            // Distribute gang members evenly among targets
            var totalGangMembers = Behaviour.Members.Count;
            var totalTargets = targets.Count;

            // Assign surround positions
            var groupedTargets = new Dictionary<Ped, List<GangMember>>();
            // Every target gets a list, even one that ends up with no members, so the lookups
            // below always find a key.
            for (int i = 0; i < totalTargets; i++)
            {
                groupedTargets[targets[i]] = new List<GangMember>();
            }

            // Members are dealt round-robin: 5 members on 2 targets gives 3 to the first and 2 to
            // the second. An empty target list would make the modulo divide by zero.
            for (int i = 0; i < totalGangMembers; i++)
            {
                var assignedTarget = targets[i % totalTargets];
                groupedTargets[assignedTarget].Add(Behaviour.Members[i]);
            }

            foreach (var target in groupedTargets.Keys)
            {
                var members = groupedTargets[target];
                // Offsets sit on a 2 m ring with a pi/8 spread, one offset per member assigned to
                // this target.
                var surroundOffsets = Helpers.Utilities.CalculateSurroundingOffsets(target, members.Count, 2.0f, Math.PI / 8.0);

                for (int i = 0; i < members.Count; i++)
                {
                    var member = members[i];
                    Task surround = member.Surround(target, surroundOffsets[i]);
                    surround.TaskCompleted += () =>
                    {
                        // Any member arriving in place opens the prompt phase, so the prompt can
                        // start before the whole group has surrounded the target.
                        if (phase < 1)
                            phase += 1;
                    };

                    // Surround has to come before Confront, so old tasks are cleared and the two
                    // are queued in that order.
                    member.ClearTasks();
                    member.AddTask(surround);
                    member.AddTask(member.Confront(target));
                }
            }
        }

        public override void Update()
        {
            if (phase == 1)
            {
                HandleTargetPrompts();

                // Non-player targets start as responded, so a target list with no player in it
                // moves on once the prompt phase starts.
                if (targetResponses.Values.All(responded => responded))
                {
                    phase++;
                }
            }
            else if (phase == 2)
            {
                TransitionToNextState();
            }
        }

        private void HandleTargetPrompts()
        {
            // Check if the player is in the targets
            foreach (var target in targets)
            {
                // Only the player gets a prompt, and only until they answer or antagonize.
                if (target.IsPlayer && isPlayerBeingConfronted && !targetResponses[target])
                {
                    TriggerGameplayHint(target);
                }
            }
        }

        private void TriggerGameplayHint(Ped player)
        {
            // The buttons show once a camera hint is running, whether it was set up below or was
            // already active.
            if (displayPrompt || GameplayCamera.IsHintActive)
            {
                buttons.Draw();

                // Disable normal controls
                Game.DisableControlThisFrame(Control.Talk);

                bool responded = false;
                if (Game.IsControlJustPressed(Control.Context))
                {
                    HandlePlayerAntagonize(player);
                    responded = true;
                }
                else if (Game.IsControlJustPressed(Control.Enter))
                {
                    HandlePlayerDefuse(player);
                    responded = true;
                }

                // Stop hint only if the player looks away or responds
                if (responded || !Behaviour.Members.Any(m => PedBehaviours.IsPedFacingPed(Game.Player.Character, m.Ped, 90) && m.IsCameraLookingAtPed(60)))
                {
                    GameplayCamera.StopGameplayHint();
                    // Pauses the group for 1.75 s after the hint ends, before the prompt can come
                    // back.
                    Behaviour.Wait(1750);
                    displayPrompt = false;
                }
            }
            else
            {
                // Opening the hint uses a tighter 50-degree camera check than the 60 degrees used
                // to keep it, so it doesn't flicker on and off at the edge.
                if (!Behaviour.Members.Any(m => PedBehaviours.IsPedFacingPed(player, m.Ped, 90) && m.IsCameraLookingAtPed(50))) return;

                // Hints at the first member with a small offset, running until stopped (-1), with
                // 1500/2000 interpolation times.
                GameplayCamera.SetEntityHint(Behaviour.Members.First().Ped, new Vector3(0.25f, 0, 0.5f), true, -1, 1500, 2000);
                displayPrompt = true;
            }
        }

        private void HandlePlayerAntagonize(Ped player)
        {
            player.PlayAmbientSpeech("GENERIC_INSULT_HIGH", SpeechModifier.Force); // Play antagonizing line
            displayPrompt = false;
            isPlayerBeingConfronted = false;
            // The player is wrapped as a GangMember so this one-off task can run each tick from
            // the object pool.
            var gangMember = new GangMember(player, null);
            gangMember.Wait(500);
            gangMember.AddTask(new Task(() =>
            {
                // The response only counts once the insult line has finished, so the escalation
                // waits for the speech.
                if (!player.IsAmbientSpeechPlaying)
                {
                    isEscalationTriggered = true;
                    // The player is marked as responded only here, which holds phase 1 until the
                    // line has played.
                    targetResponses[player] = true; // Mark player as having responded

                    gangMember.CurrentTask?.MarkAsComplete(); // Mark the task as complete
                    gangMember.Finish();
                    Main.PlayerRespect += AntagonizeRespect;
                }
            }));
            Main.ObjectPool.Add(gangMember);
        }

        private void HandlePlayerDefuse(Ped player)
        {
            player.PlayAmbientSpeech("GENERIC_WHATEVER", SpeechModifier.Force); // Play defusing line
            // Defusing marks the response straight away, unlike antagonizing, but the move to
            // wander still waits on defuseTimer.
            targetResponses[player] = true;
            displayPrompt = false;
            isPlayerBeingConfronted = false;
            var gangMember = new GangMember(player, null);
            gangMember.Wait(500);
            gangMember.AddTask(new Task(() =>
            {
                if (!player.IsAmbientSpeechPlaying)
                {
                    targetResponses[player] = true; // Mark player as having responded
                    // If Peds is empty, FirstOrDefault gives null and the gang's reply is skipped.
                    Behaviour.Peds.FirstOrDefault()?.PlayAmbientSpeech("WON_DISPUTE", SpeechModifier.ForceShouted); // Gang member responds to defusal

                    gangMember.CurrentTask?.MarkAsComplete(); // Mark the task as complete
                    gangMember.Finish();
                    Main.PlayerRespect += DefuseRespect;
                }
            }));
            // The group waits at least 5 s after a defuse before it wanders off.
            defuseTimer.Wait(5000);

            Main.ObjectPool.Add(gangMember);
        }

        private void TransitionToNextState()
        {
            if (targetResponses.Values.All(responded => responded))
            {
                // One antagonize is enough to turn the whole confrontation into a robbery.
                if (isEscalationTriggered)
                {
                    // Transition to RobberyState if any target was antagonized
                    Behaviour.ChangeState(new RobberyState(Behaviour, targets));
                }
                else
                {
                    // Transition to WanderState if all targets defused
                    if (defuseTimer.Ended) Behaviour.ChangeState(new WanderState(Behaviour, [.. targets.Select(t => t)]));
                }
            }
        }

        private Ped GetPrimaryTarget()
        {
            return targets.FirstOrDefault();
        }

        protected override void HandleTransitions()
        {
            base.HandleTransitions();
        }

        public override void Exit()
        {
            // Cleanup prompts if interrupted
            if (isPlayerTarget && GameplayCamera.IsHintActive)
            {
                GameplayCamera.StopGameplayHint();
            }
        }
    }
}
