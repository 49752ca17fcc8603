using System;
using GTA;
using GTA.Math;
using BehavioursFramework;

namespace RespectMoneyPower.Models
{
    /// <summary>
    /// A ped that is spawned near the player and despawned when far away, keeping its data in between.
    /// </summary>
    public class PersistentPed : IProcessable, IUpdatable
    {
        bool hasBlip;
        private PedData pedData { get; set; }

        private Ped ped { get; set; }
        /// <summary>
        /// False once the game entity is gone, even if a Ped reference is still held.
        /// </summary>
        public bool Exists => ped != null && ped.Exists();
        public bool IsDead => Exists && ped.IsDead;

        public event EventHandler Spawned;

        public Vector3 Position => Exists ? ped.Position : pedData.Position;

        public Blip Blip { get; private set; }

        private GameTimer timer = new GameTimer();
        private GameTimer despawnTimer = new GameTimer();
        const int recheckDelay = 1000;
        const int despawnDelay = 5000;
        public bool IsPermanent { get; set; }

        /// <summary>
        /// Do we need to process this ped?
        /// </summary>
        public bool Enabled = true;

        /// <summary>
        /// range to spawn and despawn
        /// </summary>
        public float SpawnDistance = 100f;

        public PersistentPed(Ped ped, PedData pedData = null)
        {
            this.ped = ped;
            ped.SetIsPersistentNoClearTask(true);
            this.pedData = pedData ?? new PedData(ped);
        }

        public PersistentPed(PedData pedData)
        {
            this.pedData = pedData;
        }

        /// <summary>
        /// Retrieves the ped by spawning it if needed.
        /// </summary>
        public Ped Ped
        {
            // Reading this spawns the ped when it does not exist, so a read can create an entity.
            get
            {
                if (!Exists)
                {
                    Spawn();
                }

                return ped;
            }
        }

        public void Process()
        {
            // While waiting out the recheck delay, processing is skipped entirely.
            if (!Enabled || timer.IsWaiting)
            {
                return;
            }

            Update();
        }

        public void Update()
        {
            Ped player = Game.Player.Character;
            Vector3 playerLocation = player.Position;
            Vector3 location = pedData.Position;
            float distance = location.DistanceTo(playerLocation);

            // Spawn the member in if we haven't
            if (!Exists && location != Vector3.Zero && (IsPermanent || distance <= SpawnDistance))
            {
                Spawn();
            }

            // Update member if spawned
            else if (Exists)
            {
                // Stop updating when dead
                if (IsDead)
                {
                    // Dead peds stop being processed and are released back to the game for
                    // cleanup.
                    Enabled = false;
                    ped.SetIsPersistentNoClearTask(false);
                }

                // Despawn in when 5 seconds are past
                if (!IsPermanent && !despawnTimer.IsWaiting && distance > SpawnDistance && !ped.IsInVehicle())
                {
                    Despawn();
                }
            }

            // Recheck later
            else
            {
                // Only the not-spawned, out-of-range case is throttled, to one check per second.
                timer.Wait(recheckDelay);
            }

        }

        public void TogglePersistence(bool value)
        {
            if (Exists)
            {
                ped.SetIsPersistentNoClearTask(value);
            }
        }

        /// <summary>
        /// Spawn the ped.
        /// Reset the blip if we have one.
        /// </summary>
        public void Spawn(Vector3 position = default)
        {
            ped = pedData.SpawnPed(position);
            ped.IsPersistent = true;
            Main.ScriptEntities.Add(ped);
            // Starts the minimum lifetime before the ped can despawn.
            despawnTimer.Wait(despawnDelay);
            if (hasBlip)
            {
                // The old blip is attached to the previous entity or position, so it is recreated
                // on the new ped.
                ResetBlip(Blip.Name, Blip.Color, Blip.Sprite);
            }
            
            Spawned?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Update and despawn the ped.
        /// </summary>
        public void Despawn()
        {
            // Store data and shift blip to path node
            pedData.Update(ped);

            Main.ScriptEntities.Remove(ped);
            ped.Delete();
            despawnTimer.Reset();
            if (hasBlip)
            {
                // After despawning, Exists is false, so the blip is recreated at the stored
                // position.
                ResetBlip(Blip.Name, Blip.Color, Blip.Sprite);
            }

        }

        #region Blip
        public void AddBlip(string name, BlipColor color, BlipSprite blipSprite)
        {
            hasBlip = true;
            ResetBlip(name, color, blipSprite);
        }

        public void RemoveBlip()
        {
            hasBlip = false;
            Main.Blips.Remove(Blip);
            Blip?.Delete();
        }

        public void ResetBlip(string name, BlipColor color, BlipSprite blipSprite)
        {
            Main.Blips.Remove(Blip);
            Blip?.Delete();
            // Attached to the ped while it exists, otherwise placed at the last saved position.
            Blip = Exists ? ped.AddBlip() : World.CreateBlip(pedData.Position);
            Blip.Sprite = blipSprite;
            Blip.Color = color;
            Blip.Name = name;
            Blip.Scale = 0.75f;
            Blip.IsShortRange = true;
            Main.Blips.Add(Blip);
        }
        #endregion
    }
}
