/*
 * Runs a ped through being held up: it raises its hands at the robber, begs, then tosses a watch,
 * phone or wallet prop out of a pocket. That prop is swapped for a money pickup the player may
 * collect. Update steps through Phase 0 to 6, and each case sets Interval, which is waited on at
 * the end of every pass. The ped may fight back instead of paying, rolled against
 * retaliationChance before the toss and again after the drop. Both endings set Robbed, release the
 * ped and call Finish.
 */
using System;
using GTA;
using GTA.Native;
using GTA.Math;
using RespectMoneyPower.Logic;
using static RespectMoneyPower.Main;

namespace RespectMoneyPower.Behaviours
{
    public class RobberyVictimOld : PedBehaviour
    {
        private static readonly string[] props = {
            "p_watch_05", "prop_npc_phone", "prop_ld_wallet_01"
        };

        private Prop prop;
        private readonly float PropTime;
        private const int retaliationChance = 25;
        private readonly string Animation;
        public override Ped Ped { get; set; }
        public Ped Robber { get; set; }
        public bool Robbed = false;

        public RobberyVictimOld(Ped ped, Ped robber) : base(ped)
        {
            Robber = robber;
            Ped.SetConfigFlag(225, true);
            Ped.BlockPermanentEvents = true;

            // The hand picks both the animation clip and the moment the prop appears: left plays
            // the left-pocket clip with PropTime 0.6, right plays the right-pocket clip with 0.7.
            string hand = Random.Next(0, 2) == 1 ? "left" : "right";
            Animation = "throw_object_" + hand + "_pocket_" + (Ped.Model.IsMalePed ? "male" : "female");
            PropTime = hand == "left" ? 0.6f : 0.7f;

            // Random start delay of 0 to 1000 ms in 10 ms steps, staggering victims that start
            // together.
            Wait(Random.Next(0, 101) * 10);
        }

        public override bool Terminate => Ped == null || IsComplete || Ped.IsDead;

        public override void Finish()
        {
            Finished = true;
        }

        public override void Update()
        {
            GetRobbed();
        }
        private void GetRobbed()
        {
            switch (Phase)
            {
                case 0:
                    // The holdup line plays only when the robber is the player as Franklin.
                    if (Robber == Game.Player.Character && Game.Player.Character.Model == PedHash.Franklin)
                    {
                        Robber.PlayAmbientSpeech("SHOP_HOLDUP", "FRANKLIN_ANGRY", SpeechModifier.Force);
                    }
                    ClearTasksImmediately();
                    Function.Call(Hash.TASK_HANDS_UP, Ped, -1, Robber, -1, 0);
                    var gender = Ped.Model.IsMalePed ? "male" : "female";
                    Function.Call(Hash.SET_FACIAL_IDLE_ANIM_OVERRIDE, Ped, "mood_stressed_1", "facials@gen_" + gender + "@base");
                    // A further random wait of 0 to 5000 ms in 100 ms steps before begging can
                    // start.
                    Wait(Random.Next(0, 51) * 100);

                    Interval = 100;
                    Phase++;
                    break;

                case 1:
                    // Begs only once it faces the robber within 30 degrees and the robber's speech
                    // has ended.
                    if (IsFacingPed(Robber, 30f) && !Robber.IsAmbientSpeechPlaying)
                    {
                        Ped.PlayAmbientSpeech("GUN_BEG", SpeechModifier.Force);
                        Interval = 250;
                        Phase++;
                    }
                    break;

                case 2:
                    if (!Ped.IsAmbientSpeechPlaying)
                    {
                        // First retaliation roll, made before anything is handed over.
                        if (Main.Probability(retaliationChance))
                        {
                            goto case 6;
                        }
                        Ped.Task.PlayAnimation("anim@mugging@victim@toss_ped@", Animation);
                        Interval = 50;
                        Wait(200);
                        Phase++;
                    }
                    break;

                case 3:
                    float currentTime = Function.Call<float>(Hash.GET_ENTITY_ANIM_CURRENT_TIME, Ped, "anim@mugging@victim@toss_ped@", Animation);

                    // The prop spawns once the clip passes PropTime. The bone is chosen from
                    // PropTime: 0.6 (left hand) gives the left-hand bone, 0.7 (right hand) gives
                    // the right-hand bone.
                    if (currentTime > PropTime)
                    {
                        var bone = PropTime > 0.6f ? Ped.Bones[Bone.PH_R_Hand] : Ped.Bones[Bone.PH_L_Hand];
                        Function.Call(Hash.SET_PLAYER_CAN_COLLECT_DROPPED_MONEY, Game.Player, true);
                        prop = World.CreateProp(props[Random.Next(props.Length)], bone.Position, true, false);
                        prop.HasGravity = true;
                        prop.IsCollisionEnabled = true;
                        prop.IsPositionFrozen = false;
                        // Throws the prop forward and upward from the hand so it lands in front of
                        // the victim.
                        prop.ApplyForce(Ped.ForwardVector * 2f + Ped.UpVector, -Ped.Rotation, ForceType.MaxForceRot);
                        Interval = 0;
                        Phase++;
                    }
                    break;

                case 4:
                    // Waits until the toss clip has stopped, then adds a random pause of 0 to 900
                    // ms.
                    var animNotPlaying = !Function.Call<bool>(Hash.IS_ENTITY_PLAYING_ANIM, Ped, "anim@mugging@victim@toss_ped@", Animation, 3);
                    if (animNotPlaying)
                    {
                        Wait(Random.Next(0, 10) * 100);
                        Phase++;
                    }
                    break;

                case 5:
                    var dropped = prop;
                    // Replaces the thrown prop with a money pickup of the same model at the prop's
                    // landing position and rotation, then deletes the prop.
                    prop = World.CreateAmbientPickup(PickupType.MoneyMedBag, dropped.Position, dropped.Model, 0);
                    prop.Rotation = dropped.Rotation;
                    dropped.Delete();
                    Robbed = true;

                    // Second roll: a victim who has already paid may still attack.
                    if (Main.Probability(retaliationChance))
                    {
                        goto case 6;
                    }
                    Ped.Task.FleeFrom(Robber, -1);
                    Function.Call(Hash.SET_PED_AS_NO_LONGER_NEEDED, Ped);
                    Finish();
                    break;

                case 6:
                    Function.Call(Hash.SET_PED_AS_NO_LONGER_NEEDED, Ped);
                    // Lets the ped react to events again and sends it into combat with the robber.
                    Ped.BlockPermanentEvents = false;
                    Ped.Task.Combat(Robber);
                    Robbed = true;
                    Finish();
                    break;
            }
            Wait(Interval);
        }
    }
}
