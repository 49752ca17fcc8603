/*
 * Runs a mugging job that a gang ped offers. TryCreate returns null unless the ped stands on a
 * turf that yields a target gang and a mission location. Accept spawns that gang's hangout
 * Scenario and a route blip, sets the time limit and shows the tutorial once. Update processes the
 * scenario until it is set up, then captures its peds as targets. When the player aims a weapon at
 * one within 10 units with line of sight, a RobberyVictimOld behaviour is attached to every target
 * and nearby bystanders get a weapon-threat event. Win then advances by Phase to a reward.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Logic;
using RespectMoneyPower.Models;
using RespectMoneyPower.Triggers;
using System.Collections.Generic;
using System.Linq;

namespace RespectMoneyPower.Missions
{
    public class Robbery : Mission
    {
        /// <summary>
        /// Wraps the offering ped and is added to Main.ObjectPool in the constructor; MissionPed
        /// and the reward both come from it.
        /// </summary>
        private MissionBehaviour initiator;
        private Scenario scenario;
        private Vector3 scenarioPosition;
        private List<Ped> targets;
        private List<RobberyVictimOld> victimBehaviours;
        private Vector3 targetPosition;
        private Blip blip;
        private Gang targetGang;

        /// <summary>
        /// Behaviours exist only after the robbery has started, and then one per target. The counts
        /// match only from that point, and each victim must then be robbed or dead.
        /// </summary>
        private bool winCondition => victimBehaviours.Count == targets.Count 
            && victimBehaviours.All(v => v.Robbed || v.Ped.IsDead);

        /// <summary>
        /// IsTimeLimitExceeded comes from the limit that Accept set through AssignTimeLimit.
        /// </summary>
        private bool failCondition => Player.IsDead || IsTimeLimitExceeded;

        public override Ped MissionPed => initiator.Ped;

        /// <summary>
        /// Makes sure the victim behaviours and witness events are created only once.
        /// </summary>
        private bool robbing = false;

        /// <summary>
        /// Private so that construction goes through TryCreate, which rejects unusable peds first.
        /// </summary>
        private Robbery(Ped ped, Gang targetGang, Vector3 scenarioPosition) : base(MissionType.Robbery)
        {
            Member missionPedMember = new Member(ped, "");
            missionPedMember.TogglePedPersistence(false);
            initiator = new MissionBehaviour(missionPedMember, this);
            Main.ObjectPool.Add(initiator);
            this.targetGang = targetGang;
            this.scenarioPosition = scenarioPosition;
        }

        /// <summary>
        /// Each check returns null early. A null turf, no target gang or a Vector3.Zero location
        /// means no mission is offered.
        /// </summary>
        public static Robbery TryCreate(Ped ped)
        {
            Turf pedTurf = Main.GetPedTurf(ped);
            if (pedTurf == null) return null;
            Gang targetGang = Main.PlayerGang.GetMissionTargetGang(pedTurf);
            if (targetGang == null) return null;
            Vector3 scenarioPosition = GetRandomMissionLocation(targetGang);
            if (scenarioPosition == Vector3.Zero) return null;

            return new Robbery(ped, targetGang, scenarioPosition);
        }

        public override void Start()
        {
            Description = Main.GenerateDialogue("Robbery", Main.PlayerGang.Ethnicity, targetGang.AbbreviatedName, World.GetStreetName(scenarioPosition));
            Title = "Mugging";
            Objective = "Rob targets";
            LimitHours = Random.Next(4, 12);
        }

        public override void Accept()
        {
            // The offering ped is kept in the world for the length of the job.
            initiator.Ped.IsPersistent = true;
            initiator.ReturnToPreviousTask();
            scenario = new Scenario("Hangout", scenarioPosition, targetGang);
            blip = World.CreateBlip(scenarioPosition);
            blip.ShowRoute = true;
            Main.Blips.Add(blip);
            // LimitHours was chosen in Start, so Start has to run before Accept.
            AssignTimeLimit(LimitHours);
            Screen.ShowSubtitle("Rob the ~r~targets.~r~", 10000);
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CONFIRM_BEEP", "HUD_MINI_GAME_SOUNDSET", true);

            // The three tutorial texts are queued only the first time, and then the mugging
            // tutorial is marked as done.
            if (!Main.Tutorials.IsTutorialCompleted(TutorialType.Mugging))
            {
                string goalText = "Your mission is to mug all the targets and steal their belongings.";
                string approachText = "Approach the targets and aim a gun at them to intimidate them into giving up their valuables.";
                string warningText = "Be careful not to kill the victims, as that could attract unwanted attention.";

                Main.Tutorials.Add(2000, (goalText, 6000), (approachText, 8000), (warningText, 8000));
                Main.Tutorials.MarkTutorialCompleted(TutorialType.Mugging);
            }

            Started = true;
        }

        public override void Update()
        {
            if (Started)
            {
                // Fail calls Finish, but Update carries on for the rest of this frame.
                if (failCondition)
                {
                    Fail();
                }

                // Targets are captured on the frame the scenario becomes set up; before that,
                // targets and victimBehaviours are null.
                if (!scenario.IsSetup)
                {
                    scenario.Process();
                    if (scenario.IsSetup)
                    {
                        targets = new List<Ped>();
                        targets.AddRange(scenario.Peds);
                        // The targets are passed to RobberyTrigger.IgnorePeds while the mission
                        // runs.
                        RobberyTrigger.IgnorePeds(targets);
                        victimBehaviours = new List<RobberyVictimOld>();
                    }
                }
                else
                {
                    if (winCondition)
                    {
                        if (!Playing)
                        {
                            Win();
                        }
                    }
                    else
                    {
                        CheckRobbery();
                    }
                }
            }
        }

        private void Win()
        {
            switch (Phase)
            {
                // Phase 0 releases the victims, records the player's position as the point to
                // leave from, and deletes the blip.
                case 0:
                    foreach (Ped victim in targets)
                    {
                        victim.SetIsPersistentNoClearTask(false);
                    }

                    targetPosition = Player.Position;                   
                    Screen.ShowSubtitle("Leave the area.", 10000);
                    Wait(2000);
                    blip?.Delete();
                    Phase++;
                    break;
                case 1:
                    // The reward is paid once the player is more than 50 units from that point.
                    // For example, a draw of 120 gives 1200 per target, so three targets pay 3600.
                    if (Player.Position.DistanceTo(targetPosition) > 50f)
                    {
                        Screen.ShowSubtitle("Meet up with ~b~" + initiator.Member.Name + "~w~.", 10000);

                        int moneyReward = (Random.Next(50, 300) * 10) * targets.Count;
                        initiator.GiveReward(moneyReward, 0.065f);
                        Phase++;
                    }
                    Wait(1000);
                    break;
                // Phase 2 only waits, so the reward is never paid twice.
                case 2:
                    Wait(1000);
                    break;
            }
        }

        private void CheckRobbery()
        {
            // The player must hold a weapon that is not in the unarmed group, and this happens
            // only before the robbery has begun.
            if (!robbing && Player.Weapons.Current.Group != WeaponGroup.Unarmed)
            {
                // A single target counts if it is within 10 units, the player is targeting it, and
                // it has a clear line of sight to the player in front.
                bool playerAimingAtTarget = targets.Any(t => Player.Position.DistanceTo(t.Position) < 10f 
                    && (Game.Player.IsTargeting(t) && Function.Call<bool>(Hash.HAS_ENTITY_CLEAR_LOS_TO_ENTITY_IN_FRONT, t, Game.Player.Character)));

                if (playerAimingAtTarget)
                {
                    foreach (Ped victim in targets)
                    {
                        RobberyVictimOld victimBehaviour = new RobberyVictimOld(victim, Player);
                        victimBehaviours.Add(victimBehaviour);
                        Main.ObjectPool.Add(victimBehaviour);
                        robbing = true;
                    }

                    // Peds within 20 units that the script does not track get a shocking
                    // weapon-threat event with a duration of 20000.
                    IEnumerable<Ped> witnesses = World.GetNearbyPeds(Player, 20f).Where(p => !Main.ScriptEntities.Contains(p));
                    foreach (Ped witness in witnesses)
                    {
                        Function.Call(Hash.ADD_SHOCKING_EVENT_FOR_ENTITY, Main.ShockingEventType.EVENT_SHOCKING_SEEN_WEAPON_THREAT, witness, 20000);
                    }
                }
            }
        }

        private void Fail()
        {
            string[] killingTargetMessages = {
                "You went too far, man. Killing the mark? That wasn't the plan. Now we got heat on us.",
                "Damn it, you crossed the line. Killing ain't our style, and now we're in deep shit.",
                "What the hell were you thinking? Now we got a body on our hands, and the cops won't stop until they find us.",
                "Shit, you really screwed up this time. Now we got a murder rap to deal with, all for a simple job.",
                "Killing the mark? That's not how we operate. Now we're in real trouble, thanks to you."
            };

            string[] notRobbingMessages = {
                "That mark was ripe for the picking, and you let them walk? Major fuck-up.",
                "You had one job: lighten their load, make our presence felt. But they're out there, laughing at us.",
                "So they still got their bling and wallet? Disappointing.",
                "All that gear, just waiting for us, and you couldn't pull it off? You let us all down.",
                "Thought you had the balls for this, to make that snatch. But I guess I was wrong."
            };

            // targets is still null if failure comes before the scenario is set up, so the message
            // then takes the not-robbed wording.
            bool playerKilledTarget = targets != null && targets.Any(t => t.IsDead);
            string message = GenerateDescription(playerKilledTarget ? killingTargetMessages : notRobbingMessages);
            Main.IconNotification(initiator.Member.Texture, "~bold~Fail~bold~",
               initiator.Member.Name, message, false, false);
            ShowMissionFailed();            
            // Failing costs 0.075 respect before cleanup.
            Main.PlayerRespect -= 0.075f;
            Finish();
        }

        public override void Decline()
        {
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CANCEL", "HUD_MINI_GAME_SOUNDSET", true);
            Finish();
        }

        /// <summary>
        /// Reset persistence and allow mission target peds to be cleaned up before removing any entity references.
        /// </summary>
        public override void Finish()
        {
            // Null when the mission is declined or ends before the scenario is set up.
            if (targets != null)
            {
                foreach (Ped victim in targets)
                {
                    victim.SetIsPersistentNoClearTask(false);
                }
            }

            scenario?.Clear();
            blip?.Delete();
            Completed = true;
        }
    }
}
