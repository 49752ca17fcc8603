using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Math;
using BehavioursFramework;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Behaviours.States;
using RespectMoneyPower.Common.Map;
using RespectMoneyPower.Models;

namespace RespectMoneyPower.Common
{
    /// <summary>
    /// Spawns walking gang groups near the player and tracks every group it or others register in
    /// ActiveGangGroups, which is shared static state read by the rival lookups below.
    /// </summary>
    public class GangSpawner : IProcessable
    {
        // Spawning System
        private const float detectionRadius = 150f;
        private const float spawnRadius = 100f;
        private const float cleanupRadius = 200f;
        private const float gangDensityPercentage= 0.05f;
        private readonly Random random = new Random();
        
        private const float MinDistanceBetweenGroups = 50f; // Adjust as per your requirements
        private readonly GameTimer timer = new();

        // Manage Spawned Gang Groups
        public static readonly List<GangGroup> ActiveGangGroups = new();
        
        // Define a list of active zones for spawning (villages and suburbs)
        private static string[] zoneWhitelist = new string[]
        {
            // X Factor Gang dense zones
            "CHAMH", "DAVIS", "RANCHO", "STRAW", "SKID", "TEXTI", "PBOX", "KOREAT",

           
            // Families Gang dense zones
            "VCANA", "DELPE", "RICHM", "MORN", "ROCKF", "BURTON", "HAWICK", "ALTA", "WVINE", "DTVINE",
            "EAST_V", "MIRR", "EBURO", "LMESA", "CHU",

            // Shared dense zones
            "HARMO", "SANDY", "PALETO",
        };

        
        /// <summary>
        /// Cleanup runs before the density check so finished groups no longer count toward the
        /// active total.
        /// </summary>
        public void Process()
        {
            CleanupInactiveGroups();
            
            // Spawn new gang groups if ready to do so
            if (timer.Ended && ShouldSpawnGang())
            {
                // At most one group is attempted per 500 ms window; a rejected spawn point still
                // consumes the wait.
                SpawnGangGroup();
                // Wait a little bit before spawning another group
                timer.Wait(500);
            }
        }
      
        // Handle Spawning and Despawning Logic
        private bool ShouldSpawnGang()
        {
            // Get all ped objects
            var allPeds = World.GetAllPeds();

            // Iterate through the array and count how many are not in the gangPedsList
            var nonGangPeds = allPeds.Where(p => !IsGangPed(p) && p.IsAlive && !p.IsPlayer).ToList();
            // Gang peds, dead peds and the player are excluded, so the density base is only living
            // civilians.
            var nonGangPedCount = nonGangPeds.Count;

            var playerPosition = Game.Player.Character.Position;
            var proximityMultiplier = CalculateProximityMultiplier(playerPosition);
            // A multiplier of zero means the nearest sampled turf is 2000 units or more away,
            // which disables spawning entirely.
            if (proximityMultiplier <= 0) return false; // No turf nearby, skip spawning

            // Adjust thresholds dynamically
            var baseDensityPercentage = gangDensityPercentage;
            var gangDensityThreshold = baseDensityPercentage * proximityMultiplier;

            // Example: 120 civilians, base 0.05 and multiplier 0.5 give 120 * 0.025 = 3 gang
            // members allowed; the cast truncates, so fewer than 20 civilians at full multiplier
            // allows none.
            var dynamicGangCount = (int)(nonGangPedCount * gangDensityThreshold);
            // Counts members, not groups, so one large group can fill the whole quota.
            var activeGangCount = ActiveGangGroups.Sum(group => group.Count);

            // Return false if gang count exceeds calculated threshold, otherwise true
            return activeGangCount < dynamicGangCount;
        }

        /// <summary>
        /// Only walking groups are spawned here; SpawnVehicleGroup is not called from this class.
        /// </summary>
        private void SpawnGangGroup()
        {
            SpawnPedestrianGroup();
        }

        private void SpawnVehicleGroup()
        {
            // Get player position and calculate weights for gang selection
            var playerPosition = Game.Player.Character.Position;
            // This can be null when no gang has a sampled turf point within 2000 units.
            var selectedGang = SelectGangForSpawn(playerPosition);
            // Get spawn point (street only)
            if (!SpawnPoint.GetRandomStreetPoint(playerPosition, spawnRadius, NodeType.Road, false, out var spawnPoint))
                return;
           
            // Group is too close to another group
            if (ActiveGangGroups.Any(group => group.GetLeaderPed() != null && group.GetLeaderPed().Position.DistanceTo(spawnPoint.Position) < MinDistanceBetweenGroups))
                return;
            
            // Attempt to create a vehicle group
            if (VehicleGroup.CreateVehicleGroup(selectedGang, spawnPoint.Position, spawnPoint.Heading, out var createdVehicle, out var createdMembers))
            {
                // The group is put into the cruise state before it is registered, so it is never
                // processed without a state.
                var newGangGroup = new VehicleGroup(selectedGang, createdVehicle, createdMembers);
                newGangGroup.ChangeState(new CruiseState(newGangGroup));
                ActiveGangGroups.Add(newGangGroup);
                
                Main.ObjectPool.Add(newGangGroup);
            }
        }
        /// <summary>
        /// Rejects, in order, points outside the whitelisted zones, points within
        /// MinDistanceBetweenGroups of an existing leader, and points inside another gang's turf.
        /// </summary>
        private void SpawnPedestrianGroup()
        {
            // Get player position and calculate weights for gang selection
            var playerPosition = Game.Player.Character.Position;
            var selectedGang = SelectGangForSpawn(playerPosition);
            // Get spawn point (street only)
            if (!SpawnPoint.GetRandomStreetPoint(playerPosition, spawnRadius, NodeType.Road, true, out var spawnPoint))
                return;
            
            // Check if position is in the zone whitelist
            var spawnZone = World.GetZoneDisplayName(spawnPoint.Position);
            // Zone codes are compared exactly and case-sensitively against the whitelist.
            if (!zoneWhitelist.Contains(spawnZone)) return;
            
            // Group is too close to another group
            if (ActiveGangGroups.Any(group => group.GetLeaderPed() != null && group.GetLeaderPed().Position.DistanceTo(spawnPoint.Position) < MinDistanceBetweenGroups))
                return;

            // Turfs of the selected gang are left out, so a gang may spawn inside its own turf but
            // never inside a rival's.
            var turfList = Main.Gangs.Where(gang => gang != selectedGang && gang.Turves.Any()).SelectMany(g => g.Turves).ToList();
            if (turfList.Any(turf => turf.Area.Contains((Vector2)spawnPoint.Position))) return;

            if (GangGroup.Create(selectedGang, spawnPoint.Position, out var createdGangGroup))
            {
                // The wandering state is set before the group is registered so it has a behaviour
                // on its first processed tick.
                createdGangGroup.SetWanderingState();
                ActiveGangGroups.Add(createdGangGroup);
                Main.ObjectPool.Add(createdGangGroup);
            }
        }

        private void CleanupInactiveGroups()
        {
            // Iterates backwards so that RemoveAt does not shift elements that have not been
            // visited yet.
            for (var i = ActiveGangGroups.Count - 1; i >= 0; i--)
            {
                var group = ActiveGangGroups[i];
                if (group.IsFinished)
                {
                    ActiveGangGroups.RemoveAt(i);
                }
            }
        }
        private bool IsGangPed(Ped ped)
        {
            return Main.IsGangPed(ped);
        }
        
        private Gang SelectGangForSpawn(Vector3 playerPosition)
        {
            // Calculate weights for all gangs
            var weightedGangs = Main.Gangs
                .Where(gang => gang.Turves.Any(turf => turf.Area.GetRandomPoint().DistanceTo((Vector2)playerPosition) <= 2000))
                .Select(gang => new { Gang = gang, Weight = Math.Max(CalculateGangWeight(gang, playerPosition), 0.01) })
                .OrderByDescending(wg => wg.Weight)
                .ToList();

            // This filter and the weights both use a random point inside each turf, so the set of
            // candidate gangs can change from call to call.
            if (!weightedGangs.Any()) return null;

            var totalWeight = weightedGangs.Sum(wg => wg.Weight);
            if (totalWeight <= 0) return null;

            // Select a gang based on weighted random selection
            double cumulativeWeight = 0;
            // The lambda accumulates into cumulativeWeight, so ToList must run exactly once and in
            // list order for the running totals to be correct.
            var cumulativeWeightedGangs = weightedGangs.Select(wg =>
                new { wg.Gang, CumulativeWeight = (cumulativeWeight += wg.Weight) }).ToList();

            // Example: weights 3 and 1 give cumulative values 3 and 4; a roll below 3 picks the
            // first gang (75%), otherwise the second.
            var randomValue = random.NextDouble() * totalWeight;
            foreach (var wg in cumulativeWeightedGangs)
            {
                if (randomValue < wg.CumulativeWeight)
                    return wg.Gang;
            }

            // Fallback in case of rounding issues
            return null;
        }

        /// <summary>
        /// Example: two turfs sampled at 99 and 199 units give 0.01 + 0.005 = 0.015; with 20
        /// members, 0.015 * 2 = 0.03. A gang with no turfs or no members scores 0, and the caller
        /// raises that to 0.01.
        /// </summary>
        private double CalculateGangWeight(Gang gang, Vector3 playerPosition)
        {
            // Calculate proximity weight based on numTurfs near the player
            var proximityWeight =gang.Turves.Sum(turf =>
            {
                var randomPoint = turf.Area.GetRandomPoint();
                var distance = playerPosition.DistanceTo(randomPoint);
                // Closer turfs contribute more weight
                return 1.0 / (distance + 1.0);
            });

            // Weight based on gang size
            var sizeWeight = gang.TotalMembers / 10.0;
            return proximityWeight * sizeWeight;
        }
        
        private double CalculateProximityMultiplier(Vector3 position)
        {
            // Get all tunfs from all gangs
            var allTurfs = Main.Gangs.SelectMany(gang => gang.Turves).ToList();
            // With no turfs at all the multiplier is zero, which blocks spawning.
            if (!allTurfs.Any()) return 0;

            // Calculate the closest distance to any turf
            var minDistance = allTurfs.Min(turf => turf.Area.GetRandomPoint().DistanceTo((Vector2)position));

            // Calculate multiplier based on distance
            // Close to turfs: higher multiplier, Far from turfs: lower multiplier
            const float maxDistance = 2000.0f;
            // Example: a nearest sampled turf at 1250 units gives 1 - 750/1500 = 0.5.
            const float minDistanceForFullMultiplier = 500.0f;

            if (minDistance <= minDistanceForFullMultiplier)
                return 1.0; // Max multiplier within close range
            if (minDistance >= maxDistance)
                return 0.0; // No multiplier beyond spawn radius

            // Linearly interpolate between max (1.0) and min (0.0) for intermediate distances
            return 1.0 - (minDistance - minDistanceForFullMultiplier) / (maxDistance - minDistanceForFullMultiplier);
        }
        
        // Helper methods for retrieval
        public static List<GangGroup> GetRivalGangGroups(Gang gang)
        {
            return ActiveGangGroups.Where(group => group.Gang != gang).ToList();
        }

        // return GangGroup& out
        public static bool GetClosestRivalGroup(GangGroup gangGroup, float proximity, out GangGroup closestGroup)
        {
            closestGroup = null;
            var closestDistance = float.MaxValue;

            foreach (var potentialRival in ActiveGangGroups)
            {
                // Same-gang groups, the group itself among them, are never rivals.
                if (potentialRival.Gang == gangGroup.Gang)
                    continue;

                var rivalLeaderPed = potentialRival.GetLeaderPed();
                var gangLeaderPed = gangGroup.GetLeaderPed();
                if (rivalLeaderPed == null || gangLeaderPed == null)
                    continue;

                var distance = rivalLeaderPed.Position.DistanceTo(gangGroup.GetLeaderPed().Position);
                // The negated comparisons also reject NaN distances.
                if (!(distance < proximity)) continue;
                if (!(distance < closestDistance)) continue;
                closestDistance = distance;
                closestGroup = potentialRival;
            }

            return closestGroup != null;
        }
        
    }
}
