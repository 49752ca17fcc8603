/*
 * Drives a drug menu in four modes. Inventory is a read-only list with a unit switch. Exchange
 * moves drugs between the player's and a crew member's inventories, and Buy and Sell trade with a
 * vendor for money. Activating a drug row adds to the pending Transfer map, which holds a two-slot
 * count per drug indexed by unit (0 grams, 1 ounces). RefreshItems redraws the rows from the
 * inventory and that map, and Confirm moves the counts, settles money for Buy and Sell, and clears
 * the map. Closing the menu also discards it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection.Emit;
using GTA;
using GTA.Native;
using LemonUI;
using LemonUI.Menus;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Models;
using RespectMoneyPower.View.Components;

namespace RespectMoneyPower.View.Menus
{
    public class DrugMenu : CustomMenu
    {
        /// <summary>
        /// Opening restores these labels. OnSelected replaces them with the highlighted drug's own
        /// unit names in the same two positions.
        /// </summary>
        static readonly string[] DefaultUnits = new [] { "Grams", "Ounces" };
        static string[] Units = DefaultUnits;

        readonly NativeListItem<string> UnitItem = new NativeListItem<string>("Unit", Units);

        readonly NativeItem ConfirmItem = new NativeItem("Confirm");

        public CrewMember Member;
        public Inventory Inventory { get; set; }

        readonly Description Profile;
        readonly DrugDescription Description;

        Dictionary<Drug, int[]> Transfer = new Dictionary<Drug, int[]>();

        readonly DrugMenuType MenuType;

        /// <summary>
        /// Buy and Sell are fixed to index 1 (ounces). The other modes follow the Unit row, so
        /// index 0 is grams and 1 is ounces.
        /// </summary>
        int UnitIndex => MenuType == DrugMenuType.Buy || MenuType == DrugMenuType.Sell ? 1 : UnitItem.SelectedIndex;

        public DrugMenu(NativeMenu menu, DrugMenuType type, Description profile = null) :
            base(menu, type != DrugMenuType.Exchange) 
        {
            if (profile != null)
            {
                Profile = profile;
            }

            MenuType = type;
            switch (MenuType)
            {
                case DrugMenuType.Inventory:
                    UnitItem.ItemChanged += OnItemChanged;
                    Menu.Add(UnitItem);
                    break;
                // Exchange dereferences Profile, so a profile has to be passed for this type; it
                // is shown as the banner.
                case DrugMenuType.Exchange:
                    IsMemberMenu = true;
                    UnitItem.ItemChanged += OnItemChanged;
                    Menu.Add(UnitItem);
                    ConfirmItem.RightBadgeSet = new BadgeSet("commonmenu", "shop_tick_icon", "shop_tick_icon");
                    ConfirmItem.Activated += OnConfirmed;
                    Profile.SetAsBanner(Menu);
                    Profile.Recalculate(Menu);
                    Components.Add(Profile);
                    break;
                case DrugMenuType.Buy:
                case DrugMenuType.Sell:
                    ConfirmItem.Description = "Confirm the deal and proceed with the transaction.";
                    ConfirmItem.Activated += OnConfirmed;
                    Description = new DrugDescription(Menu);
                    Components.Add(Description);
                    break;
            }

            // The Sell menu is moved to the right and recalculated before the banner is
            // repositioned, so the banner follows the new layout.
            if(MenuType == DrugMenuType.Sell)
            {
                menu.Offset = new System.Drawing.PointF(-40, 200);
                menu.Alignment = GTA.UI.Alignment.Right;
                Menu.Recalculate();
                RepositionBanner();
            }

            Menu.SelectedIndexChanged += OnSelected;
            Menu.Opening += OnOpening;
            Menu.Closing += OnClosing;
        }

        void OnOpening(object sender, EventArgs e)
        {
            UnitItem.Items = DefaultUnits.ToList();
            RefreshItems();
        }

        /// <summary>
        /// This overload calls Profile.Set, so it needs the profile that only Exchange mode
        /// receives.
        /// </summary>
        public void Refresh(CrewMember member, Inventory inventory)
        {
            Member = member;
            Profile.Set(Member);
            Inventory = inventory;
            RefreshItems();
            IsMemberMenu = true;
        }

        /// <summary>
        /// A default colour means the menu takes the player's gang colour.
        /// </summary>
        public void Refresh(Inventory inventory, Color color = default)
        {
            Inventory = inventory;
            RefreshItems();
            if (color != default)
            {
                Color = color;
            }
            else
            {
                Color = Main.PlayerGang.Color;
            }
        }

        public void RefreshItems()
        {
            // Every call rebuilds all rows. The Unit row comes first except in Buy and Sell, where
            // the unit is fixed.
            Menu.Clear();
            if (MenuType != DrugMenuType.Buy && MenuType != DrugMenuType.Sell)
            {
                Menu.Items.Add(UnitItem);
            }
            
            if (MenuType != DrugMenuType.Sell)
            {
                // Buy lists the vendor's drugs for sale; the other modes list every drug in the
                // inventory. A row shows its stock, or "queued/stock" once some is queued, so 3
                // queued of 10 shows "3/10".
                List<Drug> drugs = MenuType == DrugMenuType.Buy ? Inventory.DrugsForSale : Inventory.Drugs.Values.ToList();
                // && binds tighter than ||, so this is true in Buy when any drug is listed, or in
                // any mode when some drug has stock in the current unit.
                bool valid = drugs.Any() && (MenuType == DrugMenuType.Buy) || drugs.Any(val => val.Units[UnitIndex] > 0);
                if (valid)
                {
                    UnitItem.Description = string.Empty;
                    foreach (Drug drug in drugs)
                    {
                        int count = drug.Units[UnitIndex];
                        if (count > 0)
                        {
                            int transfer = Transfer.ContainsKey(drug) ? Transfer[drug][UnitIndex] : 0;
                            string display = transfer > 0 ? $"{transfer}/{count}" : count.ToString();

                            NativeItem item = new NativeItem(drug.Name, string.Empty, display);
                            // Inventory rows get no Activated handler, so activating them queues
                            // nothing.
                            if (MenuType != DrugMenuType.Inventory)
                            {
                                item.Activated += OnActivated;
                            }
                            Menu.Add(item);
                        }
                        else
                        {
                            // Disabling everything else can be overbearing, so this way you still see the full list of drugs.
                            if (MenuType == DrugMenuType.Buy)
                            {
                                NativeItem item = new NativeItem(drug.Name, string.Empty);
                                item.Enabled = false;
                                Menu.Add(item);
                            }
                        }
                    }

                    if (MenuType == DrugMenuType.Buy)
                    {
                        // After the Buy rows are built, rows the money left after the pending
                        // total cannot pay for are disabled.
                        DisableUnnafordableItems();
                    }
                }
                else
                {
                    // When nothing qualifies, no drug rows are added and the Unit row's
                    // description names the empty unit.
                    string unit = UnitIndex == 0 ? "grams" : "ounces";
                    UnitItem.Description = $"No drugs available in {unit}.";
                }
            }
            else
            {
                // Sell lists the vendor inventory's drugs whose Selling entry is false. Each count
                // shown is the player's ounces of that drug type. Drugs the player has none of
                // stay listed but disabled.
                List<Drug> drugs = Inventory.Drugs.Values.Where(val => !Inventory.Selling[val]).ToList();
                if (drugs.Any())
                {
                    UnitItem.Description = string.Empty;
                    foreach (Drug drug in drugs)
                    {
                        int playerCount = 0;
                        if(Main.PlayerInventory.Drugs.ContainsKey(drug.Type))
                        {
                            playerCount = Main.PlayerInventory.Drugs[drug.Type].Ounces;
                        }
                        string display = string.Empty;

                        if (playerCount > 0)
                        {
                            int transfer = Transfer.ContainsKey(drug) ? Transfer[drug][UnitIndex] : 0;
                            display = transfer > 0 ? $"{transfer}/{playerCount}" : playerCount.ToString();
                        }

                        NativeItem item = new NativeItem(drug.Name, string.Empty, display);
                        if(playerCount == 0)
                        {
                            item.Enabled = false;
                        }
                        if (MenuType != DrugMenuType.Inventory)
                        {
                            item.Activated += OnActivated;
                        }
                        Menu.Add(item);
                    }
                }
                else
                {
                    string unit = UnitIndex == 0 ? "grams" : "ounces";
                    UnitItem.Description = $"No drugs available in {unit}.";
                }
            }
            
            // After a rebuild, Confirm reappears only while something is queued.
            if(Transfer.Any())
            {
                Menu.Add(ConfirmItem);
            }
            Menu.Recalculate();

            // Description exists only in Buy and Sell, so the other modes skip this.
            if (Description != null)
            {
                Description.Recalculate(Menu);
            }
        }

        void OnActivated(object sender, EventArgs e)
        {
            var selectedItem = Menu.SelectedItem;
            // The drug is found by the row title, so titles must be names GetDrug resolves.
            Drug drug = Inventory.GetDrug(selectedItem.Title);
            // The limit is the stock in the current unit; in Sell it is the player's ounces of
            // that type instead.
            int count = UnitIndex == 0 ? drug.Grams : drug.Ounces;
            if(MenuType == DrugMenuType.Sell)
            {
                count = Main.PlayerInventory.Drugs[drug.Type].Ounces;
            }

            if (!Transfer.ContainsKey(drug))
            {
                // Two slots, one per unit, keep queued grams and ounces of the same drug apart.
                Transfer.Add(drug, new int[2]);
            }

            // Once the queued amount reaches the limit, further activations change nothing.
            if (Transfer[drug][UnitIndex] < count)
            {
                // Holding sprint adds up to 5 at a time, never more than the remaining stock, nor
                // when buying more than the money left covers. For example, 8 of 10 taken adds 2.
                if(Game.IsControlPressed(GTA.Control.Sprint))
                {
                    int add = Math.Min(5, count - Transfer[drug][UnitIndex]);
                    if (MenuType == DrugMenuType.Buy)
                    {
                        // Integer division gives the number of whole units still affordable: money
                        // 1000, pending 400 and price 250 give 600 / 250 = 2.
                        add = Math.Min(add, (Game.Player.Money - TransferPrice()) / drug.Price);
                    }
                    Transfer[drug][UnitIndex] += add;
                }
                else
                {
                    Transfer[drug][UnitIndex]++;
                }
                selectedItem.AltTitle = $"{Transfer[drug][UnitIndex]}/{count}";
                // Confirm is appended on the first queued unit, and the description is
                // recalculated against the menu that now includes it.
                if (!Menu.Items.Contains(ConfirmItem))
                {
                    Menu.Add(ConfirmItem);
                    if (Description != null)
                    {
                        Description.Recalculate(Menu);
                    }
                }
                if (MenuType == DrugMenuType.Buy || MenuType == DrugMenuType.Sell)
                {
                    // Confirm shows the running total, for example "$950".
                    ConfirmItem.AltTitle = $"${TransferPrice()}";
                    if (MenuType == DrugMenuType.Buy)
                    {
                        DisableUnnafordableItems();
                    }
                }
            }
        }

        /// <summary>
        /// Sums the ounce slot times the current price for each queued drug; grams are not priced.
        /// With 3 oz at 250 and 2 oz at 100 the result is 950.
        /// </summary>
        int TransferPrice()
        {
            if(Transfer.Any())
            {
                int price = 0;
                foreach(var transfer in Transfer)
                {
                    price += transfer.Value[1] * transfer.Key.Price;
                }
                return price;
            }
            return 0;
        }

        void OnConfirmed(object sender, EventArgs e)
        {
            if (Transfer.Keys.Any())
            {
                // Outside Sell, drugs leave this menu's Inventory. They go to the member when that
                // inventory is the player's, and to the player otherwise. In Sell, the player
                // gives and the vendor inventory receives.
                foreach (Drug drug in Transfer.Keys)
				{
                    if (MenuType != DrugMenuType.Sell)
                    {
                        Inventory.TakeDrug(drug.Type, Transfer[drug]);
                        var dest = (Inventory == Main.PlayerInventory) ? Member.Inventory : Main.PlayerInventory;
                        dest.AddDrug(drug.Type, Transfer[drug]);
                    }
                    else
                    {
                        Main.PlayerInventory.TakeDrug(drug.Type, Transfer[drug]);
                        Inventory.AddDrug(drug.Type, Transfer[drug]);
                    }
				}

                // Money is settled before Transfer.Clear, because TransferPrice reads the map.
                if (MenuType == DrugMenuType.Buy)
                {
                    Game.Player.Money -= TransferPrice();
                }
                else if (MenuType == DrugMenuType.Sell)
                {
                    Game.Player.Money += TransferPrice();
                }

                if(MenuType == DrugMenuType.Buy || MenuType == DrugMenuType.Sell)
                {
                    // After a completed Buy or Sell, a bust roll may hide the menu and raise
                    // PoliceBust.
                    bool arrested = Main.VendorBustChance();
                    if(arrested)
                    {
                        Menu.Visible = false;
                        VendorBehaviour.PoliceBust.Invoke(this, new EventArgs());
                    }
                }

                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "PICK_UP", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
                // The map is cleared before the rebuild so the rows show the new stock with no
                // queued counts.
                Transfer.Clear();
                RefreshItems();
            }
        }

        void OnItemChanged(object sender, ItemChangedEventArgs<string> e)
        {
            RefreshItems();
        }

        void OnSelected(object sender, SelectedEventArgs e)
        {
            var selectedItem = Menu.SelectedItem;
            // Unit and Confirm are handled here because their titles are not drug names, which the
            // branch below parses.
            if (selectedItem == UnitItem || selectedItem == ConfirmItem)
            {
                if (MenuType == DrugMenuType.Exchange)
                {
                    ConfirmItem.RightBadge.Color = selectedItem == ConfirmItem ? Color.Black : Color.White;
                }

                if (Description != null)
                {
                    Description.Visible = false;
                }
            }
            else
            {
                // Drug row titles are parsed as DrugType member names.
                var drugType = (DrugType)Enum.Parse(typeof(DrugType), selectedItem.Title);
                var drug = Inventory.Drugs[drugType];
                // The unit labels become the drug's unit pair made plural.
                UnitItem.Items = new List<string> { $"{drug.Unit.Item1}s", $"{drug.Unit.Item2}s" };
                if (MenuType == DrugMenuType.Buy || MenuType == DrugMenuType.Sell)
                {
                    int currentPrice = drug.Price;
                    // The step is 1.25 times the value range. For Value (100, 200) the step is
                    // 125, and a price of 150 gives (150 - 100) / 125 = 0.4. Buy inverts this to
                    // 0.6, so lower prices score higher when buying.
                    float step = (drug.Value.Item2 - drug.Value.Item1) + (drug.Value.Item2 - drug.Value.Item1) * 0.25f;
                    float profit = (currentPrice - drug.Value.Item1) / step;
                    profit = MenuType == DrugMenuType.Sell ? profit : 1f - profit;
                    // Affordability is checked against money left after the pending total, and
                    // only in Buy.
                    bool affordable = MenuType == DrugMenuType.Buy ? Game.Player.Money - TransferPrice() >= currentPrice : true;
                    if (Description != null)
                    {
                        Description.Set(drugType, currentPrice, profit, affordable);
                        Description.Visible = true;
                    }
                }
            }
        }
        /// <summary>
        /// Disables each drug row whose price exceeds the money left after the pending total; for
        /// example, money 1000, pending 900 and price 150 disable the row. Nothing is re-enabled
        /// here; rows come back enabled only when RefreshItems recreates them.
        /// </summary>
        void DisableUnnafordableItems()
        {
            foreach (var item in Menu.Items)
            {
                if (item != ConfirmItem)
                {
                    // Every row other than Confirm is parsed as a DrugType. That holds in Buy,
                    // which has no Unit row.
                    var drugType = (DrugType)Enum.Parse(typeof(DrugType), item.Title);
                    var drug = Inventory.Drugs[drugType];

                    int cost = TransferPrice();
                    if (Game.Player.Money - cost < drug.Price)
                    {
                        item.Enabled = false;
                    }
                }
            }
        }

        void OnClosing(object sender, EventArgs e)
        {
            // Closing discards any transfer that was not confirmed.
            Transfer.Clear();
        }
    }
}
