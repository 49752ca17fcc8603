/*
 * Keeps an idle crew member busy near the player. While the player is more than 7.5 units away,
 * the ped uses a nearby scenario or wanders; once the player comes within that distance, it turns
 * and greets them, and within 3 units it offers a prompt that opens the member menu. ReactToPlayer
 * chooses between these two modes and is only set true by Wander, while Phase tracks the greeting
 * steps. The behaviour ends when the ped is missing or dead, the member's task is no longer Idle,
 * or it is complete.
 */
using GTA;
using GTA.Native;
using GTA.UI;
using RespectMoneyPower.Common;
using RespectMoneyPower.Models;
using RespectMoneyPower.View.Menus;
using System.Linq;

namespace RespectMoneyPower.Behaviours
{
    public class Idle : PedBehaviour
    {
        private const float ReactDistance = 7.5f;
        private const float InteractDistance = 3f;

        public override Ped Ped { get; set; }
        public CrewMember Member { get; private set; }

        public override bool Terminate => (Ped == null || Ped.IsDead || Member.CurrentTask != MemberTask.Idle) || IsComplete;

        private readonly string MemberPrompt;

        private bool ReactToPlayer { get; set; }
        private bool IsFarEnough => DistanceToPlayer > ReactDistance;

        public Idle(Ped ped, CrewMember member) : base(ped)
        {
            Member = member;
            Interval = 200;
            MemberPrompt = "Press ~INPUT_CONTEXT~ to talk to " + Member.Name + ".";
            Wander();

            // If the player is already within 7.5 units, Wander did nothing and ReactToPlayer
            // starts false, so Update keeps retrying Wander; the greeting only happens after the
            // player has moved away and come back.
            ReactToPlayer = IsFarEnough;
        }

        public override void Update()
        {
            if (!ReactToPlayer)
            {
                Wander();
            }
            else
            {
                WaitForPlayer();
            }
        }

        private void WaitForPlayer()
        {
            switch (Phase)
            {
                case 0:
                    if (ReactDistance >= DistanceToPlayer)
                    {
                        ClearTasksImmediately();
                        Ped.Task.TurnTo(Player);
                        Ped.Task.LookAt(Player);
                        Phase++;
                    }
                    break;

                case 1:
                    if (IsFacingPed(Player, 50f))
                    {
                        PlayRandomSpeech("GENERIC_HI", "GENERIC_HOWS_IT_GOING");
                        Phase++;
                    }
                    break;

                case 2:
                    if (!Ped.IsAmbientSpeechPlaying)
                    {
                        Phase++;
                        // Interval drops to 0 so the prompt and key check in phase 3 run on every
                        // update instead of every 200 ms.
                        Interval = 0;
                    }
                    break;
                case 3:
                    // Between 3 and 7.5 units nothing happens; the ped keeps facing the player
                    // until the player comes close enough for the prompt or leaves.
                    if (!UI.MenuVisible && DistanceToPlayer <= InteractDistance)
                    {
                        Screen.ShowHelpTextThisFrame(MemberPrompt, true);
                        // The menu opens only if no member menu is already visible, so repeated
                        // presses do not stack menus.
                        if (Game.IsControlJustReleased(Control.Context) &&
                            !UI.Menus.Where(m => m.IsMemberMenu && m.Visible).Any())
                        {
                            UI.CustomMemberMenu.Refresh(Member);
                            UI.CustomMemberMenu.Visible = true;
                        }
                    }
                    else if (DistanceToPlayer > ReactDistance)
                    {
                        ClearTasksImmediately();
                        Ped.Task.ClearLookAt();
                        Ped.PlayAmbientSpeech("GENERIC_BYE", SpeechModifier.Standard);
                        Wander();
                        Phase = 0;
                    }
                    break;
            }

            Wait(Interval);
        }

        private void Wander()
        {
            if (IsFarEnough)
            {
                ClearTasksImmediately();
                var position = Ped.Position;
                // A scenario within 25 units is preferred; otherwise the ped wanders from its
                // current heading.
                if (Function.Call<bool>(Hash.DOES_SCENARIO_EXIST_IN_AREA, position.X, position.Y, position.Z, 25f, true))
                    Function.Call(Hash.TASK_USE_NEAREST_SCENARIO_TO_COORD, Ped, position.X, position.Y, position.Z, 25f, 0);
                else
                    Function.Call(Hash.TASK_WANDER_STANDARD, Ped, Ped.Heading, 0);
                ReactToPlayer = true;
                Phase = 0;
            }
        }

        public override void Finish()
        {
            ClearTasksImmediately();
            Finished = true;
        }
    }
}
