/*
 * Watches one rival gang's peds for the player. A ped that is not script-owned or already alerted
 * is alerted when it is within 25 units and has a clear line of sight to the player, and the
 * player's position is then recorded in Intel. Alerting a ped also marks every ped within 25 units
 * of it, so the group reacts once. When the gang's attitude is below -10 and the action timer is
 * idle, the spotter uses a phone and TakeAction starts a drive-by or a robbery. The timer is then
 * held for that action's delay.
 */
using BehavioursFramework;
using GTA;
using RespectMoneyPower.Events;
using RespectMoneyPower.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RespectMoneyPower.Models
{
    public class Dispatch
    {

        private readonly Gang gang;
        private static Ped Player { get { return Game.Player.Character; } }
        public HashSet<Ped> AlertedPeds = new HashSet<Ped>();
        public Dictionary<Ped, Intel> Intel = new Dictionary<Ped, Intel>();

        private float AlertnessRange = 25f;
        private readonly GameTimer actionTimer = new GameTimer();
      
        /// <summary>
        /// Passed to actionTimer.Wait after each action; a drive-by blocks further actions twice as
        /// long as a robbery does.
        /// </summary>
        private static readonly Dictionary<DispatchType, int> dispatchDelays = new Dictionary<DispatchType, int>()
    {
        { DispatchType.DriveBy, 600000 }, // Drive-by delay
        { DispatchType.Robbery, 300000 }, // Robbery delay
    };

        public Dispatch(Gang gang)
        {
            this.gang = gang;
        }

        public void Update(HashSet<Ped> peds)
        {
            foreach (var ped in peds)
            {
                // Script-owned entities and peds already alerted are skipped.
                if (Main.ScriptEntities.Contains(ped) || AlertedPeds.Contains(ped))
                    continue;

                // Check if the ped is in alert range and has a clear line of sight to the player
                if (World.GetDistance(ped.Position, Player.Position) < AlertnessRange && GTA.Native.Function.Call<bool>(GTA.Native.Hash.HAS_ENTITY_CLEAR_LOS_TO_ENTITY_IN_FRONT, ped, Player))
                {

                    Alert(ped, peds);
                    UpdatePlayerIntel();
                }
            }
            // Peds that no longer exist are pruned so the set does not hold stale handles.
            AlertedPeds.RemoveWhere(p => p == null || !p.Exists());
        }


        private void Alert(Ped alertedPed, HashSet<Ped> otherPeds)
        {
            AlertedPeds.Add(alertedPed);

            float attitude = gang.PlayerRelationship.Attitude;
            if (!actionTimer.IsWaiting  && attitude < -10f)
            {
                alertedPed.Task.UseMobilePhone();
                TakeAction(gang.PlayerRelationship.Attitude);
            }

            IEnumerable<Ped> closestPeds = otherPeds.Where(p => p.Position.DistanceTo(alertedPed.Position) < AlertnessRange);
            foreach (Ped p in closestPeds)
            {
                AlertedPeds.Add(p);
            }
        }


        public void TakeAction(float attitude)
        {
            // Get a random value between 0 and 1
            double randomPercentage = Main.Random.NextDouble();

            // Use Math.Abs to get the positive value of the attitude
            int impact = (int)Math.Abs(attitude);

            // Impact grows with hostility, so attitude -35.7 gives 35, which is passed to
            // Main.Probability to choose a drive-by over a robbery.
            if (Main.Probability(impact))
            {

                DriveBy.Start(Player, Main.PlayerGang, gang);
                actionTimer.Wait(dispatchDelays[DispatchType.DriveBy]);
                if (Main.Probability(50))
                {
                    SendDeathThreat();
                }
            }
            else
            {
                Robbery.Start(gang, Player);
                actionTimer.Wait(dispatchDelays[DispatchType.Robbery]);
            }

            SendDeathThreat();
        }

        private void UpdatePlayerIntel()
        {
            // The player's Intel entry is created on the first sighting, then overwritten with the
            // current position and in-game date on each sighting.
            if(!Intel.ContainsKey(Player))
            {
                Intel.Add(Player, new Intel(Player));
            }

            Intel[Player].Update(Player.Position);
        }

        public void SendDeathThreat()
        {
            var message = Main.GenerateDialogue("Threat", gang.Ethnicity);
            // The last argument is a random value from 1000 to 2999, since Random.Next excludes
            // its upper bound. The note is queued in ObjectPool.
            var note = new DelayedNotification(string.Empty, "~r~~bold~Message~bold~~w~", "Unknown", message, Main.Random.Next(1000, 3000));
            Main.ObjectPool.Add(note);
        }
    }

}
