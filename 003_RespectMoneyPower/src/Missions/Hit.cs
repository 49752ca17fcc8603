/*
 * Runs a hit job offered by a street ped: the ped is wrapped as the contact, a rival dealer is
 * picked as the target, and the player must kill it within 2 or 3 in-game hours. Start picks the
 * target again and builds the briefing text, and Accept places a target blip and starts the clock.
 * Update then polls on each call for a win (target dead) or a failure (player dead or time up). A
 * win runs a small phase machine that asks the player to leave the area before paying out, while a
 * failure costs respect and finishes the mission.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Events;
using RespectMoneyPower.Logic;
using RespectMoneyPower.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RespectMoneyPower.Missions
{
    public class Hit : Mission
    {
        private MissionBehaviour initiator;
        private Member target;
        private List<Ped> Hitmen;
        private bool AssistedMission;
        private Vector3 targetPosition { get; set; }
        private Event MissionEvent;
        private Blip blip;

        public override Ped MissionPed => target.Ped;

        private bool WinCondition => target != null && target.IsDead;

        private bool FailCondition => Player.IsDead || IsTimeLimitExceeded;

        /// <summary>
        /// Private so that instances come from TryCreate; initiator must be set here because
        /// GetTarget reads the contact's turf.
        /// </summary>
        private Hit(Ped ped) : base(MissionType.Hit)
        {
            Member member = new(ped, "");
            member.TogglePedPersistence(false);
            initiator = new(member, this);
            Main.ObjectPool.Add(initiator);

        }

        /// <summary>
        /// Returns null when there is no rival dealer anywhere in the turf list.
        /// </summary>
        public static Hit TryCreate(Ped ped)
        {
            Hit mission = new(ped);
            mission.target = mission.GetTarget();
            if (mission.target == null)
            {
                return null;
            }
            return mission;

        }

        public override void Update()
        {

            // A win takes precedence over a failure checked in the same call; Win keeps being
            // called on later calls to advance its phases, but only while Playing is false.
            if (Started && WinCondition)
            {
                if (!Playing)
                {
                    Win();
                }
            }
            else if (Started && FailCondition)
            {
                Fail();
            }

            if (MissionEvent != null)
                MissionEvent.Update();
        }

        private void Win()
        {
            // Phase 0 runs once, phase 1 polls until the player is more than 50 units from where
            // the target was, and phase 2 only idles.
            switch (Phase)
            {
                case 0:
                    if (target != null)
                    {
                        target.TogglePedPersistence(false);
                        blip?.Delete();
                        // The position is captured now because phase 1 measures the player's
                        // distance from it on later calls.
                        targetPosition = target.Position;

                    }

                    else
                    {
                        targetPosition = Player.Position;
                    }

                    Screen.ShowSubtitle("Leave the area.", 10000);
                    Wait(2000);
                    Phase++;
                    break;
                case 1:
                    if (Player.Position.DistanceTo(targetPosition) > 50)
                    {
                        Screen.ShowSubtitle($"Go back to ~b~{initiator.Member.Name}~w~.", 10000);
                        // Random.Next excludes its upper bound, so the reward is 300 to 1990 in
                        // steps of 10; for example, a roll of 45 pays 450.
                        var reward = Random.Next(30, 200) * 10;
                        initiator.GiveReward(reward, 0.05f);
                        Phase++;
                    }
                    Wait(1000);
                    break;
                case 2:
                    Wait(1000);
                    break;
            }
        }

        public override void Start()
        {
            // A new target is picked, which may differ from the one TryCreate found. If no rival
            // dealer remains, the contact drops the job: its behaviour ends once the talk starts.
            target = GetTarget();
            if (target == null)
            {
                initiator.Delete();
                return;
            }
            var targetGang = target.Gang.AbbreviatedName;
            var streetName = World.GetStreetName(target.Ped.Position);

            // The briefing is filled from the target's gang abbreviation and the street the target
            // stands on.
            Description = Main.GenerateDialogue("Hit", Main.PlayerGang.Ethnicity, targetGang, streetName);
            Title = "Hit Job";
            Objective = "Kill";
            // Random.Next(2, 4) yields 2 or 3 hours, which Accept turns into the deadline.
            LimitHours = Random.Next(2, 4);

        }

        private Member GetTarget()
        {
            // Non-rival dealers whose turf matches the contact's own turf.
            var playerDealersOnTurf = Main.Turves.SelectMany(t => t.Dealers)
                                                              .Where(d => !d.IsRivalMember && d.Turf == Main.GetPedTurf(initiator.Ped)).ToArray();

            var enemyGangMembers = Main.Turves.SelectMany(t => t.Dealers)
                                              .Where(d => d.IsRivalMember).ToArray();

            DrugDealer targetDealer = null;

            // The first rival dealer that shares a zone with one of these dealers is chosen; the
            // nested breaks stop at that first match, so list order decides ties.
            foreach (var playerDealer in playerDealersOnTurf)
            {
                foreach (var enemyDealer in enemyGangMembers)
                {
                    if (enemyDealer.Zone == playerDealer.Zone)
                    {
                        targetDealer = enemyDealer;
                        break;
                    }
                }
                if (targetDealer != null)
                    break;
            }

            // Without a zone match, the rival dealer nearest the player is used; with no rival
            // dealers at all, the result stays null.
            if (targetDealer == null && enemyGangMembers.Length > 0)
            {
                // Prioritize the closest enemy gang member to the player
                targetDealer = enemyGangMembers.OrderBy(d => d.Position.DistanceTo(Player.Position)).FirstOrDefault();
            }
            return targetDealer;
        }

        public override void Accept()
        {
            // The blip is placed at a point offset from the target through Around(20), so it marks
            // the area rather than the exact spot.
            blip = World.CreateBlip(target.Position.Around(20), 75);
            blip.Name = "Target";
            blip.Color = BlipColor.Red;
            blip.Alpha = 100;
            Main.Blips.Add(blip);

            if (AssistedMission)
            {
                _ = World.GetNextPositionOnStreet(Player.Position);
                _ = new List<Ped> { Player, initiator.Ped };
                initiator.Ped.BlockPermanentEvents = true;
            }

            initiator.Ped.IsPersistent = true;
            initiator.ReturnToPreviousTask();
            AssignTimeLimit(LimitHours);
            Screen.ShowSubtitle("Eliminate the ~r~target.~r~", 10000);
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CONFIRM_BEEP", "HUD_MINI_GAME_SOUNDSET", true);
            // Update only checks the win and fail conditions once this is set.
            Started = true;
        }

        private void Fail()
        {
            string[] failMaleDialogues = [
                "You had one job: take him out. Now he's laughing at us, making you look bad. Disappointing.",
                "Bro, you let him walk? After I trusted you? Makes us all look bad. Thought you were better.",
                "Thought you had it in you. Him still breathing is a direct diss. You let us down.",
                "Dropping the ball like this? Got me questioning why I chose you. You fucked up.",
                "This ain't just about missing a hit, it's about you making us look weak. You fucked up.",
                "You were supposed to handle it, make an example. Now he's out there, stronger than ever.",
                "Thought you had this. Him still here? That's a slap. Shit's messed up.",
                "We needed him gone yesterday, and here you are, letting him strut around. Disappointed.",
                "After all that talk, you let him slip? Makes me think twice. You dropped the ball.",
                "I was counting on you. Him still running his mouth is a bad look. You let the whole crew down."
            ];

            string[] failFemaleDialogues = [
                "That bitch still pushing on our streets? Are you fucking serious? I thought you could handle this.",
                "You let her walk? After all that talk? She's out there, thinking she runs shit now. You dropped the ball.",
                "So she's still out there, huh? Making us look like fools. I expected better, thought you had this locked down.",
                "She was right there, and you couldn't close it? Now she's laughing at us, making our block look weak. Unbelievable.",
                "I gave you one thing: take her off the chessboard. Now she's playing us. You fucked up, and we're all paying for it."
            ];
            // The set of lines is chosen by whether the target's ped model is male or female.
            string[] failDialogues = target.Ped.Model.IsMalePed ? failMaleDialogues : failFemaleDialogues;
            string failedDialogue = GenerateDescription(failDialogues);

            Main.IconNotification(initiator.Member.Texture, "~bold~Failed~bold~", initiator.Member.Name, failedDialogue, false);
            ShowMissionFailed();
            // Failure costs 0.10 respect, which is more than the 0.05 a win grants.
            Main.PlayerRespect -= 0.10f;
            Finish();
        }

        public override void Decline()
        {
            // When the job is declined before Accept, blip is still null, so Finish skips the
            // delete.
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CANCEL", "HUD_MINI_GAME_SOUNDSET", true);
            Finish();
        }

        /// <summary>
        /// This flags the mission as done and removes the target blip; it resets no persistence.
        /// </summary>
        public override void Finish()
        {
            blip?.Delete();
            Completed = true;
        }


    }
}
