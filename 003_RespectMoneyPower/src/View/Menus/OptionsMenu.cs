/*
 * Shows an options menu with three checkboxes that mirror blip visibility flags held on the turf
 * models and the vendor handler, plus a row that saves progress. Each opening copies the current
 * flag values into the checkboxes. Activating a row flips the matching flag directly instead of
 * reading the checkbox.
 */
using LemonUI.Menus;
using System;

namespace RespectMoneyPower.View.Menus
{
    public class OptionsMenu : CustomMenu
    {
        private readonly NativeCheckboxItem TurfBlipsItem = new NativeCheckboxItem("Territory Blips", "Toggle territory blips.");
        private readonly NativeCheckboxItem MinimapBlipsItem = new NativeCheckboxItem("Minimap Blips", "Toggle territory blips on the minimap.");
        private readonly NativeCheckboxItem DealerBlipsItem = new NativeCheckboxItem("Dealer Blips", "Toggle drug dealer blips.");
        private readonly NativeItem SaveItem = new NativeItem("Save Progress", "Save your current game progress.");

        public OptionsMenu() : base(new NativeMenu(string.Empty, "OPTIONS"), true)
        {
            Menu.Add(TurfBlipsItem);
            Menu.Add(MinimapBlipsItem);
            Menu.Add(DealerBlipsItem);
            Menu.Add(SaveItem);
            Menu.ItemActivated += OnActivated;
            Menu.Opening += OnOpening;
        }

        private void OnOpening(object sender, EventArgs e)
        {
            // Syncing on every opening makes the checkboxes show each flag's value at that moment,
            // whatever changed it.
            TurfBlipsItem.Checked = Models.Turf.ShowBlips;
            MinimapBlipsItem.Checked = Models.TurfBlip.ShowBlipsOnMinimap;
            DealerBlipsItem.Checked = Main.VendorHandler.ShowBlips;
        }

        private void OnActivated(object sender, ItemActivatedArgs e)
        {
            if (e.Item == TurfBlipsItem)
            {
                Models.Turf.ShowBlips = !Models.Turf.ShowBlips;
            }
            else if(e.Item == MinimapBlipsItem)
            {
                Models.TurfBlip.ShowBlipsOnMinimap = !Models.TurfBlip.ShowBlipsOnMinimap;
                // Only the minimap setting is also copied into Main.Data in this handler; the
                // other two flags are changed on the models alone.
                Main.Data.ShowBlipsOnMinimap = Models.TurfBlip.ShowBlipsOnMinimap;
                if (Models.Turf.ShowBlips == true) Models.Turf.ShowBlips = true; // force legacy blip recreate, display on minimap is set on creation
            }
            else if(e.Item == DealerBlipsItem)
            {
                Main.VendorHandler.ShowBlips = !Main.VendorHandler.ShowBlips;
            }
            else if(e.Item == SaveItem)
            {
                Main.Data.Save(true);
            }
        }
    }
}
