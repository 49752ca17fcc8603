/*
 * Makes one ped hand over belongings to a robber: raising hands, throwing an item and, where a
 * player is involved, moving money. GetRobbed queues a single phased task that waits on speech,
 * facing and animation timing before each step, and calls Finish at its end. The constructor takes
 * control of the ped and makes it persistent if needed, and Finish undoes only that change.
 * InitializeAnimation picks the throw clip and the release time once, and DropProp must create the
 * prop before phase 5 uses it.
 */
using System;
using BehavioursFramework;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using RespectMoneyPower.Models;

namespace RespectMoneyPower.Behaviours
{
    public class RobberyVictim : PedBehaviours
    {
        private readonly Ped robber;
        /// <summary>
        /// Default-seeded and reused for every roll this victim makes: throw side, delays,
        /// resistance and cash amount.
        /// </summary>
        private readonly Random random = new Random();
        private Prop prop;
        /// <summary>
        /// Animation time at which the prop is released: 0.6 for the left pocket and 0.7 for the
        /// right. DropProp also reads it to choose the hand.
        /// </summary>
        private float propTime;
        private string animation;
        private CrClipAsset clipAsset;
        private readonly bool isPlayer;
        /// <summary>
        /// Records whether the ped was already persistent before the robbery, so Finish removes
        /// only the persistence this behaviour added.
        /// </summary>
        private readonly bool isPersistent;
        private readonly string[] props =
        {
            "p_watch_05",
            "prop_npc_phone",
            "prop_ld_wallet_01"
        };

        /// <summary>
        /// More than 12 from the robber counts as fleeing and more than 50 as escaping; Robbery
        /// uses these to end the robbery early.
        /// </summary>
        public bool IsFleeing => Position.DistanceTo(robber.Position) > 12;
        public bool IsEscaping => Position.DistanceTo(robber.Position) > 50;

        public RobberyVictim(Ped ped, Ped robber) : base(ped)
        {
            this.robber = robber ?? throw new ArgumentNullException(nameof(robber));
            isPlayer = ped == Game.Player.Character;
            
            ClearPedTasks();
            ped.BlockPermanentEvents = true;
            
            isPersistent = ped.IsPersistent;
            if (!isPersistent)
            {
                ped.SetIsPersistentNoClearTask(true);
            }
            
            InitializeAnimation();
        }

        protected override bool ShouldTerminate()
        {
            // Any of these ends the victim's behaviour: its death, being armed, the robber dying,
            // or the robber entering combat, which Robbery orders when a victim is armed or
            // leaves.
            return Ped.IsDead || IsArmed(true) || robber.IsDead || robber.IsInCombat;
        }

        public override void Finish()
        {
            base.Finish();

            if (!isPersistent && Ped.IsPersistent)
            {
                Ped.SetIsPersistentNoClearTask(false);
            }
        }

        public void GetRobbed()
        {
            AddTask(
                new Task(
                () =>
                {
                    switch (Phase)
                    {
                        case 0:
                            // The player path stays in phase 0, showing the prompt again on each
                            // pass, until the context control is pressed.
                            if (isPlayer)
                            {
                                PromptPlayerToComply();
                            }
                            else
                            {
                                StartHandsUp();
                                // random.Next(0, 51) yields 0 to 50, so an NPC waits a multiple of
                                // 100 between 0 and 5000 before continuing.
                                Wait(random.Next(0, 51) * 100);
                                Phase++;
                            }
                            break;

                        case 1:
                            // The victim's line waits until it faces the robber within 30 and the
                            // robber has stopped talking, so the two don't overlap.
                            if (IsPedFacingPed(Ped, robber, 30) && !robber.IsAmbientSpeechPlaying)
                            {
                                if (!isPlayer)
                                {
                                    Ped.PlayAmbientSpeech("GUN_BEG", SpeechModifier.ForceShouted);
                                }
                                else
                                {
                                    Ped.PlayAmbientSpeech("GENERIC_FRUSTRATED_MED", SpeechModifier.ForceShoutedCritical);
                                }

                                Phase++;
                            }
                            break;

                        case 2:
                            if (!Ped.IsAmbientSpeechPlaying)
                            {
                                // Only NPC victims can resist; a successful roll starts combat
                                // instead of the throw.
                                if (!isPlayer && RollArmedResistance())
                                {
                                    Resist();
                                    break;
                                }

                                if (robber.IsPlayer && robber.Model == PedHash.Franklin)
                                {
                                    robber.PlayAmbientSpeech("SHOP_HURRY", "FRANKLIN_ANGRY", SpeechModifier.Force);
                                }

                                PlayThrowObjectAnimation();
                                Phase++;
                            }
                            break;

                        case 3:
                            // The speed change needs the clip to be playing, so phase 3 waits for
                            // the sequence to start it and then plays it at 1.25 speed.
                            if (Ped.IsPlayingAnimation(clipAsset))
                            {
                                Function.Call(
                                    Hash.SET_ENTITY_ANIM_SPEED,
                                    Ped,
                                    clipAsset.ClipDictionary,
                                    animation,
                                    1.25f
                                );
                                
                                Phase++;
                            }
                            break;

                        case 4:
                            // Phase 4 waits until the throw passes propTime, so the prop appears
                            // partway through the throw rather than at its start.
                            if (Function.Call<float>(
                                    Hash.GET_ENTITY_ANIM_CURRENT_TIME,
                                    Ped,
                                    "anim@mugging@victim@toss_ped@",
                                    animation
                                ) > propTime)
                            {
                                DropProp();
                                Phase++;
                            }
                            break;

                        case 5:
                            if (!Ped.IsPlayingAnimation(clipAsset))
                            {
                                Ped.PlayAmbientSpeech("GENERIC_FRIGHTENED_MED", SpeechModifier.ForceShouted);
                                
                                if (robber.IsPlayer)
                                {
                                    // A player robber gets a cash pickup shaped like the thrown
                                    // item. A victim carrying under 10 gives 50 to 99 instead,
                                    // since random.Next(50, 100) excludes 100.
                                    var money = Ped.Money;
                                    
                                    if (money < 10)
                                    {
                                        money = random.Next(50, 100);
                                    }

                                    var pickup = World.CreateAmbientPickup(
                                        PickupType.PortableCashDropMoneyBagWithRandomValue,
                                        prop.Position,
                                        0,
                                        money,
                                        prop.Model
                                    );

                                    pickup.Rotation = prop.Rotation;
                                }
                                else if (Ped.IsPlayer)
                                {
                                    // When the player is robbed, the player's inventory and cash,
                                    // plus a carried stash, move into a new inventory for the
                                    // robber, which is handed to Main.PickupHandler. The player is
                                    // left with no money.
                                    var inventory = new Inventory(robber);
                                    
                                    // Add money and items
                                    inventory.Add(Main.PlayerInventory);
                                    inventory.Money += Game.Player.Money;
                                    Main.PlayerInventory.Clear();
                                    Game.Player.Money = 0;
                                    
                                    if (Main.PlayerStash.State == StashState.Carrying)
                                    {
                                        // Add stash money and items
                                        inventory.Add(Main.PlayerStash.Inventory);
                                        inventory.Money += Main.PlayerStash.Inventory.Money;
                                        Main.PlayerStash.Inventory.Clear();
                                    }
                                    
                                    Main.PickupHandler.Add(robber, inventory);
                                }

                                prop.Delete();
                                robber.PlayAmbientSpeech("WON_DISPUTE", SpeechModifier.ForceShouted);
                                ClearFacialExpression();
                                CurrentTask.MarkAsComplete();

                                WaitRandom(random, 0, 1000);
                                Finish();
                            }
                            break;
                    }
                }
            ));
        }

        /// <summary>
        /// Help text shown this way lasts only the current frame, so it is shown again on every
        /// pass; pressing the context control raises the hands and advances the phase.
        /// </summary>
        private void PromptPlayerToComply()
        {
            Screen.ShowHelpTextThisFrame(
                "You are being ~r~robbed~w~, be cautious!\nPress ~INPUT_CONTEXT~ to drop your belongings.",
                false
            );

            if (Game.IsControlPressed(GTA.Control.Context))
            {
                StartHandsUp();
                Phase++;
            }
        }

        private void StartHandsUp()
        {
            ClearPedTasks();
            Function.Call(Hash.TASK_HANDS_UP, Ped, -1, robber, -1, 0);
            var gender = Ped.Model.IsMalePed ? "male" : "female";
            Function.Call(Hash.SET_FACIAL_IDLE_ANIM_OVERRIDE, Ped, "mood_stressed_1", $"facials@gen_{gender}@base");
        }

        private void Resist()
        {
            ClearFacialExpression();
            if (isPlayer)
            {
                Screen.ShowSubtitle("~r~You chose to fight back!", 3000);
            }
            Ped.Task.Combat(robber);
            Finish();
        }

        private bool RollArmedResistance()
        {
            // random.Next(0, 101) returns 0 to 100, and values 0 to 24 pass: 25 chances in 101 for
            // an armed victim.
            return IsArmed(false) && random.Next(0, 101) < 25;
        }

        private void InitializeAnimation()
        {
            // Left or right has equal odds; for example, a female ped throwing from the left gets
            // throw_object_left_pocket_female and a propTime of 0.6.
            var side = random.Next(0, 2) == 1 ? "left" : "right";
            animation = $"throw_object_{side}_pocket_{(Ped.Model.IsMalePed ? "male" : "female")}";
            clipAsset = new CrClipAsset("anim@mugging@victim@toss_ped@", animation);
            propTime = side == "left" ? 0.6f : 0.7f;
        }

        private void PlayThrowObjectAnimation()
        {
            using (var sequence = new TaskSequence())
            {
                var blendDelta = new AnimationBlendDelta(1);
                sequence.AddTask.PlayAnimation(clipAsset, blendDelta);

                if (!isPlayer)
                {
                    // Keeps the flee running after the ped is released, which Finish may do by
                    // clearing the persistence this behaviour added.
                    Ped.KeepTaskWhenMarkedAsNoLongerNeeded = true;
                    sequence.AddTask.FleeFrom(robber);
                }
                
                sequence.Close();
                Ped.Task.PerformSequence(sequence);
            }

            Wait(250);
        }

        private void DropProp()
        {
            // propTime is above 0.6 only for the right pocket, so in that case the prop spawns at
            // the right hand, and otherwise at the left.
            var bone = propTime > 0.6f ? Ped.Bones[Bone.PH_R_Hand] : Ped.Bones[Bone.PH_L_Hand];
            prop = World.CreateProp(props[random.Next(props.Length)], bone.Position, true, false);
            prop.ApplyForce(Ped.ForwardVector * 2 + Ped.UpVector, -Ped.Rotation);
            Main.ScriptEntities.Add(prop);
        }
    }
}
