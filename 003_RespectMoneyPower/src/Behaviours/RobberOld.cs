/*
 * Runs one armed gang ped robbing a victim through three states: running to the victim, robbing,
 * and fleeing to a vehicle. Update picks the step method by State and calls Finish as soon as the
 * robber enters combat. The static IsPlayerBeingRobbed is shared by all instances, so only the
 * first robber in range becomes MainRobber, starts the camera hint and drives the handover; others
 * in a group robbery stay in RobbingVictim and do nothing more in Update. In the handover the
 * victim throws a wallet prop, and when the victim is the player their money, inventory and
 * carried stash move into an inventory tied to the robber through PickupHandler. Terminate ends
 * the robbery if the robber dies or fights, the victim runs or gets far away, or the victim is
 * armed and has a clear line of sight; Finish then turns the robber on an armed or fleeing victim.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using RespectMoneyPower.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RespectMoneyPower.Behaviours
{
    public class RobberOld : PedBehaviour
    {
        public override Ped Ped { get; set; }
        public Ped Victim { get; set; }
        
        private Prop DroppedItem {  get; set; }
        public Vehicle EscapeVehicle { get; set; }
        private readonly Gang Gang;

        public bool IsEscaping = false;
        public bool IsRobbing = false;

        public bool MainRobber;
        public bool GroupRobbery;

        /// <summary>
        /// Static, so it is shared by every robber: a second robbery can't take the main role while
        /// one is in progress.
        /// </summary>
        public static bool IsPlayerBeingRobbed;

        public override bool Terminate
        {
            get
            {
                // For example, during a robbery a victim 13 units away counts as fleeing (over
                // 12); at 80 units any victim counts as escaping (over 75).
                if (Ped == null || Ped.IsDead || Ped.IsInCombat || (IsRobbing && VictimIsFleeing) || VictimIsEscaping || (VictimIsArmed && HasClearLineOfSight(Victim, true)))
                    return true;
                else 
                    return false;
            }
        }
        /// <summary>
        /// The robbery starts within 6 units; once it is under way, a victim beyond 12 units counts
        /// as fleeing.
        /// </summary>
        private const float DistanceToRob = 6f;
        private const float FlightDistance = 12f;

        /// <summary>
        /// Any weapon group other than Unarmed counts as armed, including melee weapons.
        /// </summary>
        private bool VictimIsArmed => Victim.Weapons.Current.Group != WeaponGroup.Unarmed;
        private bool VictimIsFleeing => IsRobbing && DistanceToVictim > FlightDistance;
        private bool VictimIsEscaping => DistanceToVictim > 75f;
        private float DistanceToVictim => Ped.Position.DistanceTo(Victim.Position);

        /// <summary>
        /// Every switch to a new state sets Phase to 0, so each step method starts at its first
        /// case.
        /// </summary>
        public RobberState State = RobberState.RunningToVictim;

        /// <summary>
        /// The gang is looked up from the ped's model and arms the robber. Tasks are cleared so the
        /// robbery sequence starts cleanly.
        /// </summary>
        public RobberOld(Ped ped, Ped victim, Vehicle escapeVehicle = null, bool groupRobbery = false) : base(ped)
        {
            Victim = victim;
            Gang = Main.GetModelGang(ped.Model);
            Gang.GiveWeapon(Ped, false);
            Ped.SetConfigFlag((PedConfigFlagToggles)329, true);
            ClearTasksImmediately();
            EscapeVehicle = escapeVehicle;
            GroupRobbery = groupRobbery;
        }
        /// <summary>
        /// Turning the hint off only acts if a hint is active, so repeated calls from fleeing and
        /// Finish don't replay the focus-out effect.
        /// </summary>
        private void SetGameplayHint(bool toggle)
        {
            if (toggle)
            {
                Screen.StartEffect(GTA.UI.ScreenEffect.FocusIn, 2000);
                Function.Call(Hash.SET_GAMEPLAY_HINT_FOV, 40f);
                Function.Call(Hash.SET_GAMEPLAY_ENTITY_HINT, Ped, 0.25f, 0f, 0.5f, 1, 30000, 2000, 2000);
                return;
            }
            
            if (Function.Call<bool>(Hash.IS_GAMEPLAY_HINT_ACTIVE))
            {
                Screen.StopEffect(GTA.UI.ScreenEffect.FocusIn);
                Screen.StartEffect(GTA.UI.ScreenEffect.FocusOut, 2000);
                Function.Call(Hash.STOP_GAMEPLAY_HINT, false);
            }            
        }
        private void RunToVictim()
        {
            switch (Phase)
            {
                case 0:
                    // The sequence gets the robber out of any vehicle and then follows the victim.
                    // The sequence is disposed once it has been handed to the ped.
                    var sequence = new TaskSequence();
                    if (Ped.IsInVehicle())
                        sequence.AddTask.LeaveVehicle(LeaveVehicleFlags.LeaveDoorOpen);

                    sequence.AddTask.FollowToOffsetFromEntity(Victim, Vector3.Zero, 2f);
                    sequence.Close();
                    Ped.Weapons.Select(Ped.Weapons.BestWeapon);
                    Ped.Task.PerformSequence(sequence);
                    sequence.Dispose();
                    Phase++;
                    break;
                case 1:
                    // Checked every 500 ms. In range, the robber aims and shouts; only the first
                    // robber to arrive takes the main role.
                    if (DistanceToVictim < DistanceToRob)
                    {
                        Function.Call(Hash.TASK_AIM_GUN_AT_ENTITY, Ped, Victim, 4f, 7f);
                        Ped.KeepTaskWhenMarkedAsNoLongerNeeded = true;
                        Ped.PlayAmbientSpeech("DRAW_GUN", SpeechModifier.ForceShouted);
                        IsRobbing = true;

                        if (!IsPlayerBeingRobbed)
                        {
                            SetGameplayHint(true);
                            Audio.PlaySoundAndForget("CHECKPOINT_NORMAL", "HUD_MINI_GAME_SOUNDSET");
                            Function.Call(Hash.ADD_SHOCKING_EVENT_FOR_ENTITY, (int)Main.ShockingEventType.EVENT_SHOCKING_SEEN_WEAPON_THREAT, Ped, 60000f);
                            IsPlayerBeingRobbed = true;
                            MainRobber = true;
                        }

                        State = RobberState.RobbingVictim;
                        // Phase 0 of Rob is the player prompt.
                        Phase = 0;
                    }
                    Wait(500);
                    break;
            }
        }
        private void Rob()
        {
            switch (Phase)
            {
                case -1:
                    // Reached after the victim was told to leave a vehicle. Once out, the victim
                    // raises their hands, Interval 0 makes polling run every tick, and the prompt
                    // is skipped by jumping to phase 1.
                    if (!Victim.IsInVehicle())
                    {
                        Function.Call(Hash.TASK_HANDS_UP, Victim, -1, Ped, -1, 0);
                        Interval = 0;
                        Phase = 1;
                    }
                    break;
                case 0:
                    Screen.ShowHelpTextThisFrame($"You are being ~r~robbed~w~, be cautious!\nPress ~INPUT_CONTEXT~ to drop your belongings.", false);
                    // Holding the key counts, not just a fresh press.
                    if (Game.IsControlPressed(Control.Context))
                    {
                        if (Victim.IsInVehicle())
                        {                            
                            Victim.Task.LeaveVehicle(LeaveVehicleFlags.None);
                            Wait(1500);
                            Phase = -1;
                        }
                        else 
                        {
                            Function.Call(Hash.TASK_HANDS_UP, Victim, -1, Ped, -1, 0);
                            Phase++;
                        }
                    }
                    break;
                case 1:
                    // Waits until the victim faces the robber within 60 degrees, then pauses 3
                    // seconds.
                    if (Function.Call<bool>(Hash.IS_PED_FACING_PED, Victim, Ped, 60f))
                    {
                        Wait(3000);
                        Phase++;
                    }
                    break;
                case 2:
                    Victim.Task.PlayAnimation("anim@mugging@victim@toss_ped@", "throw_object_left_pocket_male");
                    Phase++;
                    break;
                case 3:                    
                    // Past 60% of the throw animation, a wallet prop appears at the victim's left
                    // hand and is pushed forward and upward.
                    if (Function.Call<float>(Hash.GET_ENTITY_ANIM_CURRENT_TIME, Victim, "anim@mugging@victim@toss_ped@", "throw_object_left_pocket_male") > 0.6)
                    {
                        var bone = Victim.Bones[Bone.PH_L_Hand];
                        DroppedItem = World.CreateProp("prop_ld_wallet_01", bone.Position, true, false);
                        DroppedItem.HasGravity = true;
                        DroppedItem.IsCollisionEnabled = true;
                        DroppedItem.IsPositionFrozen = false;
                        DroppedItem.ApplyForce((Victim.ForwardVector * 3f) + Victim.UpVector, -Victim.Rotation, ForceType.MaxForceRot);
                        Phase++;                        
                    }
                    Wait(50);
                    break;
                case 4:
                    // Runs once the throw animation has ended.
                    if (!Function.Call<bool>(Hash.IS_ENTITY_PLAYING_ANIM, Victim, "anim@mugging@victim@toss_ped@", "throw_object_left_pocket_male", 3))
                    {
                        IsRobbing = false;
                        // Belongings move only for the player; an NPC victim goes through the
                        // throw but loses nothing here.
                        if (Victim == Player)
                        {
                            var inventory = new Inventory(Ped);
                            inventory.Add(PlayerInventory);
                            inventory.Money += Game.Player.Money;

                            PlayerInventory.Clear();
                            Game.Player.Money = 0;

                            if (Main.PlayerStash.State == StashState.Carrying)
                            {
                                // The stash counts only while the player is carrying it; its items
                                // and money join the robber's inventory and the stash is emptied.
                                inventory.Add(Main.PlayerStash.Inventory);
                                inventory.Money += Main.PlayerStash.Inventory.Money;
                                Main.PlayerStash.Inventory.Clear();
                            }
                            Main.PickupHandler.Add(Ped, inventory);
                        }
                        // The flag is cleared here so the next robbery can take the main role.
                        IsPlayerBeingRobbed = false;
                        Audio.PlaySoundAt(Ped, "Bus_Schedule_Pickup", "DLC_PRISON_BREAK_HEIST_SOUNDS");
                        DroppedItem.Delete();
                        Ped.PlayAmbientSpeech("WON_DISPUTE", SpeechModifier.Force);
                        // Random pause of 0 to 900 ms, then polling returns to every 200 ms.
                        Wait(Random.Next(0, 10) * 100);
                        Interval = 200;
                        Phase++;
                    }
                    break;
                case 5:
                    // The victim is released only after the robber's taunt ends.
                    if (!Ped.IsAmbientSpeechPlaying)
                    {
                        Victim.Task.ClearAll();
                        State = RobberState.Fleeing;
                        Phase = 0;
                    }
                    break;
                    
            }
        }

        private void FleeToClosestVehicle()
        {
            switch (Phase)
            {
                case 0:
                    // The escape vehicle is either the one given to the constructor or the nearest
                    // free one found now; if there is none, the robber goes straight to phase 3 on
                    // foot.
                    if (EscapeVehicle == null)                    
                       FindEscapeVehicle();                    

                    if (EscapeVehicle != null)
                    {
                        IsEscaping = true;
                        Function.Call(Hash.TASK_GO_TO_ENTITY_WHILE_AIMING_AT_ENTITY, Ped, EscapeVehicle, Victim, 2f, false, -1f, 1082130432, 1, 0, -957453492);
                        SetGameplayHint(false);
                        Phase++;
                    }
                    else
                        Phase = 3;

                    break;
                case 1:
                    // The robber boards once within 5 units of the vehicle or more than 20 from
                    // the player. A solo robber takes the driver seat and may jack anyone; in a
                    // group robbery any seat will do.
                    if ((EscapeVehicle != null && Ped.Position.DistanceTo(EscapeVehicle.Position) < 5) || DistanceToPlayer > 20f)
                    {
                        if (!GroupRobbery)
                            Ped.Task.EnterVehicle(EscapeVehicle, VehicleSeat.Driver, -1, 2f, EnterVehicleFlags.JackAnyone);
                        else
                            Ped.Task.EnterVehicle(EscapeVehicle, VehicleSeat.Any, -1, 2f, EnterVehicleFlags.ResumeIfInterupted);

                        Phase++;
                    }
                    else if (EscapeVehicle == null)
                        Phase = 3;

                    break;
                case 2:
                    // Waits until the robber is in a vehicle.
                    if (Ped.IsInVehicle())
                        Phase++;
                    break;
                case 3:
                    // Only a solo robber is tasked to flee; group robbers keep their vehicle task.
                    // Both end with Finish.
                    if (!GroupRobbery)
                    {
                        Ped.SetConfigFlag(128, false);
                        Ped.SetConfigFlag(229, true);
                        Ped.Task.FleeFrom(Victim, -1);
                    }
                    Finish();
                    break;
            }
        }

        private void FindEscapeVehicle()
        {
            // Keeps drivable vehicles within 75 units whose driver seat is free. They are sorted
            // by squared distance, which gives the same order as distance. FirstOrDefault returns
            // null when the list is empty.
            IEnumerable<Vehicle> vehicles = World.GetNearbyVehicles(Ped, 75f)
                .Where(x => x.IsDriveable && x.IsSeatFree(VehicleSeat.Driver));

            var closestVehicle = vehicles
                .OrderBy(vehicle => vehicle.Position.DistanceToSquared(Ped.Position)).FirstOrDefault();

            EscapeVehicle = closestVehicle;
        }

        public override void Update()
        {
            // Combat is checked every tick before any state step, so a fight ends the robbery at
            // once.
            if (Ped.IsInCombat)
            {
                Finish();
                return;
            }            

            if (State == RobberState.RunningToVictim)
                RunToVictim();
            else if (State == RobberState.RobbingVictim && MainRobber)
                Rob();
            else if (State == RobberState.Fleeing)
                FleeToClosestVehicle();            
        }

        public override void Finish()
        {
            // An armed or fleeing victim turns the robber hostile, with a shout if the victim is
            // running.
            if (VictimIsArmed || VictimIsFleeing)
            {
                if (VictimIsFleeing)
                    Ped.PlayAmbientSpeech("FOOT_CHASE", SpeechModifier.ForceShouted);

                Ped.Task.FightAgainst(Victim);
            }

            SetGameplayHint(false);
            // A main robber that ends before the handover frees the flag for the next robbery.
            if (MainRobber && IsRobbing)
                IsPlayerBeingRobbed = false;
            Finished = true;
        }

        public enum RobberState 
        {
            RunningToVictim,
            RobbingVictim,
            Fleeing
        }
    }
}
