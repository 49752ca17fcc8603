/*
 * Models a gang's street dealer as a serializable record of hustle, stock and zone, with a
 * non-serialized DealerBehaviour that drives the ped. The constructor and Load both end in
 * Initialize, which registers the dealer for processing, builds the behaviour and hooks Spawned.
 * Process then ticks the behaviour and deletes the dealer once the player dies. Each spawn resets
 * the behaviour and moves the ped to a nearby road position facing the street.
 */
using System;
using System.Collections.Generic;

using GTA;
using GTA.UI;
using GTA.Native;
using GTA.Math;

using RespectMoneyPower.Behaviours;

namespace RespectMoneyPower.Models
{
    /// <summary>
    /// A changeable street dealer for a gang (and a rival gang, perhaps).
    /// </summary>
    [Serializable]
    public class DrugDealer : Member
    {
        // Skill boost minimum
        const float minHustle = 0.5f;
        public float Hustle { get; private set; } // used to determine profit

        public Inventory Inventory { get; private set; }

        public Zone Zone { get; private set; }

        public float CurrentHustle => Zone.AdjustHustleForSaturation(Hustle);

        [NonSerialized]
        DealerBehaviour behaviour;

        public DrugDealer(Gang gang, Zone zone) : base(gang)
        {
            // Half of a NextDouble in [0, 1) plus minHustle puts base hustle in [0.5, 1).
            Hustle = (float)Random.NextDouble() / 2 + minHustle;

            Inventory = new Inventory(InventoryType.StreetDealer);

            Zone = zone;
            var position = zone.GetRandomDealingPosition(gang);

            PedData.PositionData = new PositionData(position, 0);

            Initialize();
        }

        private void Initialize()
        {
            Main.ObjectPool.Add(this);
            behaviour = new DealerBehaviour(this);
            this.Spawned += OnSpawned;
        }

        public override void Process()
        {
            base.Process();
            behaviour.Process();

            if (Game.Player.Character.IsDead)
            {
                Delete();
            }
        }

        /// <summary>
        /// If the alert method is somehow reached for a player gang dealer, this method will have no effect.
        /// </summary>
        public void Alert()
        {
            // Only rival dealers react, and only while their behaviour can spot the player.
            if (!IsRivalMember)
            {
                return;
            }
            if (behaviour.CanSpotPlayer)
            {
                behaviour.CurrentState = DealerState.Aggro;
            }
        }

        public override void Load()
        {
            base.Load();
            Inventory.Load();
            Initialize();
        }

        private void OnSpawned(object sender, EventArgs e)
        {
            Gang.GiveWeapon(Ped, false);
            Ped.RelationshipGroup = Gang.RelationshipGroup;
            Main.PickupHandler.Add(Ped, Inventory);
            Inventory.Owner = Ped;
            // The behaviour is reset on each spawn so a respawned dealer starts standing from
            // phase 0.
            behaviour.CurrentState = DealerState.Standing;
            behaviour.Phase = 0;

            // Vector3.Zero means no road position was found. Otherwise the ped is moved there, and
            // the position and heading are saved so later respawns reuse them.
            Vector3 nextStreetPosition = Main.GetNextPositionOnStreet(Ped.Position, Main.Nodetype.Road, true);
            if (nextStreetPosition != Vector3.Zero)
            {
                Ped.Position = nextStreetPosition;
                PedData.PositionData = new PositionData(nextStreetPosition, Ped.Heading);
            }


            Vector3 nextStreetNode = World.GetNextPositionOnStreet(Ped.Position);
            if (nextStreetNode != Vector3.Zero)
            {
                Ped.Task.TurnTo(nextStreetNode, 1000);
            }

        }

        /// <summary>
        /// Delete its data and are controller to make it 'die out'.
        /// </summary>
        public void Delete()
        {
            // The ped is only made non-persistent, not deleted. Leaving the pool stops further
            // processing.
            TogglePedPersistence(false);
            Main.ObjectPool.Remove(this);
        }
    }
}
