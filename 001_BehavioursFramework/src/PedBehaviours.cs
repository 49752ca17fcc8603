/*
 * Binds a behaviour to one ped, adding query helpers built on native calls and factories for Task
 * objects. Each factory's action reads the behaviour's Phase and calls CurrentTask.MarkAsComplete.
 * This is correct because Behaviour.Process only runs the current task, so such a task must be
 * queued on the same behaviour that created it. Phase 0 issues the game task once, and later
 * phases poll for the finishing condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Math;
using GTA.Native;

namespace BehavioursFramework
{
    public abstract class PedBehaviours : Behaviour
    {
        protected PedBehaviours(Ped ped)
        {
            Ped = ped ?? throw new ArgumentNullException(nameof(ped), "Ped cannot be null.");
        }

        public Ped Ped { get; }
        public Vector3 Position => Ped.Position;

        protected abstract override bool ShouldTerminate();

        public override void Process()
        {
            base.Process();
        }

        public override void Finish()
        {
            base.Finish();
        }

        public void ClearPedTasks()
        {
            if (!IsSitting())
            {
                // The ped is told to leave a vehicle only when it is not flagged as sitting; all
                // tasks are cleared in either case.
                if (Function.Call<bool>(Hash.IS_PED_SITTING_IN_ANY_VEHICLE, Ped))
                {
                    Function.Call(Hash.TASK_LEAVE_ANY_VEHICLE, Ped);
                }
            }
            Ped.Task.ClearAll();
        }

        public bool CanSeeEntity(Entity entity)
        {
            return Function.Call<bool>(Hash.PED_CAN_SEE_ENTITY, Ped, entity);
        }

        protected bool IsSitting() => Ped.GetConfigFlag(PedConfigFlagToggles.IsSitting);

        public bool IsCameraLookingAtPed(float maxAngleDegrees)
        {
            // Line of sight is tested from the ped to the player character, not from the camera;
            // if it fails, the angle is never checked.
            if (!Function.Call<bool>(Hash.HAS_ENTITY_CLEAR_LOS_TO_ENTITY_IN_FRONT, Ped, Game.Player.Character))
            {
                return false;
            }

            Vector3 cameraPosition = GameplayCamera.Position;
            Vector3 cameraDirection = GameplayCamera.ForwardVector;
            Vector3 pedPosition = Ped.Position;

            // Calculate direction from the camera to the ped
            Vector3 directionToPed = (pedPosition - cameraPosition).Normalized;

            // Calculate angle between camera forward vector and direction to ped
            float angleToPed = Vector3.Angle(cameraDirection, directionToPed);

            // Vector3.Angle gives degrees: with maxAngleDegrees 30, a ped 20 degrees off the view
            // axis passes and one 45 degrees off fails.
            return angleToPed <= maxAngleDegrees;
        }

        public static bool IsPedFacingPed(Ped ped1, Ped ped2, float angle)
        {
            return Function.Call<bool>(Hash.IS_PED_FACING_PED, ped1, ped2, angle);
        }

        public bool IsArmed(bool equipped)
        {
            return IsArmed(Ped, equipped);
        }

        public static bool IsArmed(Ped ped, bool equipped)
        {
            if (equipped)
            {
                return Function.Call<bool>(Hash.IS_PED_ARMED, ped, 4);
            }
            else
            {
                // Uses the group of the ped's best weapon rather than the equipped one; any group
                // other than unarmed, melee and thrown counts as armed.
                WeaponGroup activeWeaponGroup = ped.Weapons.BestWeapon.Group;
                return activeWeaponGroup != WeaponGroup.Unarmed && activeWeaponGroup != WeaponGroup.Melee && activeWeaponGroup != WeaponGroup.Thrown;
            }
        }

        public static void ConfrontPed(Ped ped, Ped ped2)
        {
            Function.Call(Hash.TASK_TURN_PED_TO_FACE_ENTITY, ped, ped2);
        }

        public void ConfrontPed(Ped ped)
        {
            Function.Call(Hash.TASK_TURN_PED_TO_FACE_ENTITY, Ped, ped);
        }

        public Task EnterVehicle(Vehicle vehicle, VehicleSeat seat = VehicleSeat.Any, float speed = 1.0f, EnterVehicleFlags flag = EnterVehicleFlags.None)
        {
            return new Task(() =>
            {
                // This runs every tick before the phase check, so the task also completes if the
                // ped was already inside; if the ped never enters, the task never completes.
                if (Ped.IsInVehicle(vehicle))
                {
                    CurrentTask.MarkAsComplete();
                    return;
                }

                if (Phase == 0)
                {
                    Ped.Task.EnterVehicle(vehicle, seat, -1, speed, flag);
                    Phase++;
                }
            });
        }

        public Task PlayAnimationSequence(string animDict, params string[] animNames)
        {
            // Clip assets are built once, when the task is created, and every tick reuses them.
            List<CrClipAsset> animationClips = animNames.Select(name => new CrClipAsset(animDict, name)).ToList();

            return new Task(() =>
            {
                if (Phase == 0)
                {
                    using (TaskSequence taskSequence = new TaskSequence())
                    {
                        foreach (CrClipAsset clip in animationClips)
                        {
                            taskSequence.AddTask.PlayAnimation(clip);
                        }
                        // The sequence is closed before the ped performs it and is disposed when
                        // the using block ends.
                        taskSequence.Close();
                        Ped.Task.PerformSequence(taskSequence);
                    }
                    Phase++;
                }
                else
                {
                    // Completes once none of the clips plays as a task animation; with no names,
                    // this holds on the second tick.
                    bool isPlayingAnimation = animationClips.Any(clip => Ped.IsPlayingAnimation(clip, EntityAnimationType.TaskAnimation));
                    if (!isPlayingAnimation)
                    {
                        CurrentTask.MarkAsComplete();
                    }
                }
            });
        }

        public void PlayRandomAmbientSpeech(SpeechModifier modifier, params string[] speechNames)
        {
            // A new Random is created on each call; with an empty name array, Next(0) returns 0
            // and the index throws.
            string speechName = speechNames[new Random().Next(speechNames.Length)];
            Ped.PlayAmbientSpeech(speechName, modifier);
        }

        public void SetFacialExpression(string expression)
        {
            string gender = Ped.Model.IsMalePed ? "male" : "female";
            // The dictionary is facials@gen_male@base or facials@gen_female@base, depending on the
            // model's sex.
            Function.Call(Hash.SET_FACIAL_IDLE_ANIM_OVERRIDE, Ped, expression, "facials@gen_" + gender + "@base");
        }

        public Task TurnTo(Ped ped)
        {
            return new Task(() =>
            {
                if (Phase == 0)
                {
                    Ped.Task.TurnTo(ped, -1);
                    Phase++;
                }
                else
                {
                    // Completes once the ped faces the target within 10 degrees, the angle passed
                    // to IS_PED_FACING_PED.
                    if (IsPedFacingPed(Ped, ped, 10))
                    {
                        CurrentTask.MarkAsComplete();
                    }
                }
            });
        }

        public void ClearFacialExpression()
        {
            Function.Call(Hash.CLEAR_FACIAL_IDLE_ANIM_OVERRIDE, Ped);
        }
    }
}
