/*
 * Moves one ped through the robber side of a hold-up against a single victim. ApproachVictim and
 * EscapeOnVehicle each queue one phased task. ApproachVictim ends by setting IsRobbing, which the
 * coordinating Robbery polls before telling victims to comply. When the victim is the player, the
 * static Robbery.IsPlayerBeingRobbed flag ensures the camera hint is started once when the gun is
 * drawn and cleared once on departure.
 */
using System;
using BehavioursFramework;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;

namespace RespectMoneyPower.Behaviours
{
    public class Robber : PedBehaviours
    {
        /// <summary>
        /// The robbed ped; its death, like the robber's own, ends this behaviour.
        /// </summary>
        private readonly Ped victim;
        
        /// <summary>
        /// Fixed at construction by comparing the ped with the player's character; non-player
        /// robbers also stop reacting to explosions.
        /// </summary>
        public bool IsPlayer { get; }
        /// <summary>
        /// False until the robber has drawn on the victim in ApproachVictim.
        /// </summary>
        public bool IsRobbing { get; private set; }

        public Robber(Ped ped, Ped victim) : base(ped)
        {
            this.victim = victim ?? throw new ArgumentNullException(nameof(victim));
            IsPlayer = ped == Game.Player.Character;
            IsRobbing = false;

            if (!IsPlayer)
            {
                Ped.SetConfigFlag(PedConfigFlagToggles.DisableExplosionReactions, true);
            }
        }

        protected override bool ShouldTerminate()
        {
            return Ped.IsDead || victim.IsDead;
        }

        public void ApproachVictim()
        {
            AddTask(
                new Task(
                    () =>
                    {
                        if (Phase == 0)
                        {
                            ClearPedTasks();
                            
                            using (var sequence = new TaskSequence())
                            {
                                if (Ped.IsInVehicle())
                                {
                                    sequence.AddTask.LeaveVehicle(LeaveVehicleFlags.LeaveDoorOpen);
                                }

                                sequence.AddTask.FollowToOffsetFromEntity(victim, Vector3.Zero, 2.0f);
                                sequence.Close();

                                // The best weapon is selected before the sequence starts, so the
                                // ped is already holding it when phase 1 aims at the victim.
                                Ped.Weapons.Select(Ped.Weapons.BestWeapon);
                                Ped.Task.PerformSequence(sequence);
                            }
                            
                            Phase++;
                        }
                        else if (Phase == 1 && Ped.Position.DistanceTo(victim.Position) < 6.0f)
                        {
                            Function.Call(Hash.TASK_AIM_GUN_AT_ENTITY, Ped, victim, 4f, 6.5f);
                            Function.Call(Hash.ADD_SHOCKING_EVENT_FOR_ENTITY, (int)Main.ShockingEventType.EVENT_SHOCKING_SEEN_WEAPON_THREAT, Ped, 60000f);
                            Ped.PlayAmbientSpeech("DRAW_GUN", SpeechModifier.ForceShouted);

                            IsRobbing = true;

                            // The static flag means only the first robber to draw on a player
                            // starts the camera hint, even when several robbers target that
                            // player.
                            if (victim.IsPlayer && !Robbery.IsPlayerBeingRobbed)
                            {
                                Robbery.IsPlayerBeingRobbed = true;
                                TriggerGameplayHint();
                            }

                            CurrentTask.MarkAsComplete();
                        }
                    }
                )
            );
        }

        /// <summary>
        /// Walks to the vehicle while aiming at the victim, and within 5 of it starts an
        /// enter-vehicle sequence, adding a flee from the victim when isCarjacking is true. Finish
        /// is called as soon as the sequence is handed to the ped, so the game carries it out after
        /// this behaviour has ended.
        /// </summary>
        public void EscapeOnVehicle(Vehicle vehicle, bool isCarjacking)
        {
            AddTask(
                new Task(
                    () =>
                    {
                        if (Phase == 0)
                        {
                            // Leaving clears the player's hint and the shared flag, but only if
                            // the flag is still set.
                            if (victim.IsPlayer && Robbery.IsPlayerBeingRobbed)
                            {
                                Robbery.IsPlayerBeingRobbed = false;
                                ClearGameplayHint();
                            }
                            
                            Function.Call(Hash.TASK_GO_TO_ENTITY_WHILE_AIMING_AT_ENTITY, Ped, vehicle, victim, 2.0f, false, -1f, 1082130432, 1, 0, 0xC6EE6B4C);
                            
                            Phase++;
                        }
                        else if (Phase == 1 && Ped.Position.DistanceTo(vehicle.Position) < 5.0f)
                        {
                            var enterFlags = isCarjacking ? EnterVehicleFlags.ResumeIfInterupted : EnterVehicleFlags.JackAnyone;
                            var vehicleSeat = isCarjacking ? VehicleSeat.Any : VehicleSeat.Driver; 
                            
                            using (var sequence = new TaskSequence())
                            {
                                sequence.AddTask.EnterVehicle(vehicle, vehicleSeat, -1, 2.0f, enterFlags);

                                if (isCarjacking)
                                {
                                    sequence.AddTask.FleeFrom(victim);
                                }
                                
                                sequence.Close();
                                Ped.Task.PerformSequence(sequence);
                            }

                            Finish();
                        }
                    }
                ));
        }

        /// <summary>
        /// Focuses the view on this robber with a screen focus effect, a narrowed hint field of
        /// view, a camera hint on the ped and a HUD sound.
        /// </summary>
        private void TriggerGameplayHint()
        {
            Screen.StartEffect(ScreenEffect.FocusIn, 2000);
            Function.Call(Hash.SET_GAMEPLAY_HINT_FOV, 40f);
            Function.Call(Hash.SET_GAMEPLAY_ENTITY_HINT, Ped, 0.25f, 0f, 0.5f, 1, 30000, 2000, 2000);
            Audio.PlaySoundFrontendAndForget("CHECKPOINT_NORMAL", "HUD_MINI_GAME_SOUNDSET");
        }
        
        private void ClearGameplayHint()
        {
            Screen.StopEffect(ScreenEffect.FocusIn);
            Screen.StartEffect(ScreenEffect.FocusOut, 2000);
            GameplayCamera.StopGameplayHint();
        }
    }
}
