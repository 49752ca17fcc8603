/*
 * Builds a cash submenu where the player picks Store or Take and an amount step, then activates
 * the amount row repeatedly to build up a pending net transfer between their wallet and the stash.
 * The pending sum lives in netAmount and is clamped against the player's money or the stash's
 * money as it grows. A Confirm row is shown only while that sum is non-zero; activating it moves
 * the money and resets the sum. Opening the menu discards any sum left from a previous visit.
 */
using System;
using GTA;
using LemonUI.Menus;

namespace RespectMoneyPower.View.Menus
{
    public class CashStorageMenu : CustomMenu
    {
        private readonly string[] actions = { "Store", "Take" };
        private readonly string[] multipliers = { "$10", "$100", "$1000", "$10000", "$100000", "$1" };

        private readonly NativeListItem<string> actionItem;
        private readonly NativeListItem<string> multiplierItem;
        private readonly NativeItem confirmItem;

        private string selectedAction;
        private int multiplier;
        /// <summary>
        /// Pending transfer: above zero means wallet to stash, below zero means stash to wallet,
        /// and zero means nothing is queued.
        /// </summary>
        private int netAmount;

        public CashStorageMenu() : base("CASH", true)
        {
            actionItem = new NativeListItem<string>("Action", actions);
            multiplierItem = new NativeListItem<string>("Amount", multipliers);
            confirmItem = new NativeItem("Confirm");

            confirmItem.Activated += OnConfirm;
            multiplierItem.ItemChanged += OnMultiplierChanged;
            multiplierItem.Activated += OnMultiplierActivated;
            actionItem.ItemChanged += OnActionChanged;

            Menu.Add(actionItem);
            Menu.Add(multiplierItem);

            Menu.Opening += OnOpening;
            // The stash's own opening handler is also subscribed to this menu, after the local
            // reset handler.
            Menu.Opening += Main.PlayerStash.OnOpening;
        }

        private void OnOpening(object sender, EventArgs e)
        {
            netAmount = 0;
            RefreshMenu();
        }

        private void RefreshMenu()
        {
            selectedAction = actionItem.SelectedItem;
            multiplier = ParseMultiplier(multiplierItem.SelectedItem);
            UpdateConfirmItem();
        }

        private int ParseMultiplier(string multiplierText)
        {
            return int.Parse(multiplierText.Substring(1)); // Skip '$'
        }

        private void UpdateConfirmItem()
        {
            confirmItem.AltTitle = $"${Math.Abs(netAmount)}";
            // At zero the title would read Take, but in that case the row is removed below.
            confirmItem.Title = netAmount > 0 ? "Store" : "Take";

            if (netAmount != 0)
            {
                if (!Menu.Items.Contains(confirmItem))
                {
                    Menu.Add(confirmItem);
                }
                // Re-checks the queued sum against the balances at the moment of this update, so a
                // sum that no longer fits leaves the row visible but disabled.
                confirmItem.Enabled = (netAmount > 0 && netAmount <= Game.Player.Money) ||
                                      (netAmount < 0 && Math.Abs(netAmount) <= Main.PlayerStash.Inventory.Money);
            }
            else
            {
                Menu.Remove(confirmItem);
            }
        }

        private void OnMultiplierChanged(object sender, ItemChangedEventArgs<string> e)
        {
            multiplier = ParseMultiplier(multiplierItem.SelectedItem);
        }

        private void OnActionChanged(object sender, ItemChangedEventArgs<string> e)
        {
            selectedAction = actionItem.SelectedItem;
        }

        private void OnMultiplierActivated(object sender, EventArgs e)
        {
            // Store example with the $100 step and $250 in the wallet: activations give 100, then
            // 200, then 300, which is clamped to 250. A negative sum left by earlier Take presses
            // is first worked back toward zero.
            if (selectedAction == "Store")
            {
                netAmount += multiplier;
                if (netAmount > Game.Player.Money)
                {
                    netAmount = Game.Player.Money;
                }
            }
            else if (selectedAction == "Take")
            {
                netAmount -= multiplier;
                // Take example with the $100 step and $150 in the stash: the first activation
                // gives -100, and the next gives -200, which is clamped to -150.
                if (netAmount < 0 && Math.Abs(netAmount) > Main.PlayerStash.Inventory.Money)
                {
                    netAmount = -Main.PlayerStash.Inventory.Money;
                }
            }

            UpdateConfirmItem();
        }

        private void OnConfirm(object sender, EventArgs e)
        {
            FinalizeTransaction();
        }

        public void FinalizeTransaction()
        {
            if (netAmount > 0)
            {
                Game.Player.Money -= netAmount;
                Main.PlayerStash.Inventory.Money += netAmount;
                Audio.PlaySoundFrontend("ROBBERY_MONEY_TOTAL", "HUD_FRONTEND_CUSTOM_SOUNDSET");
            }
            else if (netAmount < 0)
            {
                Game.Player.Money += Math.Abs(netAmount);
                Main.PlayerStash.Inventory.Money -= Math.Abs(netAmount);
                Audio.PlaySoundFrontend("ROBBERY_MONEY_TOTAL", "HUD_FRONTEND_CUSTOM_SOUNDSET");
            }

            // Resetting makes UpdateConfirmItem remove the Confirm row. With a zero sum no money
            // moves, and this reset is the only effect.
            netAmount = 0;
            UpdateConfirmItem();
        }
    }
}
