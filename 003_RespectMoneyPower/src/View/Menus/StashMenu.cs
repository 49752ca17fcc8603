/*
 * Builds the stash menu, which links to the cash and drug submenus and offers either placing the
 * stash or picking it up, depending on whether it is being carried. The child menus are kept in
 * Children, including the drug menu's give and take menus. Each opening rebuilds the rows from the
 * stash state and shows the stash cash on the Cash row.
 */
using System.Collections.Generic;
using LemonUI.Menus;
using model = RespectMoneyPower.Models;

namespace RespectMoneyPower.View.Menus
{
    public class StashMenu : CustomMenu
    {
        private readonly NativeSubmenuItem cashItem;
        private readonly NativeSubmenuItem inventoryActionsItem;
        private readonly NativeItem placeItem;
        private readonly NativeItem pickItem;

        public List<CustomMenu> Children = new List<CustomMenu>();

        public StashMenu() : base("STASH", true)
        {
            var cashMenu = new CashStorageMenu();
            cashItem = new NativeSubmenuItem(cashMenu.Menu, Menu, string.Empty) { Title = "Cash" };
            Children.Add(cashMenu);

            var invMenu = new InventoryActionsMenu();
            inventoryActionsItem = new NativeSubmenuItem(invMenu.Menu, Menu, string.Empty) { Title = "Drugs" };
            Children.Add(invMenu);
            Children.Add(invMenu.GiveMenu);
            Children.Add(invMenu.TakeMenu);

            placeItem = new NativeItem("Place", "Drop your stash on the ground.");
            pickItem = new NativeItem("Pick up", "Take your stash with you.");

            placeItem.Activated += OnPlace;
            pickItem.Activated += OnPick;

            // These initial rows differ from the set that OnOpening builds, and that set replaces
            // them on every opening.
            Items.Add(inventoryActionsItem);
            Items.Add(placeItem);

            Menu.Opening += OnOpening;
            Menu.Closing += OnClosing;

            Refresh();
        }

        private void OnPlace(object sender, System.EventArgs e)
        {
            Main.PlayerStash.StartPlacement();
            Menu.Visible = false;
        }

        private void OnPick(object sender, System.EventArgs e)
        {
            Main.PlayerStash.PickUp();
            Items.Remove(pickItem);
            Items.Add(placeItem);
            // After opening, the rows are Cash, Drugs and Pick up. Swapping in Place puts it last,
            // at index 2, so the highlight stays on it.
            Menu.SelectedIndex = 2;
        }

        private void OnOpening(object sender, System.EventArgs e)
        {
            Items.Clear();
            Items.Add(cashItem);
            Items.Add(inventoryActionsItem);

            cashItem.AltTitle = $"${Main.PlayerStash.Cash}";

            // Carrying offers Place, and any other state offers Pick up.
            var actionItem = Main.PlayerStash.State == model.StashState.Carrying ? placeItem : pickItem;
            Items.Add(actionItem);

            Refresh();
        }

        private void OnClosing(object sender, System.EventArgs e)
        {
        }
    }
}
