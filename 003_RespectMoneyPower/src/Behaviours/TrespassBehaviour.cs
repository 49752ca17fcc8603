/*
 * Has a gang ped confront a trespasser. It makes an agitated gesture, draws its best weapon, walks
 * toward the trespasser while aiming, and shouts a threat when the player is close. After a second
 * agitated gesture it finishes. A shared TrespassHandler says whether trespassing continues and
 * records agitated peds. The behaviour ends once the handler reports no trespass or the ped is
 * gone, dead or in combat. Finish returns the ped to its earlier task unless it is fighting.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using LemonUI.Elements;
using Newtonsoft.Json;
using RespectMoneyPower.Behaviours.Functions;
using RespectMoneyPower.Logic;
using RespectMoneyPower.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using static RespectMoneyPower.Main;

namespace RespectMoneyPower.Behaviours
{
    public class TrespassBehaviour : PedBehaviour
    {
        private readonly Gang gang;
        public override Ped Ped { get; set; }
        private static float AlertRadius = 15f;
        private TrespassHandler handler { get; set; }
        private Ped trespasser { get; set; }
        private int TrespassLimit { get; set; }
        private int Trespasses = 0;

        public TrespassBehaviour(Ped ped, Ped target, TrespassHandler handler) : base(ped)
        {
            trespasser = target;
            gang = Main.GetModelGang(ped.Model);
            this.handler = handler;
            // Random.Next(2, 4) yields 2 or 3.
            TrespassLimit = Random.Next(2, 4);
        }

        public override bool Terminate => Ped.Exists() == false || Ped.IsDead || Ped.IsInCombat || handler.IsTrespassing == false;


        private void AlertFriendlies()
        {
            // Same-gang peds within 15 units that can be alerted and see this ped each get their
            // own behaviour. It starts at phase 3, skipping the approach, and each ped is added to
            // the handler's agitated list.
            var nearbyPeds = World.GetNearbyPeds(Ped, AlertRadius, gang.PedModels)
                             .Where(ped => CanBeAlerted(ped) && HasClearLineOfSight(ped));

            if (nearbyPeds.Any())
            {
                foreach (var ped in nearbyPeds)
                {
                    var behaviour = new TrespassBehaviour(ped, trespasser, handler);
                    behaviour.Phase = 3;
                    handler.AgitatedPeds.Add(ped);
                }
            }
        }

        private bool CanBeAlerted(Ped ped)
        {
            // Peds listed in ScriptEntities are excluded, as are dead, fighting or fleeing ones.
            return ped.IsAlive && !ped.IsInCombat && !ped.IsFleeing && !ScriptEntities.Contains(ped);
        }

        public override void Update()
        {
            switch (Phase)
            {
                case 0:
                    // Skipped when the ped is already agitated, which also skips the 2-second
                    // wait.
                    if (IsAgitated == false)
                    {
                        TaskAgitatedAction(trespasser);
                        Wait(2000);
                    }
                    Phase++;
                    break;

                case 1:
                    Ped.Weapons.Select(Ped.Weapons.BestWeapon);
                    // Walks toward the trespasser with the weapon raised.
                    Function.Call(Hash.TASK_GOTO_ENTITY_AIMING, Ped, trespasser, 4f, 10f);
                    Phase++;
                    break;

                case 2:
                    // Polled every 500 ms until the player is within 6 units.
                    if (DistanceToPlayer < 6f)
                    {
                        SpeechThreaten();
                        Wait(1000);
                        Phase++;
                    }
                    Wait(500);
                    break;

                case 3:
                    if (Ped.IsAmbientSpeechPlaying == false)
                    {
                        TaskAgitatedAction(trespasser);
                        Wait(2000);
                        Phase++;
                    }
                    Wait(1000);
                    break;

                case 4:
                    Finish();
                    break;
            }
        }

        private void SpeechThreaten()
        {

            // The line depends on Trespasses. At 0 it is the trespass provocation. At 1 it is an
            // ignored shout if the trespasser isn't facing this ped within 60 degrees, and a gang
            // threat if they are. Higher counts give an insult.
            if (Trespasses == 0)
            {
                Ped.PlayAmbientSpeech("PROVOKE_TRESPASS", SpeechModifier.ForceShouted);
            }
            else if (Trespasses == 1)
            {
                var trespasserFacing = Function.Call<bool>(Hash.IS_PED_FACING_PED, trespasser, Ped, 60f);
                if (trespasserFacing == false)
                {
                    Ped.PlayAmbientSpeech("SHOUT_IGNORED", SpeechModifier.ForceShouted);
                }
                else
                {
                    Ped.PlayAmbientSpeech("SHOUT_THREATEN_GANG", SpeechModifier.ForceShouted);
                }
            }
            else
            {
                Ped.PlayAmbientSpeech("SHOUT_INSULT", SpeechModifier.ForceShouted);
            }
        }

        public override void Finish()
        {
            if (Ped.Exists() && Ped.IsInCombat == false)
            {
                ReturnToPreviousTask();
            }
            Main.ObjectPool.Remove(this);
        }
    }
}
