/*
 * Coordinates a robbery between robber peds and victim peds, wrapping each in a Robber or
 * RobberyVictim behaviour. Its two queued tasks run in order. StartRobbery sends non-player
 * robbers toward the first victim, and once any robber is robbing or a player is the robber, it
 * tells every victim to comply. ResolveRobbery then waits for all victims to finish. Process
 * drives the robbers directly, registers nothing for victims beyond Main.ObjectPool, and ends
 * everything early if a victim is armed or gets too far away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BehavioursFramework;
using GTA;
using GTA.UI;
using RespectMoneyPower.Models;

namespace RespectMoneyPower.Behaviours
{
    public class Robbery : Behaviour
    {
        private readonly List<Robber> robbers = new List<Robber>();
        private readonly List<RobberyVictim> victims = new List<RobberyVictim>();
        private readonly Vehicle escapeVehicle;
        
        /// <summary>
        /// True from the start when a player is among the robbers, so StartRobbery does not wait
        /// for an NPC to draw. It also selects which distance check in Process ends the robbery.
        /// </summary>
        private bool isRobberyActive = false;
        /// <summary>
        /// Static, so it is shared by every robbery and robber; it marks that the camera hint for a
        /// robbed player is on.
        /// </summary>
        public static bool IsPlayerBeingRobbed { get; set; }

        public Robbery(IEnumerable<Ped> robbers, IEnumerable<Ped> victims, Vehicle escapeVehicle = null)
        {
            if (robbers == null || !robbers.Any())
                throw new ArgumentException("At least one robber is required.", nameof(robbers));

            if (victims == null || !victims.Any())
                throw new ArgumentException("At least one victim is required.", nameof(victims));
            
            // Every robber targets the first victim, and every victim watches the first robber,
            // however many peds are passed.
            foreach (var robber in robbers)
            {
                this.robbers.Add(new Robber(robber, victims.First()));
            }

            foreach (var victim in victims)
            {
                this.victims.Add(new RobberyVictim(victim, robbers.First()));
            }

            this.escapeVehicle = escapeVehicle;
            
            if (this.robbers.Any(r => r.Ped.IsPlayer))
            {
                isRobberyActive = true;
            }

            foreach (var victim in this.victims)
            {
                Main.ObjectPool.Add(victim);
            }

            AddTask(StartRobbery(), ResolveRobbery());
        }
        
        /// <summary>
        /// Ends only when every robber and every victim behaviour reports finished.
        /// </summary>
        protected override bool ShouldTerminate()
        {
            var robbersFinished = robbers.All(r => r.IsFinished);
            var victimsFinished = victims.All(v => v.IsFinished);

            return robbersFinished && victimsFinished;
        }

        public override void Process()
        {
            base.Process();

            foreach (var robber in robbers)
            {
                robber.Process();
            }
            
            foreach (var victim in victims)
            {
                // A victim ends the robbery if it is armed, or if it is more than 12 from its
                // robber during an active robbery, or more than 50 otherwise. All robbers then
                // attack that victim.
                if (victim.IsArmed(true) || (isRobberyActive && victim.IsFleeing) || (!isRobberyActive && victim.IsEscaping))
                {
                    foreach (var robber in robbers)
                    {
                        robber.Ped.Task.Combat(victim.Ped);
                    }

                    // The static flag and the camera hint are reset here as well, because Finish
                    // may skip ResolveRobbery, whichever victim ends the robbery.
                    if (victims.Any(v => v.Ped.IsPlayer))
                    {
                        ClearGameplayHint();
                        IsPlayerBeingRobbed = false;
                    }
                    
                    Finish();
                }
            }
        }
        
        private Task StartRobbery()
        {
            return new Task(
                () =>
                    {
                        if (Phase == 0)
                        {
                            foreach (var robber in robbers)
                            {
                                if (!robber.IsPlayer)
                                {
                                    robber.ApproachVictim();
                                }
                            }
                            
                            Phase++;
                        }
                        else if (Phase == 1)
                        {
                            if (robbers.Any(r => r.IsRobbing) || isRobberyActive)
                            {
                                foreach (var victim in victims)
                                {
                                    victim.GetRobbed();
                                }
                                
                                isRobberyActive = true;
                                CurrentTask.MarkAsComplete();
                            }
                        }

                        // Every pass of the start task ends with Wait(250), which spaces out the
                        // IsRobbing checks in phase 1.
                        Wait(250);
                    }
            );
        }

        /// <summary>
        /// Completes only when every victim behaviour has finished; it then clears the player's
        /// hint if the flag is still set, and finishes the whole robbery.
        /// </summary>
        private Task ResolveRobbery()
        {
            return new Task(() =>
            {
                if (victims.All(v => v.IsFinished))
                {
                    if (IsPlayerBeingRobbed)
                    {
                        ClearGameplayHint();
                        IsPlayerBeingRobbed = false;
                    }

                    isRobberyActive = false;
                    CurrentTask.MarkAsComplete();
                    Finish();
                }
            });
        }
        
        private void ClearGameplayHint()
        {
            Screen.StopEffect(ScreenEffect.FocusIn);
            Screen.StartEffect(ScreenEffect.FocusOut, 2000);
            GameplayCamera.StopGameplayHint();
        }
    }
}
