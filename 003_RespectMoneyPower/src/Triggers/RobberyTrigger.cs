/*
 * Lets the player rob nearby peds. Each Process call checks that the player is armed, on foot and
 * aiming at a suitable ped, then draws a Rob prompt; pressing the context control starts a Robbery
 * behaviour. Robbed peds go into a shared set so they cannot be targeted again, and IgnorePeds
 * lets other code exclude peds in advance.
 */
using System;
using BehavioursFramework;
using GTA;
using GTA.Native;
using LemonUI.Scaleform;
using RespectMoneyPower.Behaviours;
using System.Collections.Generic;
using System.Linq;
using RespectMoneyPower.Events;
using static GTA.Native.Hash;

namespace RespectMoneyPower.Triggers
{
    public class RobberyTrigger : IProcessable
    {
        /// <summary>
        /// Shared by all instances; null or dead entries are pruned each time a robbery starts.
        /// </summary>
        public static readonly HashSet<Ped> RobbedPeds = new HashSet<Ped>();
        private readonly InstructionalButtons buttons = new InstructionalButtons(new InstructionalButton("Rob", Control.Context));

        public RobberyTrigger()
        {
            buttons.Update();
            buttons.Visible = true;
        }

        public void Process()
        {
            Ped robber = Game.Player.Character;
            if (IsArmed(robber) && !robber.IsInVehicle())
            {
                if (Game.Player.TargetedEntity is Ped targetPed && IsTargetPedValid(targetPed))
                {
                    PromptRobbery(targetPed);
                }
            }
        }

        /// <summary>
        /// A ped qualifies only if it is not yet robbed, alive, idle, on foot and within 10 m, is
        /// neither one excluded model nor a police model, and is not in the player's group.
        /// </summary>
        private bool IsTargetPedValid(Ped ped)
        {
            return !RobbedPeds.Contains(ped) &&
                   ped != null &&
                   ped.IsAlive &&
                   ped.IsIdle &&
                   ped.Model != new Model(416176080) &&
                   !Main.PoliceModels.Contains(ped.Model) &&
                   !ped.IsInVehicle() &&
                   ped.Position.DistanceTo(Game.Player.Character.Position) < 10  &&
                   ped.RelationshipGroup != Game.Player.Character.RelationshipGroup;
        }

        private bool IsArmed(Ped ped)
        {
            return Function.Call<bool>(IS_PED_ARMED, ped, 4);
        }

        /// <summary>
        /// The player is the only accomplice and the target the only victim; adding the target to
        /// RobbedPeds stops the prompt from showing for it again.
        /// </summary>
        private void InitiateRobbery(Ped target)
        {
            List<Ped> accomplices = new List<Ped> {Game.Player.Character};
            List<Ped> victims = new List<Ped> {target};
            Behaviours.Robbery robbery = new Behaviours.Robbery(accomplices, victims, null);
            RobbedPeds.Add(target);
            RobbedPeds.RemoveWhere(p => p == null || p.IsDead);
            Main.ObjectPool.Add(robbery);
            Ped franklin = Game.Player.Character;
            // A holdup line is spoken only when playing as Franklin, cutting off any speech
            // already playing.
            if (franklin.Model == PedHash.Franklin)
            {
                if (franklin.IsAmbientSpeechPlaying)
                {
                    franklin.StopCurrentPlayingAmbientSpeech();
                }
                franklin.PlayAmbientSpeech("SHOP_HOLDUP", "FRANKLIN_ANGRY", SpeechModifier.Force);
            }
        }

        private void PromptRobbery(Ped target)
        {
            buttons.Draw();
            // The control reads as pressed on every call while held, but after the first call
            // RobbedPeds already excludes the target.
            if (Game.IsControlPressed(Control.Context)) 
            {
                InitiateRobbery(target);
            }
        }

        public static void IgnorePeds(List<Ped> peds)
        {
            foreach (Ped p in peds)
            {
                RobbedPeds.Add(p);
            }
        }
    }
}
