/*
 * Wraps a set of gang peds as one group that runs a swappable state and hands out multi-step
 * tasks. Process advances the base group, then the current state, then each remaining member, so
 * states and members see the same tick. States change only through ChangeState, which exits the
 * old one before entering the new one. The vehicle and flee methods return framework tasks whose
 * lambda branches on Phase across repeated passes, using Wait to space them and
 * CurrentTask.MarkAsComplete to end them.
 */
using BehavioursFramework;
using GTA;
using GTA.Math;
using GTA.Native;
using RespectMoneyPower.Behaviours.States;
using RespectMoneyPower.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RespectMoneyPower.Behaviours
{
    public class GangGroup : GroupBehaviour
    {
        /// <summary>
        /// Checked only in ShouldTerminate; until it has ended, the group is never removed for
        /// being far from the player.
        /// </summary>
        protected readonly GameTimer DespawnTimer = new GameTimer();
        /// <summary>
        /// Distance in world units from the player beyond which a group whose timer has ended is
        /// terminated.
        /// </summary>
        protected const float DespawnDistance = 150f;
        public List<GangMember> Members { get; }
        public GangGroupState CurrentState { get; private set; }
        public Gang Gang { get; }

        public GangGroup(Gang gang, List<Ped> peds) : base(peds)
        {
            Gang = gang;
            // Members is built once here and afterwards only shrinks, through the pruning in
            // Process.
            Members = Peds.Select(ped => new GangMember(ped, this)).ToList();
        }

        /// <summary>
        /// Spawns a Hangout scenario at the position and wraps its peds; the result is always true,
        /// and if the scenario produced no peds, ShouldTerminate reports true for the empty group.
        /// </summary>
        public static bool Create(Gang gang, Vector3 position, out GangGroup group)
        {
            var scenario = new Scenario("Hangout", position, gang);
            scenario.SetupScenario();
            group = new GangGroup(gang, scenario.Peds);
            return true;
        }

        public override void Process()
        {
            base.Process();

            // State logic is skipped once the group has finished, but members are still pruned and
            // processed below.
            if(!IsFinished)
            {
                CurrentState?.Update();
            }

            // Finished members are dropped first so Process is never called on them.
            Members.RemoveAll(m => m.IsFinished);
            foreach(var member in Members)
            {
                member.Process();
            }
        }

        /// <summary>
        /// Exit runs on the old state before Enter on the new one; passing null clears the state
        /// without entering anything.
        /// </summary>
        public void ChangeState(GangGroupState newState)
        {
            CurrentState?.Exit();
            CurrentState = newState;
            CurrentState?.Enter();
        }

        public void ClearAllMembersTasks()
        {
            foreach(var member in Members)
            {
                member.ClearTasks();
            }
        }

        protected override bool ShouldTerminate()
        {
            // An empty group, all peds dead or a dead player end the group at once, whatever the
            // timer says.
            if(Peds.Count == 0 || AllPedsDead || Game.Player.Character.IsDead)
            {
                return true;
            }

            if(DespawnTimer.Ended)
            {
                // Only the first ped's distance is measured; First cannot throw here because an
                // empty Peds already returned above. Example: first ped 160 units away after the
                // timer ended gives true.
                if(Peds.First().Position.DistanceTo((Game.Player.Character.Position)) > DespawnDistance)
                {
                    return true;
                }
            }

            return false;
        }

        public void SetTauntingState(List<Ped> targets)
        {
            ChangeState(new TauntState(this, targets));
        }

        public void SetConfrontationState(List<Ped> targets)
        {
            // Unlike the other setters, this hands the state a copy, so later changes to the
            // caller's list do not reach it.
            ChangeState(new ConfrontationState(this, targets.ToList()));
        }

        public void SetRobberyState(List<Ped> victims)
        {
            ChangeState(new RobberyState(this, victims));
        }

        public void SetWanderingState()
        {
            ChangeState(new WanderState(this));
        }

        public bool IsAnyAmbientSpeechPlaying()
        {
            // Checks Members, while the count below checks Peds, so the two can look at different
            // sets of peds.
            return Members.Any(member => member.Ped.IsAmbientSpeechPlaying);
        }

        public int GetCurrentAmbientSpeechCount()
        {
            return Peds.Count(ped => ped.IsAmbientSpeechPlaying);
        }

        public void AddBlips()
        {
            foreach(var member in Members)
            {
                // Each blip is smaller, short-range, tinted in the gang colour and registered in
                // Main.Blips.
                var blip = member.Ped.AddBlip();
                blip.Color = Gang.BlipColor;
                blip.Scale = 0.75f;
                blip.IsShortRange = true;
                Main.Blips.Add(blip);
            }
        }

        public BehavioursFramework.Task EnterVehicle(Vehicle vehicle, float speed)
        {
            return new BehavioursFramework.Task(() =>
            {
                if(Phase == 0)
                {
                    var driver = vehicle.Driver;

                    // A living group driver already at the wheel is kept and given no new task;
                    // otherwise the group ped nearest the vehicle is sent to the driver seat,
                    // jacking anyone in it.
                    if(driver == null || driver.IsDead || !Peds.Contains(driver))
                    {
                        driver = Peds.OrderBy(p => p.Position.DistanceTo(vehicle.Position)).FirstOrDefault();
                        driver?.Task.EnterVehicle(vehicle, VehicleSeat.Driver, -1, speed, EnterVehicleFlags.ResumeIfInterupted | EnterVehicleFlags.JackAnyone);
                    }

                    foreach(var member in Members)
                    {
                        var ped = member.Ped;
                        // The chosen driver and members already inside get no passenger order.
                        if(ped != driver && !ped.IsInVehicle(vehicle))
                        {
                            ped.Task.EnterVehicle(vehicle, VehicleSeat.Passenger, -1, speed, EnterVehicleFlags.ResumeIfInterupted);
                        }
                    }

                    // This pass reaches Wait(750) and then the trailing Wait(250) as well; later
                    // passes reach only the 250.
                    Wait(750);
                    Phase++;
                }
                else if(Phase == 1)
                {
                    // Completion needs every ped in Peds inside, including any that are no longer
                    // in Members.
                    if(Peds.All(p => p.IsInVehicle(vehicle)))
                    {
                        CurrentTask.MarkAsComplete();
                    }
                }

                Wait(250);
            });
        }

        public BehavioursFramework.Task EnterVehicleAiming(Vehicle vehicle, Entity target)
        {
            return new BehavioursFramework.Task(() => 
            {
                if(Phase == 0)
                {
                    GangMember driveMember = null;
                    // With a single member no driver is picked, so that member approaches aiming
                    // and takes any seat like the others.
                    if(Members.Count > 1)
                    {
                        driveMember = Members.OrderBy(m => m.Ped.Position.DistanceTo(vehicle.Position)).First();
                        driveMember.AddTask(driveMember.EnterVehicle(vehicle, VehicleSeat.Driver, 2f, EnterVehicleFlags.ResumeIfInterupted | EnterVehicleFlags.JackAnyone));
                    }

                    foreach(var member in Members)
                    {
                        if(member != driveMember)
                        {
                            // Each non-driver first closes to 5 units of the vehicle while aiming
                            // at the target, then enters; the two tasks are queued in that order.
                            member.AddTask(member.GoToEntityAiming(vehicle, target, 5f));
                            member.AddTask(member.EnterVehicle(vehicle, VehicleSeat.Any, 2.0f, EnterVehicleFlags.ResumeIfInterupted));
                        }
                    }
                    Phase++;
                }
                else
                {
                    // There is no Wait here, so this check repeats on every pass until all peds
                    // are inside.
                    if(Peds.All(p => p.IsInVehicle(vehicle)))
                    {
                        CurrentTask.MarkAsComplete();
                    }
                }
            });
        }

        /// <summary>
        /// Phase 0 gives the flee orders and waits 10 seconds; phase 1 then finishes the group.
        /// </summary>
        public BehavioursFramework.Task FleeFrom(Vehicle vehicle, Vector3 position)
        {
            return new BehavioursFramework.Task(() => 
            {
                if(Phase == 0)
                {
                    var driver = vehicle.Driver;
                    // With a living driver the group flees in the vehicle; otherwise every ped
                    // flees on foot.
                    if(driver != null && driver.IsAlive)
                    {
                        Function.Call(Hash.SET_VEHICLE_CAN_BE_USED_BY_FLEEING_PEDS, vehicle, true);
                        driver.SetConfigFlag(PedConfigFlagToggles.DisablePanicInVehicle, true);
                        driver.BlockPermanentEvents = true;
                        driver.Task.FleeFrom(position);

                        foreach(var member in Peds)
                        {
                            if(member != driver)
                            {
                                // Passengers are kept from leaving so they ride along with the
                                // fleeing driver.
                                member.SetCombatAttribute(CombatAttributes.CanLeaveVehicle, false);
                            }
                        }
                    }
                    else
                    {
                        foreach(var member in Peds)
                        {
                            // Keeps the flee task running even once the ped is marked as no longer
                            // needed.
                            member.KeepTaskWhenMarkedAsNoLongerNeeded = true;
                            member.Task.FleeFrom(position);
                        }
                    }

                    Wait(10000);
                    Phase++;
                }
                else
                {
                    // Finish applies to the group itself, not only this task.
                    Finish();
                    CurrentTask.MarkAsComplete();
                }
            });
        }
    }
}
