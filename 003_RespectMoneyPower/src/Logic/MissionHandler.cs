/*
 * Turns ordinary peds into mission givers. TryMission requires a player gang, fewer than
 * MAX_MISSIONS missions, a ped that is neither a script entity nor already used, and a passing
 * Main.Probability roll; AddMission then picks a type and builds it. Update ticks every mission,
 * drops completed ones and forgets peds that no longer exist. Missions and missionPeds are static,
 * so all instances share them.
 */
using GTA;
using GTA.Native;
using RespectMoneyPower.Missions;
using RespectMoneyPower.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RespectMoneyPower.Logic
{
    public class MissionHandler
    {
        public static Missions.Mission[] ActiveMissions
        {
            get
            {
                return Missions.Where(m => m.Started).ToArray();
            }
        }

        public static List<Mission> Missions = new List<Mission>();
        private static HashSet<Ped> missionPeds = new HashSet<Ped>();
        const int MAX_MISSIONS = 3;

        const int MISSION_CHANCE = 10;

        public static bool CanSpawnMissions = Missions.Count < MAX_MISSIONS;
        private static Dictionary<MissionType, int> MissionWeights = new Dictionary<MissionType, int>()
        {
            {MissionType.Shootout, 25},
            {MissionType.Hustle, 25},
            {MissionType.Hit, 25},
            {MissionType.Robbery, 25},
        };

        public bool TryMission(Ped ped)
        {
            if (Main.PlayerGang != null
                && Missions.Count < MAX_MISSIONS
                && !Main.ScriptEntities.Contains(ped)
                && !missionPeds.Contains(ped)
                && Main.Probability(MISSION_CHANCE))
            {
                AddMission(ped);
                return true;
            }
            return false;
        }

        public void AddMission(Ped ped)
        {
            List<(MissionType type, int weight)> weightedMissions = new List<(MissionType type, int weight)>();


            // Loops over the dictionary's four entries by index and casts each index to
            // MissionType, so the keys must be the enum values 0 to 3 or the lookup throws
            // KeyNotFoundException. Each included type draws a weight in [0, 25).
            for (int i = 0; i < MissionWeights.Count; i++)
            {
                // iterate through each mission type index, always include the first one
                if (i == 0 || i > 0 && Main.Gangs.Where(x => x != Main.PlayerGang && x.Turves.Any()).Any()) // only include others if enemy turves exist - note if lists are empty, Any returns false
                {
                    MissionType mission = (MissionType)i;
                    int weight = Main.Random.Next(MissionWeights[mission]);
                    weightedMissions.Add((mission, weight));
                }
            }

            MissionType type = MissionType.Hustle;
            // The highest draw wins, and OrderByDescending is stable, so a tie goes to the lower
            // index: draws of 12, 20 and 20 pick the second type.
            if (weightedMissions.Any())
                type = weightedMissions.OrderByDescending(val => val.weight).First().type;


            Mission newMission = null;
            switch (type)
            {
                case MissionType.Hustle:
                    newMission = new Hustle(ped);
                    break;
                case MissionType.Robbery:
                    newMission = Robbery.TryCreate(ped);
                    break;
                case MissionType.Hit:
                    newMission = Hit.TryCreate(ped);
                    break;
                case MissionType.Shootout:
                    newMission = Shootout.TryCreate(ped);
                    break;
            }

            // Robbery, Hit and Shootout creation can return null; then nothing is recorded, and
            // the ped can be offered again by a later TryMission.
            if (newMission != null)
            {
                Missions.Add(newMission);
                missionPeds.Add(ped);
            }

        }

        public void Update()
        {
            foreach (var mission in Missions)
            {
                mission.Update();
            }
            // Removal runs after the loop because changing the list inside foreach would throw. A
            // ped stays in missionPeds, and so stays blocked from new missions, until it no longer
            // exists.
            Missions.RemoveAll(m => m.Completed);
            missionPeds.RemoveWhere(p => !p.Exists());
        }

    }


}
