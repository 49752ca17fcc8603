/*
 * Maps zone display names to a police call chance read from a JSON file; GetPoliceCallChance looks
 * up the zone at a world position, casts the matched value to int, and returns 0 for any zone not
 * listed.
 */
using System.Collections.Generic;
using System.IO;
using GTA.Math;
using Newtonsoft.Json;
using GTA;

public class PoliceCallProbability
{
    public Dictionary<string, PoliceCallChance> Zones { get; set; }

    public static PoliceCallProbability LoadFromJson(string jsonFilePath)
    {
        string json = File.ReadAllText(jsonFilePath);
        return JsonConvert.DeserializeObject<PoliceCallProbability>(json);
    }

    public int GetPoliceCallChance(Vector3 position)
    {
        string zoneDisplayName = World.GetZoneDisplayName(position);

        if (Zones.TryGetValue(zoneDisplayName, out var policeCallChance))
        {
            return (int)policeCallChance;
        }
        return 0;
    }
}
