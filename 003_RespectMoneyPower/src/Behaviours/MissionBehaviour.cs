/*
 * Runs a gang member who offers a mission and later pays out its reward, using two phase-driven
 * state machines. Update draws the marker and, when not waiting, runs Play until GiveReward sets
 * CollectReward, after which PlayReward runs from phase 0. In Play the player walks up, talks
 * under a mission camera and accepts or declines through MissionInterface. In PlayReward the
 * player collects the scaled money and respect. Terminate ends the behaviour early if the ped is
 * lost, the mission is complete, the player dies, or, before the mission starts, the ped becomes
 * unavailable or walks off. Finish undoes the camera and marker, completes the mission once and
 * leaves the object pool.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using RespectMoneyPower.Missions;
using static RespectMoneyPower.UI;
using System;
using System.Drawing;
using System.Globalization;

namespace RespectMoneyPower.Behaviours
{
    public class MissionBehaviour : PedBehaviour
    {
        /// <summary>
        /// Read once when the type is first used, as strings from the MISSIONS section. They are
        /// parsed with the invariant culture, so "1.5" reads the same in every locale; the default
        /// "1" leaves rewards unchanged.
        /// </summary>
        private static readonly float MoneyRewardMultiplier = float.Parse(
            Main.Configuration.GetValue<string>("MISSIONS", "MoneyRewardMultiplier", "1"), CultureInfo.InvariantCulture);
        private static readonly float RespectRewardMultiplier = float.Parse(
           Main.Configuration.GetValue<string>("MISSIONS", "RespectRewardMultiplier", "1"), CultureInfo.InvariantCulture);

        public readonly Models.Member Member;

        public override Ped Ped { get; set; }

        private readonly Mission mission;
        private Marker marker;
        private readonly Functions.CameraFunction camera = new Functions.CameraFunction();

        /// <summary>
        /// Talking makes Terminate stop caring whether the ped is standing still; CollectReward
        /// selects PlayReward; Reward holds the scaled money (Item1) and respect (Item2).
        /// </summary>
        private bool Declined = false;
        private bool Talking = false;
        private bool CollectReward = false;
        private string HelpText;
        private (int, float) Reward;
       
        public override bool Terminate
        {
            get
            {
                // && binds tighter than ||, so the bracketed checks only apply until
                // mission.Started. For example, a ped walking away before being spoken to (Talking
                // false, IsStopped false) ends the behaviour, but the same ped after the mission
                // starts does not.
                if (Ped == null || IsComplete || !mission.Started && (IsAgitated || !Main.IsUsable(Ped) || Ped.IsInVehicle() || (!Talking && !Ped.IsStopped)) || Game.Player.Character.IsDead)
                    return true;

                return false;
            }
        }

        public MissionBehaviour(Models.Member member, Mission mission)
        {
            Member = member;
            Ped = member.Ped;

            this.mission = mission;
            marker = new Marker(Ped, member.Gang.MarkerColor, false, false);
            HelpText = $"Press ~INPUT_CONTEXT~ to talk to {Member.Name}.";
            Blip = Ped.AddBlip();
            Blip.Sprite = (BlipSprite)465;
            Blip.Name = $"{Member.Gang} Member";
            Blip.Color = BlipColor.White;
            Main.Blips.Add(Blip);
            // Stores where the ped stood when the offer was set up.
            ScenarioPosition = Ped.Position;
        }
        public override void Update()
        {
            // The marker is drawn before the wait check, so it stays on screen and keeps fading
            // during waits.
            if (marker.Visible)
                marker.Draw();
            
            if (!IsWaiting)
            {
                if (!CollectReward)
                    Play();
                else 
                    PlayReward();
            }
        }
        private void Play()
        {
            switch (Phase)
            {
                case 0:
                    // The prompt shows only within 4 units. Farther than 20 units, the check slows
                    // to once a second.
                    if (World.GetDistance(Player.Position, Ped.Position) < 4f)
                    {                        
                        Screen.ShowHelpTextThisFrame(HelpText);
                        if (Game.IsControlJustPressed(GTA.Control.Context))
                        {
                            mission.Start();
                            Talking = true;
                            // On talking, the ped stops reacting to events, both peds turn to face
                            // each other under the mission camera, and the blip is deleted and
                            // also taken out of Main.Blips.
                            Ped.SetConfigFlag(128, false);
                            Ped.BlockPermanentEvents = true;
                            ClearTasksImmediately();
                            camera.ActivateMissionCam(Ped);                            
                            Ped.Task.TurnTo(Player, -1);
                            Player.Task.TurnTo(Ped, -1);
                            marker.FadeOut();
                            Blip.Delete();
                            Main.Blips.Remove(Blip);
                            // The 2 second pause lets the turns finish before the greeting in
                            // phase 1.
                            Wait(2000);
                            Phase++;
                        }
                    }
                    else 
                    {
                        if (DistanceToPlayer > 20f)                        
                            Wait(1000);                                               
                    }
                    break;
                case 1:
                    // Phase 1 runs for one tick: greeting, sound and filling the mission screen.
                    Ped.PlayAmbientSpeech("GENERIC_HI", SpeechModifier.Force);
                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CHALLENGE_UNLOCKED", "HUD_AWARDS", true);
                    MissionInterface.Refresh(mission.Title, mission.Description, Member, mission);
                    Phase++;
                    break;
                case 2:
                    // The interface is drawn every tick until the player selects or cancels.
                    MissionInterface.Draw();
                    if (Game.IsControlJustPressed(GTA.Control.PhoneSelect))
                    {
                        camera.Clear();
                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CONTINUE", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
                        Ped.PlayAmbientSpeech("GENERIC_THANKS", SpeechModifier.Standard);
                        Player.Task.ClearAll();
                        MissionInterface.Buttons.Visible = false;
                        MissionInterface.Profile.Headshots.Clean();
                        mission.Accept();
                        Phase++;
                    }
                    else if (Game.IsControlJustPressed(GTA.Control.PhoneCancel))
                    {
                        // Declining releases the ped back to ambient life and its earlier task,
                        // then holds for 5 seconds before phase 3.
                        Ped.IsPersistent = false;
                        Ped.PlayAmbientSpeech("GENERIC_BYE", SpeechModifier.Force);
                        ReturnToPreviousTask();
                        camera.Clear();
                        Player.Task.ClearAll();
                        MissionInterface.Buttons.Visible = false;
                        MissionInterface.Profile.Headshots.Clean();
                        mission.Decline();
                        Declined = true;
                        Wait(5000);
                        Phase++;
                    }
                    break;
                case 3:
                    // A declined offer only clears the blip here. An accepted one stays in phase
                    // 3, checking every 2 seconds, until GiveReward resets Phase or Terminate ends
                    // it.
                    if (Declined)
                        Blip?.Delete();                    
                    else 
                        Wait(2000);                            
                break;
            }
        }
        private void PlayReward()
        {
            switch (Phase)
            {                
                case 0:
                    // Reward phase 0 waits until the player is within 4 units.
                    if (World.GetDistance(Player.Position, Ped.Position) < 4f)
                    {
                        ClearTasksImmediately();
                        Ped.Task.TurnTo(Player, -1);
                        Phase++;
                    }
                    break;
                case 1:
                    Ped.PlayAmbientSpeech("GENERIC_HI", SpeechModifier.Force);
                    Phase++;
                    break;
                case 2:
                    Screen.ShowHelpTextThisFrame("Press ~INPUT_CONTEXT~ to collect your reward.");
                    // Distance is checked again at the key press because the player may have
                    // walked off after the greeting.
                    if (Game.IsControlJustPressed(GTA.Control.Context) && World.GetDistance(Player.Position, Ped.Position) < 4f)
                    {
                        marker.FadeOut();

                        Game.Player.Money += Reward.Item1;
                        Main.PlayerRespect += Reward.Item2;

                        mission.ShowMissionPassed();
                        mission.Finish();
                        Blip.Delete();

                        Ped.Task.TurnTo(Player, -1);                        
                        Ped.PlayAmbientSpeech("GENERIC_THANKS", SpeechModifier.Force);

                        // Next(10, 20) gives 10 to 19, so the pause is 1000 to 1900 ms.
                        Wait(Random.Next(10, 20) * 100);
                        Phase++;
                    }
                    break;
                case 3:
                    // Cleanup waits until the thanks line ends and the marker has fully faded.
                    if (!Ped.IsAmbientSpeechPlaying && !marker.Visible)
                    {
                        ReturnToPreviousTask();
                        Delete();
                        Finish();
                    }
                    break;
            }
        }
        /// <summary>
        /// Swaps in a gold marker and a new blip, and resets Phase so PlayReward starts from the
        /// approach. Money is scaled and truncated: 333 with multiplier 1.5 gives 499.5, stored as
        /// 499.
        /// </summary>
        public void GiveReward(int money, float respect)
        {
            marker = new Marker(Ped, Color.Gold, true, false);
            CollectReward = true;
            Phase = 0;           
            Blip = Ped.AddBlip();
            Blip.Color = BlipColor.White;
            Blip.Sprite = (BlipSprite)367;
            Blip.Name = Member.Name;
            Main.Blips.Add(Blip);
            Reward = ((int)(money * MoneyRewardMultiplier), respect * RespectRewardMultiplier);        
        }
        public override void Finish()
        {
            // The camera is cleared only if active, and a fade is started only if one isn't
            // already running.
            if (camera.Activated)
                camera.Clear();

            if (marker != null)
            {
                if (marker.Visible && !marker.DoFadeOut)
                    marker.FadeOut();
            }
            
            // mission.Completed is set here, so through this method the mission is finished at
            // most once.
            if (!mission.Completed)
            {
                Delete();
                Finished = true;
                mission.Finish();
                mission.Completed = true;
            }

            // The ped is released and sent back to its earlier task before the behaviour leaves
            // the pool.
            Ped.MarkAsNoLongerNeeded();
            ReturnToPreviousTask();
            Main.ObjectPool.Remove(this);
        }
    }
}
