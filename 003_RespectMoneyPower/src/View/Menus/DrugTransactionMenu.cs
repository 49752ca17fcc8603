/*
 * Lets the player move drug amounts between two inventories, one unit at a time. A list item picks
 * grams or ounces, and RefreshItems rebuilds the drug rows from the source inventory in that unit.
 * Each activation of a row adds one unit to a pending per-drug tally, capped at what the source
 * holds. Confirm takes every tallied amount from the source, adds it to the destination, then
 * clears the tally and rebuilds. Closing drops any unconfirmed tally, and opening restores the
 * default unit labels before rebuilding.
 */
using LemonUI;
using RespectMoneyPower.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RespectMoneyPower.View.Menus
{
    public class DrugTransactionMenu : CustomMenu
    {
        private Inventory sourceInventory;
        private Inventory destinationInventory;
        /// <summary>
        /// Index 0 is grams and index 1 is ounces, the same slots used to index Drug.Units and each
        /// tally array.
        /// </summary>
        private static readonly string[] DefaultUnits = { "Grams", "Ounces" };
        /// <summary>
        /// Pending amounts per drug, one count per unit slot. A drug gets an entry only once one of
        /// its rows is activated, and the confirm item is listed only while some entry exists.
        /// </summary>
        private readonly Dictionary<Drug, int[]> transaction = new Dictionary<Drug, int[]>();
        private readonly LemonUI.Menus.NativeListItem<string> unitItem;
        private readonly LemonUI.Menus.NativeItem confirmItem;
        /// <summary>
        /// Read live from the list item, so every handler indexes the same unit slot that is
        /// currently shown.
        /// </summary>
        private int UnitIndex { get => unitItem.SelectedIndex; }

        public DrugTransactionMenu(string action, Inventory sourceInventory, Inventory destinationInventory) : base(action.ToUpperInvariant(), true)
        {
            this.sourceInventory = sourceInventory;
            this.destinationInventory = destinationInventory;

            unitItem = new LemonUI.Menus.NativeListItem<string>("Unit", DefaultUnits);
            confirmItem = new LemonUI.Menus.NativeItem("Confirm") { RightBadgeSet = new LemonUI.Menus.BadgeSet("commonmenu", "shop_tick_icon", "shop_tick_icon") };

            // Any action other than "Store" is worded as taking from the stash.
            string to = action == "Store" ? "in" : "from";
            confirmItem.Description = $"{action} the selected drugs {to} your stash.";

            confirmItem.Activated += OnConfirmed;
            Menu.Add(unitItem);

            Menu.Opening += OnOpening;
            Menu.Closing += OnClosing;
            Menu.SelectedIndexChanged += OnSelected;
            unitItem.ItemChanged += OnUnitChanged;
        }

        private void RefreshItems()
        {
            // The unit item is re-added first so it stays at the top, above the drug rows.
            Menu.Clear();
            Menu.Add(unitItem);

            List<Drug> drugs = sourceInventory.GetDrugsInUnit(UnitIndex);
            if (drugs.Any())
            {
                unitItem.Description = string.Empty;
                foreach (var drug in drugs)
                {
                    int units = drug.Units[UnitIndex];
                    // Once something is pending, the right label shows tally over stock, e.g. 3 of
                    // 10 grams reads "3/10"; otherwise it shows only the stock.
                    int amountInTransaction = transaction.ContainsKey(drug) ? transaction[drug][UnitIndex] : 0;
                    string altTitle = amountInTransaction > 0 ? $"{amountInTransaction}/{units}" : units.ToString();
                    var item = new LemonUI.Menus.NativeItem(drug.Name, string.Empty, altTitle);
                    item.Activated += OnDrugActivated;
                    Menu.Add(item);
                }
            }
            else
            {
                unitItem.Description = $"No drugs available in {(UnitIndex == 0 ? "grams" : "ounces")}.";
            }

            if (transaction.Any())
            {
                Menu.Add(confirmItem);
            }

            Menu.Recalculate();
        }

        private void OnUnitChanged(object sender, LemonUI.Menus.ItemChangedEventArgs<string> e)
        {
            RefreshItems();
        }

        private void OnDrugActivated(object sender, EventArgs e)
        {
            var drugItem = Menu.SelectedItem;
            // The drug is found by the row title, so row titles must be names that GetDrug
            // resolves.
            Drug drug = sourceInventory.GetDrug(drugItem.Title);
            int units = drug.Units[UnitIndex];
            if (!transaction.ContainsKey(drug))
            {
                // One slot per unit, so grams and ounces tallies for the same drug are kept apart.
                transaction[drug] = new int[2];
            }
            // Activating a row at the held amount does nothing, so the tally never exceeds stock
            // in that unit.
            if (transaction[drug][UnitIndex] < units)
            {
                transaction[drug][UnitIndex]++;
                drugItem.AltTitle = $"{transaction[drug][UnitIndex]}/{units}";
                if (!Menu.Items.Contains(confirmItem))
                {
                    Menu.Add(confirmItem);
                }
            }
        }

        private void OnConfirmed(object sender, EventArgs e)
        {
            if (transaction.Keys.Any())
            {
                foreach (var drug in transaction.Keys)
                {
                    // Both unit slots are passed together; a drug tallied only in grams passes
                    // zero ounces.
                    sourceInventory.TakeDrug(drug.Type, transaction[drug]);
                    destinationInventory.AddDrug(drug.Type, transaction[drug]);
                }
                transaction.Clear();
                RefreshItems();
            }
        }

        private void OnSelected(object sender, LemonUI.Menus.SelectedEventArgs e)
        {
            var item = Menu.SelectedItem;
            confirmItem.RightBadge.Color = item == confirmItem ? System.Drawing.Color.Black : System.Drawing.Color.White;
            if (item != confirmItem && item != unitItem)
            {
                // Row titles are parsed as DrugType names here; Enum.Parse throws if a title
                // matches none.
                DrugType type = (DrugType)Enum.Parse(typeof(DrugType), item.Title);
                Drug drug = sourceInventory.Drugs[type];
                // Unit labels switch to the hovered drug's own unit pair, each pluralized with an
                // "s".
                unitItem.Items = new List<string> { drug.Unit.Item1 + "s", drug.Unit.Item2 + "s" };
            }
        }

        private void OnOpening(object sender, EventArgs e)
        {
            // OnSelected may have replaced the labels, so the defaults are restored before each
            // rebuild.
            unitItem.Items = DefaultUnits.ToList();
            RefreshItems();
        }

        private void OnClosing(object sender, EventArgs e)
        {
            // Amounts picked but not confirmed are discarded, and nothing moves between
            // inventories.
            transaction.Clear();
        }
    }
}
