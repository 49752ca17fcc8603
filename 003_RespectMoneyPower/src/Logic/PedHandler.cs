/*
 * Takes ambient gang peds under the mod's control: every configured interval it scans for peds
 * with gang models and, for each new one, registers it with its gang, sets its relationship group
 * and ties it to a turf. activePeds remembers handled peds so later scans skip them, and entries
 * for peds that no longer exist are dropped after each scan. Turf choice prefers a turf of the
 * ped's own gang that contains it. Next comes an enemy turf that contains an on-foot ped, which
 * also hands the ped to a ReplacedPed behaviour; otherwise the gang's closest turf is used.
 */
using BehavioursFramework;
using GTA;
using RespectMoneyPower.Models;
using System.Collections.Generic;
using System.Linq;

namespace RespectMoneyPower.Logic
{
    public class PedHandler : IProcessable
    {
        /// <summary>
        /// Static, so the handled set and the ped-to-turf map are shared by every PedHandler
        /// instance.
        /// </summary>
        private static readonly HashSet<Ped> activePeds = new HashSet<Ped>();
        public static readonly Dictionary<Ped, Turf> PedTurfMapping = new Dictionary<Ped, Turf>();
        private readonly GameTimer timer;
        private readonly int checkInterval;

        public PedHandler()
        {
            // Read from the CONFIG section with 1000 ms as the fallback; used both for the first
            // delay and between scans.
            checkInterval = Main.Configuration.GetValue("CONFIG", "PedCheckInterval", 1000);
            timer = new GameTimer(checkInterval);
        }

        public void Process()
        {
            if (timer.Ended)
            {
                UpdatePeds();
                timer.Wait(checkInterval);
            }
        }

        private void UpdatePeds()
        {
            var peds = World.GetAllPeds(Main.GangPedModelArray);

            foreach (var ped in peds)
            {
                if (IsPedValid(ped))
                {
                    var pedGang = Main.GetPedGang(ped);
                    Gang.PedGangMapping[pedGang].Add(ped);
                    ped.RelationshipGroup = pedGang.RelationshipGroup;
                    ped.SetConfigFlag((PedConfigFlagToggles)140, false);

                    Turf turf = AssignTurfToPed(ped, pedGang);
                    if (turf != null)
                    {
                        PedTurfMapping[ped] = turf; // Stocker la relation Ped -> Turf
                    }

                    activePeds.Add(ped);
                }
            }

            CleanupInactivePeds();
        }
        /// <summary>
        /// A ped qualifies only if it exists, is alive, is not persistent, is not a script-owned
        /// entity and has not been handled before.
        /// </summary>
        private bool IsPedValid(Ped ped) => ped != null && ped.Exists() && !ped.IsDead && !ped.IsPersistent && !Main.ScriptEntities.Contains(ped) && !activePeds.Contains(ped);
        private void CleanupInactivePeds() => activePeds.RemoveWhere(ped => ped == null || !ped.Exists());
        public static Turf AssignTurfToPed(Ped ped, Gang gang)
        {
            var turf = FindTurfForPed(ped, gang);
            if (turf != null)
            {
                PedTurfMapping[ped] = turf; // Stocker la relation supplémentaire
                return turf;
            }

            return null;
        }
        private static Turf FindTurfForPed(Ped ped, Gang gang)
        {
            var turf = FindDirectTurf(ped, gang);
            if (turf != null)
                return turf;

            // Peds in vehicles skip the enemy-turf check and fall through to the gang's closest
            // turf.
            if (!ped.IsInVehicle())
            {
                var enemyTurf = FindEnemyTurf(ped, gang);
                if (enemyTurf != null)
                {
                    ReplacePedGang(ped, enemyTurf);
                    return enemyTurf;
                }
            }

            // Sinon, chercher le turf le plus proche
            return FindClosestTurf(ped, gang);
        }

        private static Turf FindDirectTurf(Ped ped, Gang gang)
        {
            return gang.Turves.FirstOrDefault(turf => turf.Area.Contains(ped.Position));
        }

        private static Turf FindEnemyTurf(Ped ped, Gang gang)
        {
            return Main.Turves.Where(t => t.Gang != gang).FirstOrDefault(turf => turf.Area.Contains(ped.Position));
        }

        /// <summary>
        /// Returns null when the gang owns no turves; on ties the earlier turf is kept, since only
        /// a strictly smaller distance replaces it.
        /// </summary>
        private static Turf FindClosestTurf(Ped ped, Gang gang)
        {
            float minDistance = float.MaxValue;
            Turf closestTurf = null;

            foreach (var turf in gang.Turves)
            {
                float distance = turf.Area.GetClosestDistanceToPoint(ped.Position);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closestTurf = turf;
                }
            }

            return closestTurf;
        }

        private static void ReplacePedGang(Ped ped, Turf newTurf)
        {
            var behaviour = new Models.ReplacedPed(ped, newTurf);
            Main.ObjectPool.Add(behaviour);
            PedTurfMapping[ped] = newTurf; // Mise à jour du mapping si transfert
        }
    }
}
