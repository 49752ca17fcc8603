/*
 * Runs one ped's side of a street drug deal as a set of phase-by-phase state machines that move
 * forward on repeated Update calls. Update picks a path from State. In None, the ped either buys
 * from the player or declines. In BuyingFromVehicle, the ped gets into the dealer's vehicle,
 * talks, and gets out. The buying path moves through a greeting, an approach check, a sale camera
 * and prompt, a two-ped hand-over animation, the sale, and a cleanup that alerts rival dealers and
 * nearby gang members. The static IsBuying flag is shared by all instances, which stops two
 * hand-overs from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading.Tasks;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using LemonUI.Elements;
using Newtonsoft.Json.Bson;
using RespectMoneyPower.Behaviours.Functions;
using RespectMoneyPower.Common;
using RespectMoneyPower.Logic;
using RespectMoneyPower.Models;

namespace RespectMoneyPower.Behaviours
{
    /// <summary>
    /// Each phase method below advances Phase itself, so a phase repeats on every Update until its
    /// condition holds or it jumps to another phase.
    /// </summary>
    public class BuyerBehaviour : PedBehaviour
    {
        public override Ped Ped { get; set; }

        /// <summary>
        /// Proximity measures against this ped. The first constructor sets it to the player; the
        /// vehicle constructor sets it to the given dealer.
        /// </summary>
        private Ped dealer;
        private Vehicle dealerVehicle;
        /// <summary>
        /// Null for walk-up buyers until case 4 creates a street sale. For ordered buyers, it is
        /// passed to the constructor up front.
        /// </summary>
        private DrugSale sale { get; set; }
        /// <summary>
        /// Update acts only on None and BuyingFromVehicle. WaitingForVehicle, set by the vehicle
        /// constructor, leaves Update idle until State is set to BuyingFromVehicle through the
        /// public setter.
        /// </summary>
        public enum BuyerState
        {
            None, WaitingForVehicle, BuyingFromVehicle
        }

        public BuyerState State { get; set; } = BuyerState.None;

        private CameraFunction camera;
        private RelationshipGroup relationshipGroup;
        /// <summary>
        /// Together with LookAroundTimer, this limits case 3 to a single look-around. The timer
        /// holds the game time before which no new roll is made.
        /// </summary>
        private bool LookedAround = false;
        private int LookAroundTimer = 0;
        private string HelpText = String.Empty;
        private int AnimationPhase = 0;
        /// <summary>
        /// True for pre-arranged buyers. They hold still until the dealer is within 15 units and
        /// skip the walk-up greeting in case 0.
        /// </summary>
        private readonly bool Ordered;

        private bool WillBuy, StartedScenario;
        /// <summary>
        /// Because this is static, a second buyer cannot pass the case 3 check while another buyer
        /// holds the sale camera. It is set in case 3 and cleared on the exits from phases 4 to 7
        /// and in Finish.
        /// </summary>
        private static bool IsBuying = false;
        /// <summary>
        /// An ordered buyer picks one of these at random to idle while the dealer is between 15 and
        /// 250 units away.
        /// </summary>
        private static string[] idleScenarios = new string[]
        {
            "WORLD_HUMAN_STAND_IMPATIENT",
            "WORLD_HUMAN_STAND_MOBILE",
            "WORLD_HUMAN_SMOKING"
        };

        /// <summary>
        /// The player's hand-over clip. Case 6 polls for it before slowing it down.
        /// </summary>
        private readonly static (string, string) Animation =
            ("anim@am_hold_up@male", "shoplift_high");

        /// <summary>
        /// With a sale, the ped becomes an ordered customer: always willing, marked with a yellow
        /// routed blip registered in Main.Blips, and turned toward a street position. Without a
        /// sale, Main.WillBuyDrugs rolls the ped's willingness.
        /// </summary>
        public BuyerBehaviour(Ped ped, DrugSale sale = null) :
            base(ped)
        {
            if (sale != null)
            {
                Ordered = true;
                WillBuy = true;

                Blip = Ped.AddBlip();
                Blip.Name = "Customer";
                Blip.Color = BlipColor.Yellow;
                Blip.Scale = 0.8F;
                Blip.ShowRoute = true;
                Main.Blips.Add(Blip);

                var streetPosition = Main.GetNextPositionOnStreet(Ped.Position, Main.Nodetype.Road, false);
                Ped.Task.TurnTo(streetPosition);
                this.sale = sale;
            }
            else
            {
                Ordered = false;
                WillBuy = Main.WillBuyDrugs(ped, true);
                Ped.SetConfigFlag(329, true);
            }

            // Both branches measure distance against the player.
            dealer = Player;
            State = BuyerState.None;
        }

        /// <summary>
        /// Sets up a buyer who waits for a dealer's vehicle. A relationship group named after the
        /// ped's handle is made a companion of the dealer's group, and the ped is then moved into
        /// it.
        /// </summary>
        public BuyerBehaviour(Ped ped, Ped dealer, Vehicle dealerVehicle) :
            base(ped)
        {
            this.dealer = dealer;
            this.dealerVehicle = dealerVehicle;
            var streetPosition = Main.GetNextPositionOnStreet(Ped.Position, Main.Nodetype.Road, false);
            Ped.Task.TurnTo(streetPosition);
            Ped.SetConfigFlag(329, true);
            State = BuyerState.WaitingForVehicle;
            Ordered = true;

            Ped.Task.ClearAll();

            relationshipGroup = World.AddRelationshipGroup($"BUYER{Ped.Handle}");
            relationshipGroup.SetRelationshipBetweenGroups(dealer.RelationshipGroup, GTA.Relationship.Companion, true);
            Ped.RelationshipGroup = relationshipGroup;
        }

        /// <summary>
        /// A missing, dead or fleeing ped ends the behaviour, and so does IsComplete, which Finish
        /// sets.
        /// </summary>
        public override bool Terminate => (Ped == null || !Ped.Exists() || IsComplete || Ped.IsDead || Ped.IsFleeing);

        /// <summary>
        /// Straight-line distance to the dealer. It is compared against the 2, 10, 15 and 250 unit
        /// thresholds below.
        /// </summary>
        private float Proximity => World.GetDistance(Ped.Position, dealer.Position);
        public override void Update()
        {
            if(State == BuyerState.None)
            {
                if(Ordered)
                {
                    // An ordered buyer does nothing further while the dealer is beyond 15 units,
                    // and checks again after Wait(1000).
                    if(Proximity > 15)
                    {
                        Wait(1000);
                        return;
                    }
                }

                if (WillBuy)
                    BuyFromPlayer();
                else
                    DeclinePlayer();
            }
            else if(State == BuyerState.BuyingFromVehicle)
            {
                BuyFromVehicle();
            }
        }

        private void BuyFromVehicle()
        {
            switch(Phase)
            {
                case 0:
                    // Sends the ped to any seat of the dealer's vehicle, then moves on after
                    // Wait(2000) without checking that the entry started. Case 1 polls until the
                    // ped is inside.
                    Ped.Task.EnterVehicle(dealerVehicle, VehicleSeat.Any, -1, 1.5F, (EnterVehicleFlags)8388609);
                    Wait(2000);
                    Phase++;
                    break;
                case 1:
                    if(Ped.IsInVehicle(dealerVehicle))
                    {
                        Ped.Task.LookAt(dealer);
                        Ped.PlayAmbientSpeech("GENERIC_HOWS_IT_GOING", SpeechModifier.Force);
                        // Random.Next(50, 80) * 100 holds the conversation for 5000 to 7900 ms,
                        // since the upper bound is exclusive.
                        Wait(Random.Next(50, 80) * 100);
                        Phase++;
                    }
                    Wait(250);
                    break;
                case 2:
                    Ped.PlayAmbientSpeech("GENERIC_THANKS", SpeechModifier.Force);
                    Ped.Task.LeaveVehicle(LeaveVehicleFlags.None);
                    Wait(1000);
                    Phase++;
                    break;
                case 3:
                    // Polls until the ped has left the vehicle, then restores the earlier task and
                    // finishes the behaviour.
                    if(!Ped.IsInVehicle(dealerVehicle))
                    {
                        Ped.Task.ClearLookAt();
                        ReturnToPreviousTask();
                        Finish();
                    }
                    Wait(200);
                    break;
            }
        }

        private void DeclinePlayer()
        {
            switch(Phase)
            {
                case 0:
                    // Waits for the player's speech to end so the refusal does not talk over it.
                    // The pause that follows is 400 to 1500 ms.
                    if(!Player.IsAnySpeechPlaying)
                    {
                        Ped.Task.LookAt(Player);
                        Wait(Random.Next(4, 16) * 100);
                        Phase ++;
                    }
                    break;
                case 1:
                    Ped.PlayAmbientSpeech("GENERIC_NO", SpeechModifier.Force);
                    Ped.KeepTaskWhenMarkedAsNoLongerNeeded = true;
                    // The head-shake gesture is skipped for seated peds. A ped with an attached
                    // entity gets gesture_head_no instead of the soft nod.
                    if(!IsSitting)
                    {
                        var gender = Ped.Gender == Gender.Male ? 'm' : 'f';
                        var clip = Ped.AttachedEntity == null ? "gesture_nod_no_soft" : "gesture_head_no";
                        Ped.Task.PlayAnimation($"gestures@{gender}@standing@casual", clip, 4f, -4f, -1, AnimationFlags.UpperBodyOnly | AnimationFlags.AllowRotation, 0f);
                    }

                    Player.Task.ClearLookAt();
                    // A refusal alerts every spawned rival dealer on every turf, just as case 9
                    // does after a sale.
                    AlertRivalDealers();
                    var policeChance = Main.PoliceCallProbability.GetPoliceCallChance(Ped.Position);
                    // The snitch chance depends on the ped's position. When the roll hits, a
                    // SnitchBehaviour for this ped is added to the object pool.
                    if (Main.Probability(policeChance))
                    {
                        Main.ObjectPool.Add(new SnitchBehaviour(Ped));
                    }
                    Wait(3000);
                    Delete();
                    break;
            }
        }

        private void BuyFromPlayer()
        {
            switch(Phase)
            {
                case 0:
                    // Walk-up buyers are set up here once the player stops talking. Ordered buyers
                    // were set up in the constructor, so they only get a slower Interval.
                    if (!Ordered)
                    {
                        if (Player.IsAnySpeechPlaying) break;

                        Blip = Ped.AddBlip();
                        Blip.Name = "Customer";
                        Blip.Color = (BlipColor)53;
                        Blip.Scale = 0.75F;
                        Main.Blips.Add(Blip);
                        var gender = Ped.Gender == Gender.Male ? "m" : "f";
                        Ped.Task.PlayAnimation($"gestures@{gender}@standing@casual", "gesture_pleased", 4f, -1, AnimationFlags.UpperBodyOnly | AnimationFlags.AllowRotation);
                        Ped.BlockPermanentEvents = true;

                        Ped.Task.LookAt(Player);
                        Ped.SetConfigFlag(225, true);
                        Interval = 100;
                        Phase++;
                    }
                    else
                    {
                        Interval = 500;
                        Phase++;
                    }
                    break;
                case 1:
                    // Walk-up buyers move on at once. Ordered buyers move on only within 15 units;
                    // otherwise, within 250 units, they start one idle scenario.
                    if (!Ordered || Ordered && Proximity <= 15)
                    {
                        ClearTasksImmediately();
                        Interval = 50;
                        Ped.Task.TurnTo(Player);
                        // Allows 800 to 2000 ms for the turn before the greeting.
                        Wait(Random.Next(8, 21) * 100);
                        Phase ++;
                    }
                    else if (!StartedScenario && Ordered && Proximity < 250)
                    {
                        var scenario = idleScenarios[Random.Next(idleScenarios.Length)];
                        Ped.Task.StartScenario(scenario, Ped.Heading);
                        StartedScenario = true;
                    }
                    break;
                case 2:
                    // Repeats until the ped faces the player. Walk-up buyers then agree, and
                    // ordered buyers say hello.
                    if (FacingPlayer)
                    {
                        if (!Ordered)
                            Ped.PlayAmbientSpeech("GENERIC_YES", SpeechModifier.Force);
                        else
                            Ped.PlayAmbientSpeech("GENERIC_HI", SpeechModifier.Force);
                        Phase++;
                    }
                    break;
                case 3:
                    var playerFacingPed = IsPlayerFacingPed(60);
                    // The hand-over starts only when no other buyer holds IsBuying, the player is
                    // on foot within 2 units and passes IsPlayerFacingPed(60), and the ped is not
                    // seated.
                    if (!IsBuying && Proximity <= 2 && !Player.IsInVehicle() && !IsSitting && IsPlayerFacingPed(60))
                    {
                        // Main.IsDealing gates the sale. Without it, the ped brushes the player
                        // off and jumps to cleanup at case 8.
                        if (Main.IsDealing)
                        {
                            Ped.Task.TurnTo(Player);
                            Player.Task.TurnTo(Ped);
                            // Preloads the look-around dictionary that case 8 later removes.
                            Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_guard_patrol@male@idle_a");
                            camera = new CameraFunction();
                            camera.ActivateSellCam(Ped);
                            Wait(500);
                            // Claims the shared hand-over. From here on, each exit path has to
                            // clear IsBuying and the camera.
                            IsBuying = true;
                            Interval = 0;
                            Phase++;
                        }
                        else
                        {
                            Ped.PlayAmbientSpeech("GENERIC_WHATEVER", SpeechModifier.Force);
                            Main.IgnorePlayer.Remove(Player);
                            Ped.Task.ClearLookAt();
                            ReturnToPreviousTask();
                            Phase = 8;
                        }
                    }
                    else if (Proximity > 10)
                    {
                        Ped.PlayAmbientSpeech("GENERIC_WHATEVER", SpeechModifier.Force);
                        Main.IgnorePlayer.Remove(Player);
                        Ped.Task.ClearLookAt();
                        ReturnToPreviousTask();
                        Phase = 8;
                    }
                    else
                    {
                        // Once the timer has passed and the player is looking away, a
                        // Main.Probability(40) roll plays the look-around. Otherwise, the next try
                        // is pushed 1000 to 3000 ms out, from Random.Next(10, 31) * 100.
                        if (!LookedAround && Game.GameTime > LookAroundTimer && !playerFacingPed)
                        {
                            if (Main.Probability(40))
                                PlayLookAround();
                            else
                                LookAroundTimer = Game.GameTime + Random.Next(10, 31) * 100;
                        }
                    }
                    break;
                case 4:
                    if (IsFacingPed(Player, 60))
                    {
                        if (!Ordered)
                            Ped.PlayAmbientSpeech("GENERIC_BUY", SpeechModifier.Force);
                        else
                            Ped.PlayAmbientSpeech("GENERIC_HOWS_IT_GOING", SpeechModifier.Force);

                        PlayLookAround();
                        // Walk-up buyers get their sale built here from the player's inventory.
                        // Ordered buyers reuse the sale given to the constructor.
                        if (sale == null)
                        {
                            if (Main.IsDealing)
                                sale = new DrugSale(SaleType.StreetSale, PlayerInventory, 0);
                            else
                            {
                                // No sale: the hand-over is released and the ped backs out.
                                IsBuying = false;
                                camera.Clear();
                                Ped.PlayAmbientSpeech("GENERIC_WHATEVER", SpeechModifier.Force);
                                Phase = 8;
                                break;
                            }
                        }

                        // The prompt text comes from the sale, and case 5 shows it again on each
                        // update until the player answers.
                        HelpText = sale.HelpText;
                        Phase++;
                    }
                    break;
                case 5:
                    Screen.ShowHelpTextThisFrame(HelpText);
                    // Context confirms and locks both peds into the hand-over. PhoneCancel backs
                    // out, releasing IsBuying and the camera before jumping to case 8.
                    if (Game.IsControlJustPressed(GTA.Control.Context))
                    {
                        HelpText = String.Empty;
                        Ped.Task.ClearAll();
                        Ped.Task.StandStill(-1);

                        Player.Task.ClearAll();
                        // Case 6 waits until the player is playing this clip before slowing it
                        // down.
                        Player.Task.PlayAnimation("anim@am_hold_up@male", "shoplift_high", 1, -4, -1, AnimationFlags.None, 0f);
                        Phase++;
                    }
                    else if(Game.IsControlJustPressed(GTA.Control.PhoneCancel))
                    {
                        IsBuying = false;
                        camera.Clear();
                        Player.Task.ClearAll();
                        Player.Task.ClearLookAt();

                        Ped.PlayAmbientSpeech("GENERIC_WHATEVER", SpeechModifier.Force);
                        Main.IgnorePlayer.Remove(Player);
                        Ped.Task.ClearLookAt();
                        ReturnToPreviousTask();
                        Phase = 8;
                    }
                    break;
                case 6:
                    // A nested sequence: wait for the player's clip and slow it to 0.65, pause 250
                    // to 400 ms, start the ped's gendered clip, then slow that to 0.75 once it
                    // plays and advance after a second.
                    switch(AnimationPhase)
                    {
                        case 0:
                            if(Function.Call<bool>(Hash.IS_ENTITY_PLAYING_ANIM, Player, Animation.Item1, Animation.Item2, 3))
                            {
                                Function.Call(Hash.SET_ENTITY_ANIM_SPEED, Player, "anim@am_hold_up@male", "shoplift_high", 0.65f);
                                AnimationPhase++;
                                Wait(Random.Next(25, 41) * 10);
                            }
                            break;
                        case 1:
                            var gender = Ped.Gender == Gender.Male ? "male" : "female";
                            Ped.Task.PlayAnimation($"anim@am_hold_up@{gender}", "shoplift_mid", 1, -4, -1, AnimationFlags.None, 0f);
                            AnimationPhase ++;
                            break;
                        case 2:
                            var dict = Ped.Gender == Gender.Male ? "anim@am_hold_up@male" : "anim@am_hold_up@female";
                            if(Function.Call<bool>(Hash.IS_ENTITY_PLAYING_ANIM, Ped, dict, "shoplift_mid", 3))
                            {
                                Function.Call(Hash.SET_ENTITY_ANIM_SPEED, Ped, dict, "shoplift_mid", 0.75f);
                                // Reset here so the nested sequence starts from the beginning if
                                // case 6 is entered again.
                                AnimationPhase = 0;
                                Wait(1000);
                                Phase ++;
                            }
                            break;
                    }
                    break;
                case 7:
                    // The sale is applied to the inventory and marked completed before the shared
                    // hand-over is released.
                    PlayerInventory.Sell(sale);
                    sale.Completed = true;
                    IsBuying = false;
                    camera.Clear();
                    Player.Task.ClearAll();
                    Player.Task.ClearLookAt();
                    Ped.Task.ClearLookAt();

                    // If police respond, the buyer reacts and flees from that officer. Otherwise,
                    // the ped thanks the player and returns to its earlier task.
                    var policePed = Main.CheckForPoliceResponse();
                    if(policePed != null)
                    {
                        Ped.PlayAmbientSpeech("GENERIC_CURSE_HIGH", SpeechModifier.Standard);
                        Ped.Task.ReactAndFlee(policePed);
                    }
                    else
                    {
                        Ped.PlayAmbientSpeech("GENERIC_THANKS", SpeechModifier.Standard);
                        ReturnToPreviousTask();
                    }
                    // Both outcomes continue to cleanup in case 8.
                    Phase++;
                    break;
                case 8:
                    // Clears the config flag that case 0 set for walk-up buyers and removes the
                    // dictionary requested in case 3 and by PlayLookAround.
                    Ped.SetConfigFlag(225, false);
                    Function.Call(Hash.REMOVE_ANIM_DICT, "amb@world_human_guard_patrol@male@idle_a");
                    if(Blip != null)
                        Blip.Delete();

                    // The reputation tips are queued only while the tutorial is not yet completed.
                    // Marking it completed right after keeps them from repeating.
                    if (!Main.Tutorials.IsTutorialCompleted(TutorialType.Reputation))
                    {
                        string reputationTip = $"Selling drugs boosts your reputation in that zone, making local pedestrians more likely to buy from you.";
                        string appearanceTip = $"Whether a person buys or not is also affected by their appearance. Age and gender play a role in this.";
                        Main.Tutorials.Add(1000, (reputationTip, 8000), (appearanceTip, 8000));
                        Main.Tutorials.MarkTutorialCompleted(TutorialType.Reputation);
                    }

                    Wait(3000);
                    Phase++;
                    break;
                case 9:
                    // Reached after every path that enters case 8, including the brush-offs and
                    // the cancel at the prompt, so rivals are alerted even when no sale happened.
                    AlertNearbyGangMembers();
                    AlertRivalDealers();
                    Finish();
                    Delete();
                    break;
            }
        }

        private void AlertRivalDealers()
        {
            // Takes every turf's dealers and keeps the spawned rival members. Distance is not
            // considered.
            var turfDealers = Main.Turves.SelectMany(x => x.Dealers.Where(d => d.IsRivalMember && d.IsSpawned));
            foreach(var dealer in turfDealers)
            {
                dealer.Alert();
            }
        }

        private void AlertNearbyGangMembers()
        {
            // Turfs within 75 units limit which gangs handle the selling. Rivals within 50 units
            // of the player that are not script entities are checked one by one.
            var nearbyTurves = Main.GetNearbyTurves(75);
            var rivalTurves = new HashSet<Turf>();
            var nearbyRivals = World.GetNearbyPeds(Player, 50).Where(x => !Main.ScriptEntities.Contains(x) && Main.IsRivalGangMember(x));
            foreach (var rival in nearbyRivals)
            {
                // A rival with a clear line of sight ahead to the player gets a native call with
                // the player as its target.
                if (Function.Call<bool>(Hash.HAS_ENTITY_CLEAR_LOS_TO_ENTITY_IN_FRONT, rival, Player))
                    Function.Call((Hash)1860469957888209150L, rival, Player);

                // Collecting turfs in a set means HandleSellingOnTurf runs once per turf, even
                // when several rivals from it saw the deal.
                var turf = Main.GetPedTurf(rival);
                if (turf != null && nearbyTurves.Contains(turf))
                    rivalTurves.Add(turf);
            }

            var rivalGangGroups = GangSpawner.GetRivalGangGroups(Main.PlayerGang);
            foreach(var rg in rivalGangGroups)
            {
                var leader = rg.GetLeaderPed();
                // Only on-foot rival groups switch to robbing the player, and only when their
                // leader is within 50 units and at least one member can see the player.
                if (rg is not VehicleGroup && leader != null && leader.Position.DistanceTo(Player.Position) < 50 && rg.Members.Any(m => m.CanSeeEntity(Player)))
                    rg.ChangeState(new RespectMoneyPower.Behaviours.States.RobberyState(rg, new List<Ped> { Player }));
            }

            foreach (var turf in rivalTurves)
                turf.Gang.HandleSellingOnTurf();
        }

        private void PlayLookAround()
        {
            Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_guard_patrol@male@idle_a");
            // Random.Next(30, 50) * 100 gives the idle clip a length of 3000 to 4900 ms.
            var time = Random.Next(30, 50) * 100;
            var idleVariants = new string[]
            {
                "a", "b", "c"
            };
            // If the dictionary has not finished loading, no sequence plays, but LookedAround is
            // still set, so case 3 does not try again.
            if (Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "amb@world_human_guard_patrol@male@idle_a"))
            {
                // Plays one of three idle clips, then turns the ped back toward the player.
                var sequence = new TaskSequence();
                sequence.AddTask.PlayAnimation("amb@world_human_guard_patrol@male@idle_a", $"idle_{idleVariants[Random.Next(0, idleVariants.Length)]}",
                    0.5F, -0.5F, time, AnimationFlags.None, 0f);
                sequence.AddTask.TurnTo(Player);
                sequence.Close();

                Ped.Task.PerformSequence(sequence);
            }
            LookedAround = true;
        }

        /// <summary>
        /// Removes the blip from the shared list before deleting it, releases the hand-over if the
        /// buyer ends inside it, restores the ped's flags, and takes this behaviour out of the
        /// pool. IsComplete then makes Terminate true.
        /// </summary>
        public override void Finish()
        {
            // Phases 4 to 6 are the only ones entered while holding IsBuying with the camera open,
            // so finishing there has to release both.
            if (Phase >= 4 && Phase <= 6)
            {
                IsBuying = false;
                camera.Clear();
            }
            if (Blip != null)
            {
                Main.Blips.Remove(Blip);
                Blip.Delete();
            }
            
            relationshipGroup.Remove();
            Ped.SetConfigFlag(329, false);
            Ped.BlockPermanentEvents = false;
            Main.ObjectPool.Remove(this);
            IsComplete = true;
            Finished = true;
        }
    }
}
