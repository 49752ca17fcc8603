/*
 * Builds a pair of give and take submenus in one of two setups. Given a profile description, it
 * becomes a member's drug menu: two DrugMenu exchange submenus that are refreshed on activation
 * with the member and either the player's or the member's inventory. Without arguments it becomes
 * the stash menu: two DrugTransactionMenu instances that move drugs between the player inventory
 * and the stash. In the stash setup the stash's opening handler is attached to all three menus.
 */
using LemonUI.Menus;
using RespectMoneyPower.Models;
using RespectMoneyPower.View.Components;

namespace RespectMoneyPower.View.Menus
{
    public class InventoryActionsMenu : CustomMenu
    {
        private readonly NativeMenu NativePlayerMenu = new NativeMenu(string.Empty, "GIVE");
        private readonly NativeSubmenuItem giveItem;
        private readonly NativeMenu NativeMemberMenu = new NativeMenu(string.Empty, "TAKE");
        private readonly NativeSubmenuItem takeItem;
        private readonly DrugMenu playerMenu;
        private readonly DrugMenu memberMenu;
        /// <summary>
        /// The owner has to set this before Give or Take is activated, because OnActivated passes
        /// it on.
        /// </summary>
        public CrewMember Member;
        /// <summary>
        /// Only the parameterless stash constructor assigns these two; in the member setup they
        /// stay null.
        /// </summary>
        public readonly DrugTransactionMenu GiveMenu;
        public readonly DrugTransactionMenu TakeMenu;

        public InventoryActionsMenu(Description profile) : base("DRUGS", false)
        {
            IsMemberMenu = true;

            // The shared profile becomes this menu's banner and is also tracked as a component
            // here.
            profile.SetAsBanner(Menu);
            Components.Add(profile);

            playerMenu = new DrugMenu(NativePlayerMenu, DrugMenuType.Exchange, profile);
            giveItem = new NativeSubmenuItem(NativePlayerMenu, Menu, string.Empty) { Title = "Give" };
            Menu.Add(giveItem);

            memberMenu = new DrugMenu(NativeMemberMenu, DrugMenuType.Exchange, profile);
            takeItem = new NativeSubmenuItem(NativeMemberMenu, Menu, string.Empty) { Title = "Take" };
            Menu.Add(takeItem);

            Menu.ItemActivated += OnActivated;
        }

        public InventoryActionsMenu() : base("STASH", true)
        {
            Inventory player = Main.PlayerInventory;
            Inventory stash = Main.PlayerStash.Inventory;

            // Storing moves drugs from the player to the stash, and taking reverses the direction.
            GiveMenu = new DrugTransactionMenu("Store", player, stash);
            giveItem = new NativeSubmenuItem(GiveMenu.Menu, Menu, string.Empty) { Title = "Store" };
            Items.Add(giveItem);

            TakeMenu = new DrugTransactionMenu("Take", stash, player);
            takeItem = new NativeSubmenuItem(TakeMenu.Menu, Menu, string.Empty) { Title = "Take" };
            Items.Add(takeItem);

            Refresh();

            GiveMenu.Menu.Opening += Main.PlayerStash.OnOpening;
            TakeMenu.Menu.Opening += Main.PlayerStash.OnOpening;
            Menu.Opening += Main.PlayerStash.OnOpening;
        }

        private void OnActivated(object sender, ItemActivatedArgs e)
        {
            NativeItem item = e.Item;
            if (item == giveItem)
            {
                // Give lists the player's own drugs, and Take lists the member's.
                playerMenu.Refresh(Member, Main.PlayerInventory);
            }
            else if (item == takeItem)
            {
                memberMenu.Refresh(Member, Member.Inventory);
            }
        }
    }
}
