/*
 * Runs an elimination job against a rival gang's hangout. TryCreate returns null unless the ped's
 * turf yields a target gang and a location. Accept spawns the Scenario, adds a route blip, and
 * puts the initiator plus up to two nearby same-gang peds in the player's crew as bodyguards.
 * Update processes the scenario until it is set up, has the initiator attack once the player is
 * within 25 units, and wins when every scenario ped is dead. Win then asks the player to drive the
 * initiator back to the start and pays out. Finish removes the crew membership.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Logic;
using RespectMoneyPower.Models;
using System.Collections.Generic;
using System.Linq;
using Task = System.Threading.Tasks.Task;

namespace RespectMoneyPower.Missions
{
    public class Shootout : Mission
    {
        private MissionBehaviour initiator;
        private List<BodyguardBehaviour> bodyguards;
        /// <summary>
        /// The initiator's position when the job was offered; Win sends the player back here.
        /// </summary>
        private Vector3 startPosition;
        private Vector3 enemyPosition;
        private Gang targetGang;
        private Scenario scenario;
        private bool spotted;
        private Blip blip;

        public override Ped MissionPed => initiator.Ped;

        /// <summary>
        /// Stays false until Accept has created the scenario.
        /// </summary>
        private bool winCondition => scenario != null && scenario.AllPedsDead;

        /// <summary>
        /// The job fails if either the player or the initiator dies.
        /// </summary>
        private bool failCondition => Player.IsDead || initiator.Member.IsDead;
        private Shootout(Ped ped) : base(MissionType.Shootout)
        {
            Member missionPedMember = new Member(ped, "");
            missionPedMember.TogglePedPersistence(false);
            startPosition = ped.Position;
            initiator = new MissionBehaviour(missionPedMember, this);
            Main.ObjectPool.Add(initiator);
        }

        public static Shootout TryCreate(Ped ped)
        {
            Turf pedTurf = Main.GetPedTurf(ped);
            if (pedTurf == null) return null;
            Gang targetGang = Main.PlayerGang.GetMissionTargetGang(pedTurf);
            if (targetGang == null) return null;

            Shootout shootout = new Shootout(ped);
            shootout.targetGang = targetGang;
            // The Shootout is built before the location check. A Vector3.Zero location returns
            // null.
            shootout.enemyPosition = GetRandomMissionLocation(targetGang);
            if (shootout.enemyPosition == Vector3.Zero) return null;

            return shootout;           
        }

        public override void Start()
        {
            Description = Main.GenerateDialogue("DriveBy", Main.PlayerGang.Ethnicity, 
                targetGang.Name, World.GetStreetName(enemyPosition));

            Title = "Shootout";
            Objective = "Elimination";           
            // LimitHours is set here and used by AssignTimeLimit in Accept, so Start must run
            // first.
            LimitHours = Random.Next(2, 4);
        }

        public override void Accept()
        {
            SpawnEnemies();

            blip = World.CreateBlip(scenario.Position);
            blip.ShowRoute = true;
            Main.Blips.Add(blip);

            initiator.Ped.IsPersistent = true;
            // Tracked as a script entity and made persistent for the length of the job.
            Main.ScriptEntities.Add(initiator.Member.Ped);
            AssignTimeLimit(LimitHours);
            Screen.ShowSubtitle("Eliminate the ~r~targets.~r~", 10000);
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CONFIRM_BEEP", "HUD_MINI_GAME_SOUNDSET", true);
            Started = true;

            // Add the player member and existing members
            List<Ped> bodyguardPeds = new List<Ped>();
            bodyguardPeds.Add(initiator.Ped);
            // This local shadows the bodyguards field, which is why the list below is assigned
            // through this. It looks for peds within 2 units that use the initiator's gang models
            // and keeps at most two.
            var bodyguards = World.GetNearbyPeds(initiator.Ped, 2f, initiator.Member.Gang.PedModels);
            if (bodyguards != null && bodyguards.Length > 0)
            {
                bodyguards = bodyguards.Take(2).ToArray();
                bodyguardPeds.AddRange(bodyguards);
            }

            this.bodyguards = new List<BodyguardBehaviour>();
            Main.PlayerCrew.AddToGroup(initiator.Ped, true);
            // The player's relationship group makes the initiator side with the player during the
            // fight.
            initiator.Ped.RelationshipGroup = Player.RelationshipGroup;

            foreach (var bodyguardPed in bodyguardPeds)
            {
                if (bodyguardPed != null)
                {
                    // Each bodyguard is made persistent, joins the crew, takes the player's
                    // relationship group and gets a BodyguardBehaviour in the pool. Finish undoes
                    // all of this.
                    bodyguardPed.IsPersistent = true;
                    var behaviour = new BodyguardBehaviour(bodyguardPed);

                    this.bodyguards.Add(behaviour);
                    Main.PlayerCrew.AddToGroup(bodyguardPed, true);
                    bodyguardPed.RelationshipGroup = Player.RelationshipGroup;
                    Main.ObjectPool.Add(behaviour);
                }
            }
        }

        private void SpawnEnemies()
        {
            scenario = new Scenario("Hangout", enemyPosition, targetGang);
        }

        public override void Decline()
        {
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CANCEL", "HUD_MINI_GAME_SOUNDSET", true);
            Finish();
        }

        public override void Finish()
        {
            // Reset player member
            Main.PlayerCrew.RemoveFromGroup(initiator.Ped);
            // The initiator goes back to the player gang's relationship group, not the player's
            // own.
            initiator.Ped.RelationshipGroup = Main.PlayerGang.RelationshipGroup;
            // Removes the initiator behaviour, which Robbery never does for its own.
            // Completed is set before cleanup, but the cleanup that follows still runs.
            Main.ObjectPool.Remove(initiator);
            Completed = true;

            // Reset bodyguards
            if (bodyguards != null && bodyguards.Any())
            {
                foreach (var bodyguard in bodyguards)
                {
                    if (bodyguard != null && bodyguard.Ped != null)
                    {
                        Main.PlayerCrew.RemoveFromGroup(bodyguard.Ped);
                        bodyguard.Ped.IsPersistent = false;
                        Main.ObjectPool.Remove(bodyguard);
                    }
                }

                bodyguards.Clear();
            }

            scenario?.Clear();
            blip?.Delete();
        }

        public override void Update()
        {
            if (Started)
            {
                // Fail finishes here but the frame does not return, so scenario processing below
                // still happens once more.
                if (failCondition)
                {
                    Fail();
                }

                if (!scenario.IsSetup)
                {
                    scenario.Process();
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
                    else if (!spotted && Player.Position.DistanceTo(enemyPosition) < 25f)
                    {
                        // The initiator attacks the first scenario ped once, when the player first
                        // comes within 25 units of the enemy position.
                        initiator.Ped.Task.Combat(scenario.Peds.First());
                        spotted = true;
                    }
                }
            }
        }

        private void Win()
        {
            switch (Phase)
            {
                // Phase 0 moves the existing blip to the start position and turns its route back
                // on.
                case 0:
                    
                    string startStreetName = World.GetStreetName(startPosition);
                    Screen.ShowSubtitle("Bring " + initiator.Member.Name + " back to ~y~" + startStreetName + "~w~.", 10000);

                    blip.ShowRoute = false;
                    blip.Position = startPosition;
                    blip.ShowRoute = true;
                    Wait(2000);
                    Phase++;
                    break;
                case 1:
                    // This advances only when the initiator is within 20 units of the start and
                    // sitting in a stopped vehicle, which is then left.
                    if (initiator.Member.Ped.Position.DistanceTo(startPosition) < 20f)
                    {
                        if (initiator.Member.Ped.IsInVehicle() && initiator.Member.Ped.CurrentVehicle.IsStopped)
                        {
                            initiator.Member.Ped.Task.LeaveVehicle();
                            Wait(2000);
                            Phase++;
                        }                       
                    }
                    Wait(1000);
                    break;
                case 2:
                    // Pays once the initiator is out of the vehicle. A draw of 57 gives 5700, with
                    // 0.075 passed along with it.
                    if (!initiator.Member.Ped.IsInVehicle())
                    {
                        blip.Delete();
                        int moneyReward = Random.Next(10, 200) * 100;
                        initiator.GiveReward(moneyReward, 0.075f);
                        Phase++;
                    }
                    Wait(500);
                    break;
                // Phase 3 only waits, so the reward is paid once.
                case 3:
                    Wait(500);
                    break;
            }
        }

        private void Fail()
        {
            ShowMissionFailed();                   
            // Failing costs 0.075 respect. Finish then releases the crew and the scenario.
            Main.PlayerRespect -= 0.075f;
            Finish();
        }
    }
}
