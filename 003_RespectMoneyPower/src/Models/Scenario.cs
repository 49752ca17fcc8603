using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BehavioursFramework;
using GTA;
using GTA.Math;
using System.Xml.Linq;

namespace RespectMoneyPower.Models
{
    /// <summary>
    /// An idle gang gathering that spawns its peds only once the player comes within 200 units and
    /// reads its layout from the scenarios XML.
    /// </summary>
    public class Scenario : IProcessable
    {
        private readonly Gang gang;
        private string scenarioName;
        public Vector3 Position { get;private set; }

        public bool AllPedsDead
        {
            get{ return Peds.All(p => p.IsDead); }
        }

        public readonly List<Ped> Peds = new List<Ped>();
        private GameTimer timer = new GameTimer();

        public bool IsSetup { get; private set; } = false;

        private static readonly string xmlPath = @"scripts/RespectMoneyPower/scenarios.xml";

        public Scenario(string name, Vector3 position, Gang gang)
        {
            this.gang = gang;
            Position = position;
            scenarioName = name;

        }

        /// <summary>
        /// First throws if no Scenario node has this name; missing PedCount values count as 0,
        /// giving an empty scene.
        /// </summary>
        public void SetupScenario()
        {
            // Load the scenario data from the XML file
            XDocument xmlData = XDocument.Load(xmlPath);

            // Get the scenario node with the given name
            XElement scenarioNode = xmlData.Descendants("Scenario").First(e => e.Attribute("Name").Value == scenarioName);

            // Get the min and max ped count from the scenario node
            int minPedCount = int.Parse(scenarioNode.Element("PedCount")?.Element("Min")?.Value ?? "0");
            // Max is inclusive, hence the +1 passed to Random.Next below.
            int maxPedCount = int.Parse(scenarioNode.Element("PedCount")?.Element("Max")?.Value ?? "0");

            // Get the actions from the scenario node
            var actions = scenarioNode.Element("Actions")?.Elements("Action").Select(a => a.Value).ToList() ?? new List<string>();

            // Each Action element names an engine scenario; one is picked per ped, so the Actions
            // list must not be empty when any ped spawns.
            Random random = new Random();
            int pedCount = random.Next(minPedCount, maxPedCount + 1);

            // Calculate positions in a circle around the central position
            List<Vector3> spawnPositions = CalculateSpawnPositions(Position, pedCount, 0.75f, random);

            for (int i = 0; i < pedCount; i++)
            {
                Ped ped = SpawnPed(spawnPositions[i], Position); // Pass the central position for orientation
                ped.Task.StartScenarioInPlace(actions[random.Next(actions.Count)], 0, false); // Use a boolean for onlyInRadius
            }

            IsSetup = true;
            
        }

        /// <summary>
        /// Places peds evenly round a circle with jitter of up to half a step; with 4 peds the
        /// steps are 90 degrees, so the second ped lands between 90 and 135.
        /// </summary>
        private List<Vector3> CalculateSpawnPositions(Vector3 center, int count, float radius, Random random)
        {
            List<Vector3> positions = new List<Vector3>();
            double angleStep = 360.0 / count;

            for (int i = 0; i < count; i++)
            {
                // Compute angle with some randomness within its step
                double angle = angleStep * i + (random.NextDouble() * angleStep / 2);  // Random offset within bounds
                double angleInRadians = angle * (Math.PI / 180.0);  // Convert angle to radians

                // Calculate position offset from center
                float x = center.X + radius * (float)Math.Cos(angleInRadians);
                float y = center.Y + radius * (float)Math.Sin(angleInRadians);

                // Add the position to the list
                positions.Add(new Vector3(x, y, center.Z));
            }

            return positions;
        }

        private Ped SpawnPed(Vector3 spawnPos, Vector3 lookAtPosition)
        {
            // Set Z-coordinate to the ground level for realistic ped spawning
            if (World.GetGroundHeight(spawnPos, out float groundZ))
                spawnPos.Z = groundZ;

            // Create the ped
            Ped ped = null;
            // Retries and yields to the game each frame until creation succeeds, so this call can
            // block the script for several frames.
            while(ped == null)
            {
                ped = World.CreatePed(gang.RandomModel, spawnPos);
                Script.Yield();
            }

            if (ped != null)
            {
                // Calculate the heading to face the calculated look-at position
                float heading = GTA.Native.Function.Call<float>(GTA.Native.Hash.GET_HEADING_FROM_VECTOR_2D, lookAtPosition.X - spawnPos.X, lookAtPosition.Y - spawnPos.Y);
                ped.Heading = heading;

                gang.ConfigurePed(ped);

                Peds.Add(ped);
                return ped;
            }


            return ped;
        }

        public void Process()
        {
            // Setup is attempted at most once a second and only until the scene is built.
            if (timer.IsWaiting && !IsSetup)
            {
                if (World.GetDistance(Game.Player.Character.Position, Position) <= 200f)
                {
                    SetupScenario();
                }
            }

            timer.Wait(1000);
        }

        /// <summary>
        /// Releases the peds to the game instead of deleting them, so they can linger until the
        /// engine despawns them.
        /// </summary>
        public void Clear()
        {
            if(IsSetup)
            {
                foreach (Ped ped in Peds)
                {
                    ped.MarkAsNoLongerNeeded();
                }
            }
        }
    }
}
