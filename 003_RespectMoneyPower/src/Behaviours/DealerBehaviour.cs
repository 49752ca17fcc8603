/*
 * Drives a dealer ped through a state machine keyed by CurrentState, with Phase (and
 * animationPhase during the sale animation) stepping through each state's sub-steps on successive
 * Update calls. Standing and Wandering dealers near the player call nearby buyers, and a willing
 * buyer switches the dealer to Selling, which plays the exchange and returns to Standing. Crew
 * members are first sent to their assigned zone, either on foot or through a Lift mission with the
 * player, and rival dealers can turn on the player through Aggro. member.IsPermanent is set true
 * while selling or awaiting a lift and set false again on returning to Standing.
 */
using BehavioursFramework;
using GTA;
using GTA.Math;
using GTA.Native;
using RespectMoneyPower.Behaviours.Functions;
using RespectMoneyPower.Common;
using RespectMoneyPower.Common.Map;
using RespectMoneyPower.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RespectMoneyPower.Behaviours
{
    public class DealerBehaviour : PedBehaviour
    {
        private readonly Member member;
        private readonly PedRouteFollower routeFollower;
        /// <summary>
        /// Set only by the crew member constructor; it keeps crew dealers from leaving their spot
        /// to wander and makes their sales raise SoldDrugs.
        /// </summary>
        private readonly bool IsCrewMember;
        private const float AggroRadius = 15f;

        public DealerState CurrentState;
        private readonly Inventory inventory;
        public readonly bool IsRivalDealer;
        private GameTimer wanderTimer = new GameTimer();
        private int animationPhase = 0;
        private Ped calledPed;
        /// <summary>
        /// Every ped that has been called is kept here and never cleared in this class, so the same
        /// ped is approached at most once per behaviour.
        /// </summary>
        private HashSet<Ped> calledPeds = []; 
        /// <summary>
        /// Cached candidates within 5 units of the dealer, refilled only when it runs empty.
        /// </summary>
        private List<Ped> nearbyPeds = [];
        private readonly float DistanceForLift = 200f;
        private readonly float EngagementDistance = 10f;

        public event EventHandler SoldDrugs;

        public override Ped Ped { get => member.Ped; set => member.Ped = value; }
        /// <summary>
        /// Ends the behaviour only for a spawned member whose ped has died, entered combat or
        /// started fleeing.
        /// </summary>
        public override bool Terminate => member.IsSpawned && (Ped.IsDead || Ped.IsInCombat || Ped.IsInMeleeCombat || Ped.IsFleeing);

        public Vector3 Position => member.Position;
        /// <summary>
        /// Dealing is only attempted while the dealer is within 150 units of the player.
        /// </summary>
        private bool IsInDealingRange => Position.DistanceTo(Player.Position) <= 150f;

        /// <summary>
        /// Chains to the Member constructor first, which sets member, IsRivalDealer and the route
        /// follower; this body then adds the inventory and the starting Standing state.
        /// </summary>
        public DealerBehaviour(DrugDealer dealer) : this((Member)dealer)
        {
            member = dealer;
            inventory = dealer.Inventory;
            CurrentState = DealerState.Standing;
        }
        /// <summary>
        /// When loading, the dealer is not sent anywhere, so the zone walk or lift starts only for
        /// a fresh assignment; CurrentState is not set here and keeps its default unless
        /// GoToAssignedZone changes it.
        /// </summary>
        public DealerBehaviour(CrewMember crewMember, bool loading) : this((Member)crewMember)
        {
            IsCrewMember = true;
            inventory = crewMember.Inventory;
            if (!loading)
                GoToAssignedZone(crewMember);
        }

        public DealerBehaviour(Member member)
        {
            this.member = member;
            IsRivalDealer = member.IsRivalMember;
            routeFollower = new PedRouteFollower();
        }

        private void GoToAssignedZone(CrewMember crewMember)
        {
            // Vector3.Zero means no position yet. A member already in its assigned zone first
            // tries the nearest road point, and if that lookup also yields Zero, or the member is
            // elsewhere, a random dealing position in the assigned zone is used.
            Vector3 position = Vector3.Zero;

            if (crewMember.CurrentZone == crewMember.AssignedZone)
                position = Main.GetNextPositionOnStreet(Ped.Position, Main.Nodetype.Road, true);

            if (position == Vector3.Zero)
                position = crewMember.AssignedZone.GetRandomDealingPosition(crewMember.Gang, 30);

            // Targets farther than DistanceForLift (200) are reached by asking the player for a
            // ride; for example, a spot 250 units away starts a Lift, while one 120 units away is
            // walked to if a route can be set.
            if (Position.DistanceTo(position) > DistanceForLift)
            {
                AskForRide(crewMember, position);
                return;
            }
            routeFollower.Ped = Ped;
            if (!routeFollower.SetRouteToPosition(position))
            {
                AskForRide(crewMember, position);
                return;
            }

            // Started walking
            string[] messages =
            [
                "Got it, I'm on my way there now.",
                "Alright, I'll make my way over there.",
                "Sure thing, I'll walk over there.",
                "Gotcha, I'm heading out to the spot.",
                "Understood, I'll take a stroll to the location.",
                "Aight, I'll be on foot to the spot."
            ];
            var message = messages[Random.Next(messages.Length)];
            Main.IconNotification(crewMember.Texture, "~bold~Message~bold~", crewMember.Name, message, false, false);

            // FollowingRoute makes Update poll CheckArrival until the dealer gets there.
            routeFollower.FollowRoute();
            CurrentState = DealerState.FollowingRoute;
        }

        public override void Update()
        {
            // Buyer calls and the rival watch run only while the member is spawned; the other
            // states are driven regardless.
            if (CurrentState == DealerState.Standing || CurrentState == DealerState.Wandering)
            {
                if (member.IsSpawned)
                {
                    if (IsInDealingRange && !inventory.IsEmpty)
                        CallNearbyPeds();

                    if (IsRivalDealer)
                        WatchOutForPlayer();
                }
            }
            else if (CurrentState == DealerState.Selling)
            {
                SellToPed();
            }
            else if (CurrentState == DealerState.PlayerLift)
            {
                RideInProgress();
            }
            else if (CurrentState == DealerState.FollowingRoute)
            {
                if (routeFollower.CheckArrival())
                {
                    // On arrival the dealer becomes Standing with Phase 0, so calling buyers
                    // starts again from the timer step, and the member is no longer held
                    // permanent.
                    CurrentState = DealerState.Standing;
                    member.IsPermanent = false;
                    Wait(2000);
                    Phase = 0;
                }
            }
            else if (CurrentState == DealerState.Aggro)
            {
                Aggro();
            }
        }

        private static readonly string[] scenarios = ["world_human_drug_dealer_hard", "world_human_guard_stand"];

        /// <summary>
        /// Phase 0 handles the pause between standing and wandering, phase 1 picks a buyer, phase 2
        /// waves them over, phases 3 and 4 handle a yes or a no, and phase 5 decides whether to
        /// call someone else.
        /// </summary>
        private void CallNearbyPeds()
        {
            switch (Phase)
            {
                case 0: // Actively selling
                    // Once wanderTimer has run out, the dealer flips between Standing and
                    // Wandering and restarts the timer; crew members never leave Standing this
                    // way.
                    if (wanderTimer.Ended)
                    {
                        if (CurrentState == DealerState.Wandering)
                        {
                            // Wait in one spot for a while
                            Ped.Task.StartScenarioInPlace(scenarios[Random.Next(scenarios.Length)], 0, true);
                            // The pause is a random roll scaled by 100 ms; for example, a roll of
                            // 120 waits 12000 ms before the next switch.
                            var wait = Random.Next(50, 200) * 100;
                            wanderTimer.Wait(wait);
                            CurrentState = DealerState.Standing;
                        }
                        else if (CurrentState == DealerState.Standing && !IsCrewMember)
                        {
                            // Stop dealing for a while
                            Ped.Task.ClearAll();
                            Ped.Task.Wander(40000f, false);
                            var wait = Random.Next(50, 200) * 100;
                            wanderTimer.Wait(wait);
                            CurrentState = DealerState.Wandering;
                        }
                    }
                    else
                    {
                        // Between switches the current activity is kept going: a standing dealer
                        // restarts a scenario if it dropped out, and a wandering one is told to
                        // wander again if it has stopped.
                        if (CurrentState == DealerState.Standing && !IsActiveInScenario())
                        {
                            Ped.Task.StartScenarioInPlace(scenarios[Random.Next(scenarios.Length)], 0, true);
                            Wait(2000);
                        }
                        else if (CurrentState == DealerState.Wandering && Ped.IsStopped)
                        {
                            Ped.Task.Wander(40000f, false);
                            Wait(2000);
                        }
                    }

                    Wait(1000);
                    Phase++;
                    break;

                case 1: // Get nearby potential buyers
                    if (nearbyPeds.Any())
                        nearbyPeds.RemoveAll(ped => World.GetDistance(Ped.Position, ped.Position) > 5f);
                    if (!nearbyPeds.Any())
                        nearbyPeds = [.. World.GetNearbyPeds(Ped, 5f).Where(ped => Main.IsPotentialBuyer(ped) && !calledPeds.Contains(ped) && ped != Player && ped.IsHuman)];
                    if (nearbyPeds.Any())
                    {
                        // The first candidate is taken and recorded as called before the dealer
                        // turns to face it.
                        calledPed = nearbyPeds.First();
                        nearbyPeds.Remove(calledPed);
                        calledPeds.Add(calledPed);
                        Ped.Task.LookAt(calledPed);
                        ClearTasksImmediately();
                        Ped.Task.TurnTo(calledPed);
                        Phase++;
                    }
                    else
                        Phase--;

                    break;

                case 2: // Yell to them to come here
                    // The wave and greeting wait until the dealer faces the ped within a tolerance
                    // of 35, polling every 100 ms until then.
                    if (IsFacingPed(calledPed, 35f))
                    {
                        Ped.Task.PlayAnimation("gestures@m@standing@casual", "gesture_come_here_soft", 4, -4, -1, AnimationFlags.UpperBodyOnly, 0f);
                        Ped.PlayAmbientSpeech("GENERIC_HI", SpeechModifier.Force);
                        calledPed.Task.LookAt(Ped);
                        // Main.WillBuyDrugs decides the outcome: phase 3 for a buyer, phase 4 for
                        // a refusal.
                        Phase = Main.WillBuyDrugs(calledPed, false) ? 3 : 4;
                        Wait(500);
                    }
                    else
                        Wait(100);

                    break;

                case 3: // Potential buyer came to them
                    if (!Ped.IsAmbientSpeechPlaying)
                    {
                        calledPed.Task.TurnTo(Ped);
                        Ped.Task.TurnTo(calledPed);
                        // Switching to Selling with Phase 0 hands the same calledPed to SellToPed,
                        // and IsPermanent keeps the member around for the sale.
                        CurrentState = DealerState.Selling;
                        member.IsPermanent = true;
                        Phase = 0;
                        Wait(500);
                    }
                    else
                        Wait(100);
                    break;

                case 4: // Potential buyer does not come
                    if (!Ped.IsAmbientSpeechPlaying)
                    {
                        calledPed.PlayAmbientSpeech("GENERIC_NO", SpeechModifier.Standard);
                        calledPed.Task.PlayAnimation("gestures@m@standing@casual", "gesture_nod_no_soft", 4, -4, -1, AnimationFlags.UpperBodyOnly | AnimationFlags.AllowRotation, 0);
                        calledPed.Task.ClearLookAt();
                        Phase++;
                        Wait(500);
                    }
                    else
                        Wait(100);
                    break;

                case 5: // Attempt is over. Call someone else or wait.
                    if (!calledPed.IsAmbientSpeechPlaying)
                    {
                        if (Random.Next(0, 2) == 1)
                            Ped.PlayAmbientSpeech("GENERIC_WHATEVER", SpeechModifier.Force);
                        Ped.Task.ClearLookAt();
                        var stillNearbyPeds = nearbyPeds.Any();
                        // With candidates left, the next one is called from phase 1 after 500 ms;
                        // otherwise phase 0 resumes after a random wait, for example 1200 ms for a
                        // roll of 12.
                        var wait = stillNearbyPeds ? 500 : Random.Next(8, 16) * 100;
                        Phase = stillNearbyPeds ? 1 : 0;
                        Wait(wait);
                    }
                    else
                        Wait(100);
                    break;
            }
        }

        /// <summary>
        /// Runs on each Update in the Selling state, with calledPed being the buyer chosen in
        /// CallNearbyPeds.
        /// </summary>
        private void SellToPed()
        {
            switch (Phase)
            {
                case 0: // Buyer is facing dealing Ped
                    bool isFacingPed = Function.Call<bool>(Hash.IS_PED_FACING_PED, calledPed, Ped, 35f);
                    if (isFacingPed)
                    {
                        calledPed.PlayAmbientSpeech("GENERIC_HI", SpeechModifier.Force);
                        calledPed.Task.LookAt(Ped);
                        calledPed.Task.GoTo(Ped);
                        Phase++;
                    }
                    else
                        Wait(100);
                    break;

                case 1: // Wait for buyer to get close
                    // The buyer is allowed within 1.75 units before the purchase line, and a
                    // random pause follows before the animation (roll times 100 ms, so a roll of
                    // 40 gives 4000 ms).
                    if (World.GetDistance(Ped.Position, calledPed.Position) < 1.75f)
                    {
                        calledPed.Task.ClearAll();
                        calledPed.Task.TurnTo(Ped);
                        calledPed.PlayAmbientSpeech("GENERIC_BUY", SpeechModifier.Force);
                        Wait(Random.Next(30, 50) * 100);
                        Phase++;
                    }
                    else
                        Wait(100);
                    break;

                case 2: // Start drug dealing animation
                    Ped.Task.ClearAll();
                    var dictionary = Ped.Gender == Gender.Male ? "anim@am_hold_up@male" : "anim@am_hold_up@female";
                    Ped.Task.PlayAnimation(dictionary, "shoplift_high", 1f, -4f, -1, AnimationFlags.None, 0);
                    Phase++;
                    break;

                case 3: // Continue drug dealing animation
                    // Phase stays at 3 until PlayDealingAnim has run its own three steps and
                    // advances Phase itself.
                    PlayDealingAnim();
                    break;

                case 4: // Exchange money.
                    if (IsCrewMember)
                    {
                        // Only crew dealers raise SoldDrugs, so only their sales reach
                        // subscribers.
                        SoldDrugs(this, new EventArgs());
                    }
                    calledPed.PlayAmbientSpeech("GENERIC_THANKS", SpeechModifier.Force);
                    calledPed.Task.ClearLookAt();
                    calledPed.Task.WanderAround();
                    Wait(1000);
                    Phase++;
                    break;

                case 5: // Speak, clear tasks and make sure nothing is messed up.
                    if (!calledPed.IsAmbientSpeechPlaying)
                    {
                        Ped.PlayAmbientSpeech("GENERIC_BYE", SpeechModifier.Force);
                        Ped.Task.ClearLookAt();
                        calledPed.Task.ClearLookAt();
                        CurrentState = DealerState.Standing;
                        member.IsPermanent = false;
                        // Returning with Phase 1 makes the next CallNearbyPeds pass go straight to
                        // picking a buyer, skipping the wander-timer step once.
                        Phase = 1;
                    }
                    else
                        Wait(100);
                    break;
            }
        }

        /// <summary>
        /// Steps through animationPhase while Phase stays at 3, and resets animationPhase to 0
        /// before advancing Phase, so the next sale starts the animation from the beginning.
        /// </summary>
        private void PlayDealingAnim()
        {
            switch (animationPhase)
            {
                case 0:
                    var dictionary = Ped.Gender == Gender.Male ? "anim@am_hold_up@male" : "anim@am_hold_up@female";
                    // Waits until the dealer's clip is actually playing before slowing it to 0.65
                    // speed, then pauses a random multiple of 10 ms (for example, 300 ms for a
                    // roll of 30) before the buyer's part.
                    if (Function.Call<bool>(Hash.IS_ENTITY_PLAYING_ANIM, Ped, dictionary, "shoplift_high", 3))
                    {
                        Function.Call(Hash.SET_ENTITY_ANIM_SPEED, Ped, dictionary, "shoplift_high", 0.65f);
                        animationPhase++;
                        Wait(Random.Next(25, 41) * 10);
                    }
                    break;

                case 1:
                    dictionary = calledPed.Gender == Gender.Male ? "anim@am_hold_up@male" : "anim@am_hold_up@female";
                    calledPed.Task.PlayAnimation(dictionary, "shoplift_mid", 1f, -4f, -1, AnimationFlags.None, 0);
                    animationPhase++;
                    break;

                case 2:
                    dictionary = calledPed.Gender == Gender.Male ? "anim@am_hold_up@male" : "anim@am_hold_up@female";
                    if (Function.Call<bool>(Hash.IS_ENTITY_PLAYING_ANIM, calledPed, dictionary, "shoplift_mid", 3))
                    {
                        Function.Call(Hash.SET_ENTITY_ANIM_SPEED, calledPed, dictionary, "shoplift_mid", 0.75f);
                        animationPhase = 0;
                        Wait(1000);
                        Phase++;
                    }
                    break;
            }
        }

        private Missions.Lift LiftMission { get; set; }

        /// <summary>
        /// The Lift mission is registered with the mission handler and kept in LiftMission so
        /// RideInProgress and Finish can check it.
        /// </summary>
        private void AskForRide(CrewMember crewMember, Vector3 position)
        {
            LiftMission = new Missions.Lift(crewMember, position);
            Logic.MissionHandler.Missions.Add(LiftMission);
            CurrentState = DealerState.PlayerLift;
            member.IsPermanent = true;
        }

        private void RideInProgress()
        {
            switch (Phase)
            {
                case 0: // Within close range? Follow player
                    // The dealer joins the player's crew group, with permanent events blocked,
                    // only once the player comes within AggroRadius (15 units).
                    if (DistanceToPlayer < AggroRadius)
                    {
                        Ped.BlockPermanentEvents = true;
                        Main.PlayerCrew.AddToGroup(Ped, false);
                        Phase++;
                    }
                    break;

                case 1: // Lift completed and out of the vehicle?
                    // Waits until the mission is completed and the ped has left the vehicle before
                    // walking the rest of the way.
                    if (LiftMission.Completed && !Ped.IsInVehicle())
                    {
                        Ped.Task.GoTo(LiftMission.Destination);
                        Phase++;
                    }
                    break;

                case 2: // Arrived at destination?
                    // Within 2 units of the destination the dealer stops, becomes Standing and is
                    // no longer held permanent.
                    if (Ped.Position.DistanceTo(LiftMission.Destination) < 2f)
                    {
                        Ped.Task.ClearAll();
                        CurrentState = DealerState.Standing;
                        member.IsPermanent = false;
                        Phase = 0;
                    }
                    break;
            }
        }

        public bool CanSpotPlayer => DistanceToPlayer < Ped.SeeingRange && SeesPlayer;

        private bool AggroPlayer => DistanceToPlayer < AggroRadius && SeesPlayer;
        private bool ForgetPlayer => DistanceToPlayer > Ped.SeeingRange;

        private void WatchOutForPlayer()
        {
            // Turning hostile needs a rival member, the player within 15 units and seen, and the
            // player on foot.
            if (member.IsRivalMember && AggroPlayer && !Player.IsInVehicle())
            {
                CurrentState = DealerState.Aggro;
                Phase = 0;
            }
        }

        private void Aggro()
        {
            switch (Phase)
            {
                case 0:
                    Ped.Task.FollowToOffsetFromEntity(Player, Vector3.Zero, 1f, -1, 10f, true);
                    Phase++;
                    break;

                case 1:
                    // Checks run nearest first. Within 10 units the dealer finishes and a
                    // RobberOld takes the ped over; within 75 units it attacks only if the player
                    // is seen and holds a weapon that is neither unarmed nor melee; beyond seeing
                    // range it gives up and returns to Standing.
                    if (DistanceToPlayer < EngagementDistance)
                    {
                        Finish();
                        Main.ObjectPool.Add(new RobberOld(Ped, Player, null, false));
                    }
                    else if (DistanceToPlayer < 75f)
                    {
                        if (Player.Weapons.Current.Group != WeaponGroup.Unarmed &&
                            Player.Weapons.Current.Group != WeaponGroup.Melee &&
                            SeesPlayer)
                        {
                            Ped.Task.FightAgainst(Player);
                            // After FightAgainst the phase becomes 2, for which Aggro has no case,
                            // so the combat task is left to run, and the ped being in combat makes
                            // Terminate true.
                            Phase++;

                        }
                        else
                            Wait(250);
                    }
                    else if (ForgetPlayer)
                    {
                        Ped.Task.WanderAround();
                        CurrentState = DealerState.Standing;
                        Phase = 0;
                    }
                    else
                        Wait(250);
                    break;
            }
        }

        public override void Finish()
        {
            // A pending lift is finished so its mission does not outlive the dealer.
            if (LiftMission != null && !LiftMission.Completed)
                LiftMission.Finish();

            if (member.IsDead && IsRivalDealer && Ped.Killer == Player)
            {
                // A random value from Random.Next(0, 101) is passed to Main.Probability, and a
                // true result starts a DriveBy with the player's gang and the dealer's gang, but
                // only when the player has a gang. The respect gain applies on any player kill of
                // a rival dealer.
                var probability = Random.Next(0, 101);
                if (Main.Probability(probability) && Main.PlayerGang != null)
                    Events.DriveBy.Start(Player, Main.PlayerGang, member.Gang);

                Main.PlayerRespect += 0.025f;
            }

            Finished = true;
        }
    }
}
