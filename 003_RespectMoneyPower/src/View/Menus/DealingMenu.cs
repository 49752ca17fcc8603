using LemonUI.Menus;
using RespectMoneyPower.Models;
using System;
using System.Collections.Generic;

namespace RespectMoneyPower.View.Menus
{
    /// <summary>
    /// Picks what the player sells: one checkbox a drug the player holds, marking it in
    /// PlayerInventory.Selling, and one for delivery orders. Checkboxes are copied from the
    /// live state on every open, as in OptionsMenu.
    /// </summary>
    public class DealingMenu : CustomMenu
    {
        private readonly NativeCheckboxItem DeliveriesItem = new NativeCheckboxItem("Deliveries", "Take delivery orders from buyers by text.");
        private readonly Dictionary<NativeItem, Drug> DrugItems = new Dictionary<NativeItem, Drug>();
        private static Inventory Inventory => Main.PlayerInventory;

        public DealingMenu() : base("DEALING", true)
        {
            Menu.Opening += OnOpening;
            Menu.ItemActivated += OnActivated;
        }

        private void OnOpening(object sender, EventArgs e)
        {
            Menu.Clear();
            DrugItems.Clear();
            foreach (Drug drug in Inventory.NonEmptyDrugs)
            {
                var item = new NativeCheckboxItem(drug.Name, $"Offer {drug.Name.ToLower()} to buyers.") { Checked = Inventory.Selling[drug] };
                DrugItems.Add(item, drug);
                Menu.Add(item);
            }
            DeliveriesItem.Checked = Main.IsDelivering;
            Menu.Add(DeliveriesItem);
        }

        private void OnActivated(object sender, ItemActivatedArgs e)
        {
            if (e.Item == DeliveriesItem)
            {
                Main.IsDelivering = !Main.IsDelivering;
            }
            else if (DrugItems.TryGetValue(e.Item, out Drug drug))
            {
                Inventory.Selling[drug] = !Inventory.Selling[drug];
            }
        }
    }
}
