/*
 * Holds one gang's candidate vehicle spawn near a fixed map position. Process is called repeatedly
 * and checks once per second. While no usable spawn point is stored, it searches for a road point
 * within 10 units. Deploy then creates a combat vehicle at the stored point and heading.
 */
using BehavioursFramework;
using GTA;
using GTA.Math;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Common.Spatial;
using RespectMoneyPower.Models;

namespace RespectMoneyPower.Common.Map
{
    public class DeploymentPoint : IProcessable
    {
        private readonly Vector2 position;
        private GameTimer timer = new GameTimer();
        public Gang Gang { get; }
        public SpawnPoint SpawnPoint { get; private set; }
        public bool Deployed { get; private set; }
        /// <summary>
        /// A zero position means no road point has been found yet.
        /// </summary>
        public bool IsValid { get { return SpawnPoint.Position != Vector3.Zero; } }

        public DeploymentPoint(Vector2 position, Gang gang)
        {
            this.position = position;
            Gang = gang;
            Deployed = false;
        }

        public bool Deploy(out CombatVehicle vehicleGroup)
        {
            if (CombatVehicle.Create(Gang, SpawnPoint.Position, SpawnPoint.Heading, out vehicleGroup))
            {
                // Deployed only becomes true when the spawn succeeds; a failed Create leaves it
                // false.
                Deployed = true;
                return true;
            }

            return false;
        }

        public void Process()
        {
            if (timer.Ended)
            {
                if (!IsValid && SpawnPoint.GetRandomStreetPoint((Vector3)position, 10f, NodeType.Road, false, out SpawnPoint spawnPoint))
                {
                    SpawnPoint = spawnPoint;
                }

                timer.Wait(1000);
            }
        }

        private void AddBlip(Vector2 position)
        {
            Blip blip = World.CreateBlip((Vector3)position);
            blip.Color = Gang.BlipColor;
            Main.Blips.Add(blip);
        }
    }
}
