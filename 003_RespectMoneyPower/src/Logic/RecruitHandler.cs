/*
 * Keeps a rotating list of candidate recruits picked from living peds that use the player gang's
 * models. Refresh first drops expired candidates, then repicks when the random interval has passed
 * or the list is empty, and draws the next interval. The headshot methods register or release
 * headshots for the current candidates' peds through Main.Headshots.
 */
using GTA;
using LemonUI.Menus;
using RespectMoneyPower.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RespectMoneyPower.Logic
{

    public class RecruitHandler
    {
        private System.Random Random
        {
            get { return Main.Random; }
        }


        public List<Recruit> Recruits { get; private set; } = new List<Recruit>();
        private TimeSpan LastRefreshTime = TimeSpan.Zero;
        private TimeSpan RefreshInterval = TimeSpan.Zero; // Will be updated at the end of Refresh

        public void Refresh()
        {
            if (Recruits.Any())
            {
                RemoveExpiredRecruits();
            }

            var currentTime = Main.CurrentTime;
            // An empty list forces a repick on every call, so when no peds qualify the search
            // retries each time regardless of the interval.
            if (currentTime - LastRefreshTime > RefreshInterval || Recruits.Count == 0)
            {
                RefreshRecruits();
                LastRefreshTime = currentTime;
                SetRandomRefreshInterval();
            }
        }

        private void SetRandomRefreshInterval()
        {
            // Determine a random refresh interval: 30-90 minutes if there are recruits, otherwise 5-10 minutes
            int refreshIntervalMinutes = Recruits.Any() ? Random.Next(30, 91) : Random.Next(5, 11);
            RefreshInterval = TimeSpan.FromMinutes(refreshIntervalMinutes);
        }



        public int RemoveExpiredRecruits()
        {
            List<Recruit> recruitsToRemove = new List<Recruit>();
            int removedCount = 0;

            foreach (Recruit rec in Recruits)
            {
                // A candidate expires when it is no longer spawned, its ped is no longer usable,
                // or a crew member already has its name.
                if (!(rec.IsSpawned && Main.IsUsable(rec.Ped)) || Main.PlayerCrew.Members.Any(x => x.Name == rec.Name))
                {
                    Main.Headshots.Unregister(rec.Ped);
                    recruitsToRemove.Add(rec);
                }
            }
            foreach (var rec in recruitsToRemove)
            {
                if (Recruits.Remove(rec))
                    removedCount++;
            }

            return removedCount;
        }

        public void RefreshRecruits()
        {
            var crewPeds = Main.PlayerCrew.Peds;
            List<Ped> peds = World.GetAllPeds(Main.PlayerGang.PedModels).Where(p => !p.IsDead && !Main.ScriptEntities.Contains(p) && !crewPeds.Contains(p) && Main.IsUsable(p)).ToList();
            // Ordering by random keys shuffles the candidates.
            peds = peds.OrderBy(x => Random.Next()).ToList();
            if (peds.Any())
            {
                // The old list is cleared only when new peds exist, so with none nearby the
                // current candidates remain.
                Recruits.Clear();
                // The upper bound is exclusive: with 5 or more peds this gives 3 or 4 recruits,
                // with 4 peds exactly 3, and with 2 peds Random.Next(2, 2) gives 2.
                int amount = Random.Next(Math.Min(3, peds.Count), Math.Min(5, peds.Count));
                for (int i = 0; i < amount; i++)
                {
                    var ped = peds[Random.Next(peds.Count)];
                    Recruit rec = new Recruit(ped);
                    Recruits.Add(rec);
                    // Removing the chosen ped keeps it from being picked twice.
                    peds.Remove(ped);
                }
            }
        }

        public void RegisterHeadshots()
        {
            foreach (var ped in Recruits.Select(x => x.Ped))
            {
                Main.Headshots.GetHeadshot(ped);
            }
        }

        public void UnregisterHeadshots()
        {
            foreach (var ped in Recruits.Select(x => x.Ped))
            {
                Main.Headshots.Unregister(ped);
            }
        }


    }
}
