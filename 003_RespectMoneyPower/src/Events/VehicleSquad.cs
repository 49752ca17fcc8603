/*
 * Spawns a gang vehicle with a crew and then runs it through a state machine, using State and the
 * Phase counter inherited from Event. TryCreate builds and fills the vehicle. DriveTo then sets
 * the destination, sets State to Driving and resets Phase to 0, and the Arrived handler is invoked
 * once the squad is in range. State is public, so DismountedAttack and Fleeing are entered by
 * setting it from outside. On each call Update removes crew who are dead, fleeing or flagged, runs
 * the routine for the current State, and finishes when no crew is left, the timer ends or the
 * player dies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BehavioursFramework;
using GTA;
using GTA.Math;
using GTA.Native;
using RespectMoneyPower.Models;
using static GTA.Native.Function;
using static GTA.Native.Hash;

namespace RespectMoneyPower.Events
{
    public class VehicleSquad : Event
    {
        /// <summary>
        /// Gang that supplies the vehicle and ped models, the weapons and the turf for the crew.
        /// </summary>
        private readonly Gang gang;
        /// <summary>
        /// Gang whose relationship group the crew is set to hate in RegisterHatedPeds.
        /// </summary>
        private Gang targetGang;
        public Vehicle Vehicle;
        /// <summary>
        /// Group that every spawned crew member joins; RegisterHatedPeds changes its relations.
        /// </summary>
        private readonly RelationshipGroup relationshipGroup;
        /// <summary>
        /// Destination of the current drive; Drive measures distance to it and Flee runs away from
        /// it.
        /// </summary>
        private Vector3 targetPosition;
        /// <summary>
        /// Stop radius passed to the driving task.
        /// </summary>
        private float stoppingRange;
        /// <summary>
        /// Distance at which phase 1 of Drive counts the squad as arrived.
        /// </summary>
        private float arrivalRange;
        /// <summary>
        /// Set only by the ped overload of DriveTo; when it is non-null, Drive also measures
        /// arrival against this ped.
        /// </summary>
        private Ped targetPed;
        /// <summary>
        /// Drive calls Invoke on this directly, so it needs a handler by the time the squad comes
        /// into range.
        /// </summary>
        public EventHandler Arrived;
        /// <summary>
        /// Chooses which routine Update runs; any other value runs none.
        /// </summary>
        public SquadState State { get; set; }
        /// <summary>
        /// Lifetime limit set in the constructor; once it ends, Update finishes the squad.
        /// </summary>
        private GameTimer endTimer;

        private const float SpawnDistance = 100f;
        /// <summary>
        /// Minimum accepted spawn distance from the player, and also the distance at which Drive
        /// slows to road speed.
        /// </summary>
        private const float AwarenessRange = 75f;
        private const int MaxSpawnAttempts = 10;
        /// <summary>
        /// Range passed to Random.Next for the offset around the target; MaxSpawnDistance also caps
        /// the accepted distance from the player.
        /// </summary>
        private const int MinSpawnDistance = 75;
        private const int MaxSpawnDistance = 125;
        private Ped driver;
        /// <summary>
        /// Falls back to the first living, non-fleeing crew member only while the cached driver is
        /// null; TrySpawn fills the cache with the seated driver.
        /// </summary>
        public Ped Driver
        {
            get
            {
                if (driver == null)
                {
                    driver = Peds.FirstOrDefault(p => p.IsAlive && !p.IsFleeing);
                }

                return driver;
            }
        }
        /// <summary>
        /// Crew list shared by every state routine; ConfigurePed adds to it and Update removes
        /// dropped members.
        /// </summary>
        public readonly List<Ped> Peds = new List<Ped>();

        /// <summary>
        /// Private so squads come only from TryCreate; the lifetime is Random.Next(10, 15) minutes,
        /// e.g. 12 gives 12 * 60000 = 720000 ms.
        /// </summary>
        private VehicleSquad(Gang gang, RelationshipGroup relationshipGroup, Gang targetGang)
        {
            this.gang = gang;
            this.relationshipGroup = relationshipGroup;
            this.targetGang = targetGang;
            int endTime = Random.Next(10, 15) * 60000;
            endTimer = new GameTimer(endTime);
        }

        /// <summary>
        /// Returns null when any spawn step fails; anything created before the failure is already
        /// in Main.ScriptEntities and Peds.
        /// </summary>
        public static VehicleSquad TryCreate(Gang gang, Vector3 position, bool around, RelationshipGroup relationshipGroup, Gang targetGang, bool heavyWeapons, bool full = true)
        {
            VehicleSquad vehicleSquad = new VehicleSquad(gang, relationshipGroup, targetGang);
            if (vehicleSquad.TrySpawn(position, around, heavyWeapons, full))
            {
                return vehicleSquad;
            }

            return null;
        }

        /// <summary>
        /// With around set, searches for a hidden roadside spot near target; otherwise creates the
        /// vehicle exactly at target. Fails if the vehicle, the driver or any passenger cannot be
        /// created.
        /// </summary>
        private bool TrySpawn(Vector3 target, bool around, bool heavyWeapons, bool full)
        {
            if (around)
            {
                Vehicle = SpawnVehicleAroundTarget(target);
            }
            else
            {
                Vehicle = World.CreateVehicle(gang.RandomVehicle, target);
            }

            if (Vehicle != null)
            {
                Main.ScriptEntities.Add(Vehicle);
                driver = Vehicle.CreatePedOnSeat(VehicleSeat.Driver, gang.RandomModel);
                if (driver == null)
                {
                    return false;
                }
                ConfigurePed(driver, heavyWeapons);
                // Without heavy weapons, the driver loses the weapons that ConfigurePed just gave.
                if (!heavyWeapons)
                {
                    driver.Weapons.RemoveAll();
                    driver.SetConfigFlag(128, false);
                    driver.SetConfigFlag(229, true);
                }

                // A full squad fills every passenger seat, otherwise one passenger is added; e.g.
                // a capacity of 3 creates peds on seats 0, 1 and 2.
                int capacity = full ? Vehicle.PassengerCapacity : 1;
                for (int i = 0; i < capacity; i++)
                {
                    Ped passenger = Vehicle.CreatePedOnSeat((VehicleSeat)i, gang.RandomModel);
                    if (passenger != null)
                    {
                        ConfigurePed(passenger, heavyWeapons);
                    }
                    else
                    {
                        // One failed passenger aborts the whole spawn.
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries up to MaxSpawnAttempts random points, each snapped to the nearest road node with
        /// its heading. It accepts the first whose road position lies between AwarenessRange and
        /// MaxSpawnDistance from the player and whose raw point is not visible; otherwise it
        /// returns null.
        /// </summary>
        private Vehicle SpawnVehicleAroundTarget(Vector3 target)
        {
            Vector3 spawnPosition;
            float distanceFromPlayer;
            bool visibility;
            // Read once, so every attempt compares against the player's position at the time of
            // the call.
            Vector3 playerPos = Player.Position;
            for (int attempt = 0; attempt < MaxSpawnAttempts; attempt++)
            {
                spawnPosition = target.Around(Random.Next(MinSpawnDistance, MaxSpawnDistance));
                (Vector3, float) spawnParams = Main.GetNextPositionOnStreetWithHeading(spawnPosition, Main.Nodetype.Road, false);
                distanceFromPlayer = Vector3.Distance(playerPos, spawnParams.Item1);
                visibility = IsPositionVisibleToPlayer(spawnPosition);

                if (distanceFromPlayer >= AwarenessRange && distanceFromPlayer <= MaxSpawnDistance && !visibility)
                {
                    return World.CreateVehicle(gang.RandomVehicle, spawnParams.Item1, spawnParams.Item2);
                }
            }

            return null;
        }

        /// <summary>
        /// A point counts as visible when the ray from the gameplay camera reaches it without
        /// hitting map geometry or objects; the player character is excluded from the ray.
        /// </summary>
        private bool IsPositionVisibleToPlayer(Vector3 target)
        {
            Vector3 cameraPos = GameplayCamera.Position;
            return !World.Raycast(cameraPos, target, IntersectFlags.Map | IntersectFlags.Objects, Game.Player.Character).DidHit;
        }

        /// <summary>
        /// Every crew member passes through here to join the group, get weapons and turf, and enter
        /// Peds and Main.ScriptEntities.
        /// </summary>
        private void ConfigurePed(Ped ped, bool heavyWeapons)
        {
            ped.RelationshipGroup = relationshipGroup;
            gang.GiveWeapon(ped, heavyWeapons);
            gang.AssignTurf(ped);
            Peds.Add(ped);
            ped.SetConfigFlag(42, true);
            Main.ScriptEntities.Add(ped);
        }

        /// <summary>
        /// Nothing to set up, since TryCreate has already spawned everything.
        /// </summary>
        protected override bool Start() { return true; }

        public override void Update()
        {
            // Dropped peds are collected first and removed afterwards because Peds cannot change
            // while it is being enumerated.
            List<Ped> droppedPeds = new List<Ped>();
            foreach (Ped p in Peds)
            {
                if (p.IsDead || p.IsFleeing || Call<bool>((Hash)0xD839450756ED5A80, p))
                {
                    // Persistence is switched off without clearing the ped's current task.
                    p.SetIsPersistentNoClearTask(false);
                    droppedPeds.Add(p);
                }
            }

            foreach (Ped p in droppedPeds)
            {
                Peds.Remove(p);
            }

            // Finish does not return from Update, so the state routine below still runs in this
            // same call.
            if (Peds.Count == 0)
            {
                Finish();
            }

            switch (State)
            {
                case SquadState.Driving:
                    Drive();
                break;
                case SquadState.DismountedAttack:
                    DismountAndAttack();
                break;
                case SquadState.Fleeing:
                    Flee();
                break;
            }
            
            if (endTimer.Ended || Player.IsDead)
            {
                Finish();
            }
        }
        
        /// <summary>
        /// Stores the target and ranges, then sends the vehicle's current driver in rushed style at
        /// twice the local road speed (a road speed of 15 gives 30). Nothing happens without a
        /// vehicle or a driver.
        /// </summary>
        public void DriveTo(Vector3 position, float stoppingRange, float arrivalRange)
        {
            targetPosition = position;
            this.stoppingRange = stoppingRange;
            this.arrivalRange = arrivalRange;

            if (Vehicle != null && Vehicle.Driver != null)
            {
                Ped currentDriver = Vehicle.Driver;
                float speed = Main.GetRoadSpeed(Vehicle.Position) * 2;
                currentDriver.Task.DriveTo(Vehicle, position, stoppingRange, speed, DrivingStyle.Rushed);
                State = SquadState.Driving;
                Phase = 0;
            }
        }
        
        /// <summary>
        /// Drives to the street node nearest targetPed and keeps the ped, so Drive can follow it if
        /// it moves.
        /// </summary>
        public void DriveTo(Ped targetPed, float stoppingRange, float arrivalRange)
        {
            this.targetPed = targetPed;
            targetPosition = Main.GetNextPositionOnStreet(targetPed.Position, Main.Nodetype.AnyRoad, false);
            this.stoppingRange = stoppingRange;
            this.arrivalRange = arrivalRange;

            if (Vehicle != null && Vehicle.Driver != null)
            {
                Ped currentDriver = Vehicle.Driver;
                float speed = Main.GetRoadSpeed(Vehicle.Position) * 2;
                currentDriver.Task.DriveTo(Vehicle, targetPosition, stoppingRange, speed, DrivingStyle.Rushed);
                State = SquadState.Driving;
                Phase = 0;
            }
        }
        
        /// <summary>
        /// Phase 0 drives fast until within AwarenessRange, then reissues the task at plain road
        /// speed, ignoring lights. Phase 1 waits for arrival at targetPosition or, if one is set,
        /// at the target ped.
        /// </summary>
        private void Drive()
        {
            float distanceToTarget = Vehicle.Position.DistanceTo(targetPosition);
            switch (Phase)
            {
                case 0:
                    if (distanceToTarget < AwarenessRange)
                    {
                        Vehicle.Driver?.Task.DriveTo(Vehicle, targetPosition, stoppingRange, Main.GetRoadSpeed(Vehicle.Position), DrivingStyle.IgnoreLights);
                        Phase++;
                    }
                    Wait(500);
                    break;
                case 1:
                    if (distanceToTarget < arrivalRange || targetPed != null && Vehicle.Position.DistanceTo(targetPed.Position) < arrivalRange)
                    {
                        // Reaching the node is not enough when the ped is now more than 30 m away:
                        // the destination is refreshed and Phase drops back to 0 for another
                        // approach.
                        if (targetPed != null && Vehicle.Position.DistanceTo(targetPed.Position) > 30)
                        {
                            targetPosition = Main.GetNextPositionOnStreet(targetPed.Position, Main.Nodetype.AnyRoad, false);
                            float speed = Main.GetRoadSpeed(Vehicle.Position) * 2;
                            Driver.Task.DriveTo(Vehicle, targetPosition, stoppingRange, speed, DrivingStyle.Rushed);
                            Phase--;
                        }
                        else
                        {
                            // Fires on every phase-1 call while in range, until a handler changes
                            // State or Phase.
                            Arrived.Invoke(this, new EventArgs());
                        }
                    }
                    Wait(200);
                    break;
            }
        }

        /// <summary>
        /// Phase 0 orders the driver to park near the player's current position. Phase 1 waits for
        /// the vehicle to stop, makes the groups hostile, and gives every crew member one shared
        /// sequence: leave the vehicle, then fight hated targets within 200 m. Phase 2 only idles.
        /// </summary>
        public void DismountAndAttack()
        {
            switch (Phase)
            {
                case 0:
                    Driver.Task.ParkVehicle(Vehicle, Player.Position, Vehicle.Heading, (ParkType)7, 180f, true);
                    Phase++;
                    break;
                case 1:
                    if (Vehicle.IsStopped)
                    {
                        RegisterHatedPeds();
                        // The sequence is closed before any ped receives it and disposed once all
                        // have been assigned it.
                        TaskSequence attackTask = new TaskSequence();
                        attackTask.AddTask.LeaveVehicle(LeaveVehicleFlags.DontCloseDoor);
                        attackTask.AddTask.FightAgainstHatedTargets(200f);
                        attackTask.Close();
                        foreach (Ped p in Peds)
                        {
                            p.Task.PerformSequence(attackTask);
                        }
                        attackTask.Dispose();
                        Phase++;
                    }
                    Wait(500);
                    break;
                case 2:
                    Wait(1000);
                    break;
            }
        }

        /// <summary>
        /// Phase 0 orders crew outside the vehicle back in. Phase 1 waits until all of Peds are
        /// inside, then the driver flees from targetPosition while passengers are freed to react.
        /// Phase 2 finishes once the vehicle is more than 200 m from targetPosition.
        /// </summary>
        private void Flee()
        {
            switch (Phase)
            {
                case 0:
                    List<Ped> fleeingPeds = Peds.Where(p => !p.IsInVehicle(Vehicle)).ToList();
                    if (fleeingPeds.Any())
                    {
                        foreach (Ped fleeingPed in fleeingPeds)
                        {
                            if (Main.Probability(75))
                            {
                                fleeingPed.PlayAmbientSpeech("FALL_BACK", SpeechModifier.ForceShouted);
                            }
                            // BlockPermanentEvents and AlwaysKeepTask keep the boarding order from
                            // being replaced by reactions to events.
                            fleeingPed.BlockPermanentEvents = true;
                            fleeingPed.Task.EnterVehicle(Vehicle, VehicleSeat.Any, -1, 2f, EnterVehicleFlags.ResumeIfInterupted);
                            fleeingPed.AlwaysKeepTask = true;
                        }
                    }

                    Phase++;
                    break;
                case 1:
                    // Stays in phase 1 until every remaining crew member is inside; Update keeps
                    // removing dead or fleeing ones.
                    if (Peds.All(p => p.IsInVehicle(Vehicle)))
                    {
                        if (Vehicle.Driver != null && Vehicle.Driver.IsAlive)
                        {
                            Call((Hash)0x300504B23BD3B711, Vehicle, true);
                            Vehicle.Driver.SetConfigFlag(128, false);
                            Vehicle.Driver.SetConfigFlag(229, true);
                            Vehicle.Driver.BlockPermanentEvents = true;
                            Vehicle.Driver.Task.FleeFrom(targetPosition, -1);
                            Vehicle.Driver.AlwaysKeepTask = true;
                            foreach (Ped p in Peds)
                            {
                                if (p != Driver)
                                {
                                    p.SetConfigFlag(123, true);
                                    Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES, p, 3, false);
                                    p.BlockPermanentEvents = false;
                                    p.AlwaysKeepTask = false;
                                }
                            }
                            Wait(2500);
                        }
                        else
                        {
                            // Without a living driver, every crew member flees on foot and the
                            // squad is finished.
                            foreach (Ped p in Peds)
                            {
                                p.Task.FleeFrom(targetPosition, -1);
                                p.BlockPermanentEvents = false;
                                p.AlwaysKeepTask = false;
                                Finish();
                            }
                        }
                        
                        Phase++;
                    }
                    break;
                case 2:
                    if (Vehicle.Position.DistanceTo(targetPosition) > 200)
                    {
                        Finish();
                    }
                    Wait(500);
                    break;
            }
        }

        /// <summary>
        /// Each crew member independently shouts a cheer with the chance given to Main.Probability.
        /// </summary>
        public void Cheer()
        {
            foreach (Ped p in Peds)
            {
                if (Main.Probability(50))
                {
                    p.PlayAmbientSpeech("GENERIC_CHEER", SpeechModifier.ForceShouted);
                }
            }
        }

        /// <summary>
        /// The hate toward the target gang is set with the last argument true; the hate toward the
        /// player's group, added only when the target is the player's gang, uses false.
        /// </summary>
        public void RegisterHatedPeds()
        {
            relationshipGroup.SetRelationshipBetweenGroups(targetGang.RelationshipGroup, GTA.Relationship.Hate, true);
            if (targetGang == Main.PlayerGang)
            {
                relationshipGroup.SetRelationshipBetweenGroups(Player.RelationshipGroup, GTA.Relationship.Hate, false);
            }
        }

        /// <summary>
        /// Returns every remaining crew member and the vehicle to the game and marks the event
        /// finished; one Update can reach this more than once.
        /// </summary>
        public override void Finish()
        {
            foreach (Ped p in Peds)
            {
                p.MarkAsNoLongerNeeded();
            }
            Vehicle.MarkAsNoLongerNeeded();
            Finished = true;
        }
    }
}
