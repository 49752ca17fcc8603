/*
 * Turns the inventories of dead peds into world props and moves their contents to the player. Add
 * registers ped and inventory pairs; Update drops a prop for each registered ped found dead, then
 * checks every unprocessed drop. ProcessPickup hands the inventory to PlayerInventory when the
 * prop no longer exists and the player is on foot within 2 units of where it lay.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using RespectMoneyPower.Models;
using System.Collections.Generic;

namespace RespectMoneyPower.Logic
{
    public class PickupHandler
    {
        public void CreatePickup(Inventory inventory)
        {
            var prop = inventory.Drop();
            if (prop != null)
            {
                // A null prop from Inventory.Drop means nothing is tracked.
                DroppedInventories.Add(new DroppedInventory (prop, inventory));
            }
        }

        private HashSet<(Ped ped, Inventory inventory)> AllInventories = new HashSet<(Ped, Inventory)>();
        public List<DroppedInventory> DroppedInventories = new List<DroppedInventory>();

        public void Add(Ped ped, Inventory inventory)
        {
            AllInventories.Add((ped, inventory));
        }

        public void Update()
        {
            foreach (var entry in AllInventories)
            {
                if (entry.ped != null && entry.ped.Exists() && entry.ped.IsDead)
                {
                    CreatePickup(entry.inventory);
                }
            }
            // Dead pairs are removed right after dropping, so each ped's inventory drops once.
            AllInventories.RemoveWhere(x => x.ped == null || x.ped.IsDead);

            List<DroppedInventory> itemsToRemove = new List<DroppedInventory>();

            foreach (var droppedInventory in DroppedInventories)
            {
                if (!droppedInventory.Processed)
                {
                    ProcessPickup(droppedInventory);
                    // This runs whether or not ProcessPickup moved the contents, so a drop whose
                    // prop is gone gets one check before it is discarded.
                    if (droppedInventory.Pickup == null || !droppedInventory.Pickup.Exists())
                        itemsToRemove.Add(droppedInventory);
                }
            }

            // Removal waits for a second loop because List.Remove inside foreach would throw.
            foreach (var item in itemsToRemove)
            {
                DroppedInventories.Remove(item);
            }

        }

        private void ProcessPickup(DroppedInventory droppedInventory)
        {
            if (droppedInventory.Pickup != null && !droppedInventory.Pickup.Exists() && !Game.Player.Character.IsInVehicle())
            {
                if (Game.Player.Character.Position.DistanceTo(droppedInventory.Position) < 2)
                {
                    Main.PlayerInventory.Add(droppedInventory.Inventory);
                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "PICK_UP", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
                    droppedInventory.Processed = true;
                }
            }

        }



    }

    public class DroppedInventory
    {
        public DroppedInventory(Prop pickup, Inventory inventory)
        {
            Pickup = pickup;
            Inventory = inventory;
            // The position is copied here so the distance check still works after the prop is
            // gone.
            Position = pickup.Position;
        }

        public Prop Pickup { get; set; }
        public readonly Vector3 Position;
        public Inventory Inventory { get; set; }
        public bool Processed { get; set; } = false;
    }
}
