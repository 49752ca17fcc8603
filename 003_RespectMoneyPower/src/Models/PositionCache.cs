/*
 * Keeps a list of positions with headings for each zone name. It stores them either as a binary
 * file through BinaryFormatter or as a text file of bracketed zone headers followed by
 * "x,y,z,heading" lines. Load and LoadFromText each return an empty cache when their file is
 * absent, and either Save method overwrites its own file. PopulatePositions and
 * PopulatePositionsInLine add generated points to the in-memory lists and mark old and new points
 * with differently colored map blips. They write nothing to disk until Save or SaveToText is
 * called.
 */
namespace RespectMoneyPower.Models
{
    using GTA;
    using GTA.Math;
    using GTA.UI;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Formatters.Binary;


    [Serializable]
    public class PositionCache
    {
        private const string cacheFilePath = "scripts/RespectMoneyPower/data/positions.dat";
        private const string textFilePath = "scripts/RespectMoneyPower/data/positions.txt";

        public Dictionary<string, List<PositionData>> Positions { get; set; }

        /// <summary>
        /// Looks the zone up by zone.Name; a zone with no entry gives an empty array rather than
        /// null.
        /// </summary>
        public Vector3[] GetZonePositions(Zone zone)
        {
            if (Positions.TryGetValue(zone.Name, out List<PositionData> positions))
            {
                return positions.Select(val => val.ToVector3()).ToArray();
            }
            else
            {
                return new Vector3[0];
            }
        }

        public void Save()
        {
            var formatter = new BinaryFormatter();
            // FileMode.Create truncates any existing file, so the whole cache is rewritten on each
            // save.
            using (var stream = new FileStream(cacheFilePath, FileMode.Create))
            {
                formatter.Serialize(stream, this);
            }

            Notification.Show("Saved position data");
        }

        /// <summary>
        /// Writes each zone as a "[name]" line followed by one invariant-culture line per position,
        /// e.g. "[A]" then "1.5,-2,30,90"; LoadFromText reads the same layout back.
        /// </summary>
        public void SaveToText()
        {
            List<string> lines = new List<string>();

            foreach (var zonePositions in Positions)
            {
                lines.Add($"[{zonePositions.Key}]");
                foreach (var positionData in zonePositions.Value)
                {
                    lines.Add(FormattableString.Invariant($"{positionData.X},{positionData.Y},{positionData.Z},{positionData.Heading}"));
                }
            }

            File.WriteAllLines(textFilePath, lines);
            Notification.Show("Saved position data");
        }

        public static PositionCache Load()
        {
            if (!File.Exists(cacheFilePath))
            {
                return new PositionCache { Positions = new Dictionary<string, List<PositionData>>() };
            }

            var formatter = new BinaryFormatter();
            using (var stream = new FileStream(cacheFilePath, FileMode.Open))
            {
                return (PositionCache)formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Under "[A]", the line "1.5,-2,30,90" becomes a PositionData at (1.5, -2, 30) with
        /// heading 90 in A's list. Lines before the first header, blank lines and lines with fewer
        /// than four fields are skipped, and a malformed number makes float.Parse throw. A repeated
        /// header starts that zone's list over.
        /// </summary>
        public static PositionCache LoadFromText()
        {
            var positions = new Dictionary<string, List<PositionData>>();

            if (!File.Exists(textFilePath))
            {
                return new PositionCache { Positions = positions };
            }

            var lines = File.ReadAllLines(textFilePath);
            string currentZone = null;

            foreach (var line in lines)
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // Trim strips every leading and trailing bracket, so "[[A]]" also yields A.
                    currentZone = line.Trim('[', ']');
                    positions[currentZone] = new List<PositionData>();
                }
                else if (!string.IsNullOrWhiteSpace(line) && currentZone != null)
                {
                    var parts = line.Split(',');
                    if (parts.Length >= 4)
                    {
                        var position = new Vector3(
                            float.Parse(parts[0], CultureInfo.InvariantCulture),
                            float.Parse(parts[1], CultureInfo.InvariantCulture),
                            float.Parse(parts[2], CultureInfo.InvariantCulture)
                        );
                        var heading = float.Parse(parts[3], CultureInfo.InvariantCulture);
                        positions[currentZone].Add(new PositionData(position, heading));
                    }
                }
            }

            return new PositionCache { Positions = positions };
        }

        /// <summary>
        /// Starts from the zone's saved points, then asks the zone up to 25 times for a new spawn
        /// position given all points so far, so each pick takes the earlier ones into account.
        /// Vector3.Zero from the zone ends the loop early. New points are stored with heading 0.
        /// </summary>
        public void PopulatePositions(Zone zone)
        {
            List<Vector3> positions = new List<Vector3>();

            if (!Positions.ContainsKey(zone.Name))
            {
                Positions[zone.Name] = new List<PositionData>();
            }

            positions.AddRange(GetZonePositions(zone));
            Notification.Show($"Loaded {positions.Count} positions");
            
            foreach (var position in positions) 
            {
                CreateBlipAtVertex(position, (BlipColor)51);
            }
            const int count = 25;
            for (int i = 0; i < count; i++)
            {
                var pos = zone.GetSpawnPosition(positions);
                if (pos != Vector3.Zero)
                {
                    positions.Add(pos);
                    PositionData info = new(pos);
                    Positions[zone.Name].Add(info);
                    CreateBlipAtVertex(pos, (BlipColor)66);
                }
                else
                {
                    Notification.Show("No more possible positions");
                    break;
                }
            }

            Notification.Show($"Updated to {positions.Count} positions");
        }


        /// <summary>
        /// Deletes earlier "Vertex" blips, then asks the zone for up to 25 points spaced 10 apart
        /// along a line from the player's position and heading. It passes the existing points along
        /// and stores each new point with heading 0.
        /// </summary>
        public void PopulatePositionsInLine(Zone zone)
        {
            foreach (var blip in Main.Blips)
            {
                if(blip.Name == "Vertex")
                    blip.Delete();
            }

            List<Vector3> positions = new List<Vector3>();

            if (!Positions.ContainsKey(zone.Name))
            {
                Positions[zone.Name] = new List<PositionData>();
            }

            positions.AddRange(GetZonePositions(zone));
            Notification.Show($"Loaded {positions.Count} positions");

            foreach (var position in positions)
            {
                CreateBlipAtVertex(position, (BlipColor)51);
            }

            const int count = 25;
            const float interval = 10f;
            Vector3 startPosition = Game.Player.Character.Position;
            float startHeading = Game.Player.Character.Heading;

            var newPositions = zone.GenerateLineOfPositions(startPosition, startHeading, count, interval, positions);
            foreach (var pos in newPositions)
            {
                positions.Add(pos);
                PositionData info = new(pos);
                Positions[zone.Name].Add(info);
                CreateBlipAtVertex(pos, (BlipColor)66);
            }

            Notification.Show($"Updated to {positions.Count} positions");
        }

        /// <summary>
        /// Deletes every blip in Main.Blips, including member blips added by Member.AddBlip, marks
        /// the zone polygon's vertices in white and then runs PopulatePositions. The name must
        /// resolve to a zone, because its Area is read directly.
        /// </summary>
        public void TestPolygon(string zoneName)
        {
            Zone zone = Main.FindZoneByName(zoneName);
            PolygonArea area = zone.Area;

            foreach (var blip in Main.Blips)
            {
                blip.Delete();
            }

            foreach (Vector2 vertex in area.Vertices)
            {
                CreateBlipAtVertex(vertex, BlipColor.White);
            }

            PopulatePositions(zone);
        }

        /// <summary>
        /// Places the blip at the point's X and Y with height zero and names it "Vertex", the name
        /// PopulatePositionsInLine deletes by; each blip also goes into Main.Blips.
        /// </summary>
        private void CreateBlipAtVertex(Vector2 vertex, BlipColor blipColor)
        {
            float groundZ = 0f;
            var blip = World.CreateBlip(new Vector3(vertex.X, vertex.Y, groundZ));
            blip.Color = blipColor;
            blip.Scale = 0.65f;
            blip.Name = "Vertex";
            Main.Blips.Add(blip);
        }
    }
}
