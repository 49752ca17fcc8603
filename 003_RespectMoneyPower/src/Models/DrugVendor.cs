/*
 * Models a gang's wholesale drug vendor. Unlike the street dealer, its VendorBehaviour is a
 * separate entry in Main.ObjectPool, so Initialize and Delete add and remove both objects, and
 * Delete also unhooks Spawned. Each spawn makes the ped ignore ambient events and sets a config
 * flag.
 */
using RespectMoneyPower.Behaviours;
using System;
using System.Collections.Generic;

namespace RespectMoneyPower.Models
{
    /// <summary>
    /// Vendor controlled by a gang to sell drugs to members.
    /// </summary>
    [Serializable]
    public class DrugVendor : Member
    {

        [NonSerialized]
        VendorBehaviour behaviour;

        public Inventory Inventory { get; private set; }

        public DrugVendor(Gang gang, PositionData position) : base(gang)
        {
            Inventory = new Inventory(InventoryType.Wholesale);
            PedData.PositionData = position;
            Initialize();
        }

        private void Initialize()
        {
            Main.ObjectPool.Add(this);
            behaviour = new VendorBehaviour(this);
            Main.ObjectPool.Add(behaviour);
            Spawned += OnSpawned;
        }

        /// <summary>
        /// The behaviour is not serialized, so Load recreates it through Initialize.
        /// </summary>
        public override void Load()
        {
            base.Load();
            Inventory.Load();
            Initialize();
        }

        private void OnSpawned(object sender, EventArgs e)
        {
            Ped.BlockPermanentEvents = true;
            Ped.SetConfigFlag(225, true);
        }

        /// <summary>
        /// Delete its data and are controller to make it 'die out'.
        /// </summary>
        public void Delete()
        {
            TogglePedPersistence(false);
            Main.ObjectPool.Remove(behaviour);
            Main.ObjectPool.Remove(this);
            Spawned -= OnSpawned;
        }
    }
}
