/*
 * Assembles the top-level options menu: a banner, the player profile, and one submenu item per
 * area, in a fixed display order. Each submenu object is built once here and reused. On every
 * opening the profile is refreshed, and some items are enabled only when they have something to
 * act on: dealing needs a non-empty inventory, crew needs members, missions need an active
 * mission, and the stash must be carried. The crew, recruit, mission and stash menus are public
 * fields, so other code can reach them.
 */
using GTA;
using LemonUI;
using LemonUI.Menus;
using RespectMoneyPower.Logic;
using RespectMoneyPower.Missions;
using RespectMoneyPower.Models;
using RespectMoneyPower.View.Components;
using System;
using System.Linq;
using Control = GTA.Control;

namespace RespectMoneyPower.View.Menus
{
    public class MainMenu : CustomMenu
    {
        private readonly Banner Banner;
        private readonly DrugMenu InventoryMenu;
        private readonly NativeSubmenuItem DealingItem;
        private readonly NativeSubmenuItem CrewItem;
        public readonly CrewMenu CrewMenu;
        public readonly RecruitMenu RecruitMenu;
        public readonly MissionMenu MissionMenu;
        public readonly NativeSubmenuItem MissionItem;
        public readonly StashMenu StashMenu;
        public readonly NativeSubmenuItem StashItem;
        public readonly PlayerProfile Profile;

        public MainMenu() : base(new NativeMenu(string.Empty, "OPTIONS"), false)
        {
            // The banner is added as the first component, before any item.
            Banner = new Banner(Menu);
            Components.Add(Banner);

            var inventoryMenu = new NativeMenu(string.Empty, "INVENTORY");
            // No description is passed for this view, and its inventory is set to the player's own
            // right after construction.
            InventoryMenu = new DrugMenu(inventoryMenu, DrugMenuType.Inventory, null);
            InventoryMenu.Inventory = Main.PlayerInventory;
            var inventoryItem = new NativeSubmenuItem(inventoryMenu, Menu, string.Empty) { Title = "Inventory" };
            Menu.Add(inventoryItem);

            // Dealing, Stash, Missions, Zones and Options create their own NativeMenu, while
            // Inventory, Crew, Recruit and Territories get one built here.
            var dealingMenu = new DealingMenu();
            DealingItem = new NativeSubmenuItem(dealingMenu.Menu, Menu, string.Empty) { Title = "Dealing" };
            Menu.Add(DealingItem);

            var crewMenu = new NativeMenu(string.Empty, "CREW");
            CrewMenu = new CrewMenu(crewMenu, Main.PlayerCrew);
            CrewItem = new NativeSubmenuItem(crewMenu, Menu, string.Empty) { Title = "Crew" };
            Menu.Add(CrewItem);

            StashMenu = new StashMenu();
            StashItem = new NativeSubmenuItem(StashMenu.Menu, Menu, string.Empty) { Title = "Stash" };
            Menu.Add(StashItem);

            var recruitMenu = new NativeMenu(string.Empty, "RECRUIT");
            RecruitMenu = new RecruitMenu(recruitMenu);
            NativeItem recruitItem = new NativeSubmenuItem(recruitMenu, Menu, string.Empty) { Title = "Recruit" };
            Menu.Add(recruitItem);

            MissionMenu = new MissionMenu();
            MissionItem = new NativeSubmenuItem(MissionMenu.Menu, Menu, string.Empty) { Title = "Missions" };
            Menu.Add(MissionItem);

            var turvesMenu = new NativeMenu(string.Empty, "TERRITORIES");
            var turves = new TurvesMenu(turvesMenu);
            var turvesItem = new NativeSubmenuItem(turvesMenu, Menu, string.Empty) { Title = "Territories" };
            Menu.Add(turvesItem);

            var zonesMenu = new ZonesMenu();
            var zonesItem = new NativeSubmenuItem(zonesMenu.Menu, Menu, string.Empty) { Title = "Zones" };
            Menu.Add(zonesItem);

            var optionsMenu = new OptionsMenu();
            var optionsItem = new NativeSubmenuItem(optionsMenu.Menu, Menu, string.Empty) { Title = "Options" };
            Menu.Add(optionsItem);

            Profile = new PlayerProfile(Menu);
            Components.Add(Profile);

            Menu.ItemActivated += OnActivated;
            Menu.Opening += OnOpening;
            Menu.Closing += OnClosing;
        }

        private void OnOpening(object sender, System.EventArgs e)
        {
            Profile.Refresh();
            // For example, holding no drugs disables Dealing until a later opening finds the
            // inventory non-empty.
            DealingItem.Enabled = !Main.PlayerInventory.IsEmpty;
            CrewItem.Enabled = Main.PlayerCrew.Members.Any();
            // Missions can be opened only while MissionHandler has an active mission.
            MissionItem.Enabled = MissionHandler.ActiveMissions.Any();
            // The stash entry works only while the stash state is Carrying.
            StashItem.Enabled = Main.PlayerStash.State == StashState.Carrying;
        }

        private void OnClosing(object sender, System.EventArgs e)
        {
            // Checked again on closing, so the Crew item matches the member count at close as well
            // as at open.
            CrewItem.Enabled = Main.PlayerCrew.Members.Any();
        }

        public void SetMenuGangColor(Gang gang)
        {
            // Banner colouring is handled by the Banner component.
            Banner.SetGangColor(gang);
        }

        private void OnActivated(object sender, ItemActivatedArgs e)
        {
            NativeItem item = e.Item;
        }
    }
}
