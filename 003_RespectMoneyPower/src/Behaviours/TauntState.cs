/*
 * Runs a gang group's taunt of a set of peds, which may include the player, and picks what the
 * group does afterwards. On entry each member taunts a random target; the first taunt to start
 * moves the state into phase 1 and starts a 6 to 10 second timer. In phase 1, a taunted player who
 * looks at the group gets a camera hint and a button prompt, and answering it marks an escalation.
 * Phase 2 sends the group into a robbery or a confrontation when escalated, or back to wandering
 * otherwise. Two groups taunting each other each run a mirrored state, linked through
 * OnEscalationTriggered.
 */
using BehavioursFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using GTA; 
using GTA.Math;
using LemonUI;
using LemonUI.Scaleform;
using RespectMoneyPower.Behaviours.States;

namespace RespectMoneyPower.Behaviours
{
    public class TauntState : GangGroupState
    {
        private List<Ped>            targets;
        /// <summary>
        /// Holds true once a target has responded; phase 1 ends when every value is true.
        /// </summary>
        private Dictionary<Ped, bool> targetResponses;
        private InstructionalButtons buttons;
        private bool                 isPlayerTarget;
        /// <summary>
        /// Set together with isPlayerTarget on entry and cleared once the player answers, which
        /// stops the prompt and decides whether respect changes when the state moves on.
        /// </summary>
        private bool                 isPlayerBeingTaunted;
        private int                  phase             = 0;
        private bool                 escalationTriggered;
        private GameTimer            tauntTimer;
        private bool                 displayPrompt     = false;
        /// <summary>
        /// With a 0.25 chance, about one in four escalations becomes a robbery and the rest become
        /// confrontations.
        /// </summary>
        private const float          RobberyChance     = 0.25f;
        /// <summary>
        /// Both values are added to Main.PlayerRespect: +0.005 after an escalation and -0.01 after
        /// a defused taunt, each only while the player is still being taunted.
        /// </summary>
        private const float          ConfrontRespect   = 0.005f;
        private const float          DefuseRespect     = -0.01f;

        public event Action OnEscalationTriggered;

        public TauntState(GangGroup gangGroup, List<Ped> targets) : base(gangGroup)
        {
            this.targets = targets;
            this.targetResponses = targets.ToDictionary(target => target, _ => false);

            // Only this constructor builds the prompt buttons, which are drawn while the player's
            // prompt is open.
            buttons = new InstructionalButtons(new InstructionalButton("Antagonize", Control.Context));
            buttons.Update();
            buttons.Visible = true;
        }

        public TauntState(GangGroup gangGroup, GangGroup targetGroup) : base(gangGroup)
        {
            targets = targetGroup.Peds;
            targetResponses = gangGroup.Members.ToDictionary(member => member.Ped, _ => false);
            // The target group is switched into a mirrored taunt of this group's peds, and its
            // escalation calls back into this state.
            var state = new TauntState(targetGroup, gangGroup.Peds);
            state.OnEscalationTriggered += OnEscalation;
            targetGroup.ChangeState(state);
        }

        public override void Enter()
        {
            foreach (var member in Behaviour.Members) 
            {
                var target = GetRandomTarget();
                // Each member's Taunt receives the start and completion callbacks that drive the
                // phase and the escalation.
                member.Taunt(target, OnTauntStarted, OnTauntComplete);
            }

            if (targets.Any(t => t.IsPlayer))
            {
                isPlayerTarget       = true;
                isPlayerBeingTaunted = true;
                // An attitude below -10, such as -12.5, is passed to Dispatch.TakeAction; an
                // attitude of exactly -10 is not.
                if (Behaviour.Gang.PlayerRelationship.Attitude < -10.0) Behaviour.Gang.Dispatch.TakeAction(Behaviour.Gang.PlayerRelationship.Attitude);
            }
        }

        public override void Update()
        {
            if (phase == 1)
            {
                HandleTargetPrompts();

                // Phase 1 ends once every target has responded, or once the taunt's timer has run
                // out while no prompt is on screen, so an open prompt holds the phase until it
                // closes.
                if (targetResponses.Values.All(responded => responded) || (tauntTimer != null && tauntTimer.Ended && !displayPrompt)) phase++;
            }
            else if (phase == 2)
            {
                TransitionToNextState();
            }
        }

        private void OnTauntStarted()
        {
            if (phase < 1)
            {
                phase = 1;

                // A taunt of other peds, who never respond, gets the timer as well.
                if (isPlayerBeingTaunted || !isPlayerTarget)
                {
                    // Taunts get a 6 to 10 second window before the phase can end, since Next's
                    // upper bound is exclusive.
                    int randomDuration = new Random().Next(6000, 10000);
                    tauntTimer = new GameTimer(randomDuration);
                }
            }
        }

        /// <summary>
        /// Runs for each member whose taunt completes; while the player is still being taunted, the
        /// latch is not set, so the event can fire again for later members.
        /// </summary>
        private void OnTauntComplete()
        {
            if   (!escalationTriggered)
            {
                OnEscalationTriggered?.Invoke();

                if (!isPlayerBeingTaunted)
                {
                    escalationTriggered = true;
                }
            }
        }

        /// <summary>
        /// The mirrored state can escalate after this state has already moved on by its timer; it
        /// then moves nothing.
        /// </summary>
        private void OnEscalation()
        {
            if (Behaviour.CurrentState == this) TransitionToNextState();
        }

        private void HandleTargetPrompts()
        {
            foreach (var target in targets)
            {
                if (target.IsPlayer && isPlayerBeingTaunted && !targetResponses[target])
                {
                    TriggerGameplayHint(target);
                }
            }
        }

        private void TriggerGameplayHint(Ped player)
        {
            if (!displayPrompt && !GameplayCamera.IsHintActive)
            {
                // The prompt opens only when the player faces some member within 90 degrees and
                // that member passes IsCameraLookingAtPed(50); the hint then focuses the first
                // member, which may be a different one.
                if (!Behaviour.Members.Any(m => PedBehaviours.IsPedFacingPed(player, m.Ped, 90) && m.IsCameraLookingAtPed(50)))
                    return;

                GameplayCamera.SetEntityHint(Behaviour.Members.First().Ped, new Vector3(0.25f, 0, 0.5f), true, -1, 1500, 2000);

                displayPrompt         = true;
            }
            else
            {
                buttons.Draw();
                Game.DisableControlThisFrame(Control.Talk);

                // Being armed counts as an answer on its own, so drawing a weapon answers the
                // taunt without pressing the button.
                bool handled = Game.IsControlJustPressed(Control.Context) || PedBehaviours.IsArmed(player, true);

                if (handled)
                {
                    HandlePlayerAntagonize(player);
                }

                // The closing check uses 60 rather than 50, so the prompt stays open until the
                // view moves further off than it had to be to open it.
                if (handled || !Behaviour.Members.Any(m => PedBehaviours.IsPedFacingPed(Game.Player.Character, m.Ped, 90) && m.IsCameraLookingAtPed(60)))
                {
                    GameplayCamera.StopGameplayHint();
                    Behaviour.Wait(1750);
                    displayPrompt = false;
                }
            }
        }

        private void HandlePlayerAntagonize(Ped player)
        {
            // An unarmed player shouts and plays one of two gesture pairs, chosen 50/50; the
            // response and the escalation are recorded only when the animation finishes.
            if (!PedBehaviours.IsArmed(player, true))
            {
                player.PlayAmbientSpeech("GENERIC_FUCK_YOU", SpeechModifier.ForceShouted);

                string         selectedDict;
                string[]       selectedClips;

                if (new Random().NextDouble() < 0.5)
                {
                    selectedDict   = "mp_player_int_uppergang_sign_a";
                    selectedClips  = new string[] { "mp_player_int_gang_sign_a_enter", "mp_player_int_gang_sign_a_exit" };
                }
                else
                {
                    selectedDict   = "mp_player_int_upperfinger";
                    selectedClips  = new string[] { "mp_player_int_finger_02_enter", "mp_player_int_finger_02_exit" };
                }
 
                // The player is wrapped in a temporary GangMember that first turns to the nearest
                // member, then plays the clips, and is run through Main.ObjectPool.
                GangMember     sign    = new GangMember(player, null);
                var            task    = sign.PlayAnimationSequence(selectedDict, selectedClips);
                task.TaskCompleted    += () => { targetResponses[player] = true; escalationTriggered = true; sign.Finish(); };
                sign.AddTask(sign.TurnTo(Behaviour.Members.OrderBy(i => i.Ped.Position.DistanceTo(player.Position)).First().Ped));
                sign.AddTask(task);
                Main.ObjectPool.Add(sign);
            }
            else
            {
                targetResponses[player]   = true;
                escalationTriggered       = true;
            }

            // These flags are cleared at once, before the animation ends, so HandleTargetPrompts
            // stops prompting the player.
            isPlayerBeingTaunted = false;
            displayPrompt        = false;
        }

        private void TransitionToNextState()
        {
            if (escalationTriggered)
            {
                var random = new Random();

                if (random.NextDouble() < RobberyChance)
                {
                    Behaviour.ChangeState(new RobberyState(Behaviour, targets));
                }
                else
                {
                    Behaviour.ChangeState(new ConfrontationState(Behaviour, targets));
                }
                
                if (isPlayerBeingTaunted) Main.PlayerRespect += ConfrontRespect;
            }
            else
            {
                // Each member's tasks, facial expression and look-at are reset before the group is
                // handed to WanderState.
                foreach (var gangMember in Behaviour.Members)
                {
                    gangMember.ClearTasks();
                    gangMember.ClearFacialExpression();
                    gangMember.ClearPedTasks();
                    gangMember.Ped.Task.ClearLookAt();
                }

                Behaviour.ChangeState( new WanderState(Behaviour, targets.ToList()) );
                // Respect drops only if the player was taunted and never answered, because an
                // answer clears isPlayerBeingTaunted first.
                if (isPlayerBeingTaunted) Main.PlayerRespect += DefuseRespect;
            }
        }

        protected override void HandleTransitions() => base.HandleTransitions();
        /// <summary>
        /// Next(Count) gives an index from 0 to Count - 1; with three targets that is 0, 1 or 2.
        /// </summary>
        private Ped GetRandomTarget() => targets[new Random().Next(targets.Count)];

        public override void Exit()
        {
            // Stops a hint that is still running when the state is left, such as after a
            // transition while the prompt was open.
            if (isPlayerTarget && GameplayCamera.IsHintActive)
            {
                GameplayCamera.StopGameplayHint();
            }
        }
    }
}
