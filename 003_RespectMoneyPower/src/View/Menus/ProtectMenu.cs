/*
 * Defines a member submenu for choosing a region and a cut, built for one crew member at a time.
 * Refresh stores the member, rebuilds the three rows in a fixed order and shows the selected
 * region's details in a zone-style description panel. Changing the region updates that panel. The
 * Confirm row's tick badge turns black while that row is highlighted and white when the region row
 * is.
 */
using RespectMoneyPower.View.Components;
using System.Linq;
using System;
using Models = RespectMoneyPower.Models;
using System.Drawing;
using LemonUI.Menus;

namespace RespectMoneyPower.View.Menus
{
    public class ProtectMenu : CustomMenu
    {
        private Models.CrewMember Member;
        readonly Description Description;

        private static readonly string[] Wages = { "10$", "15$", "20$", "25$", "30$" };
        /// <summary>
        /// This field is static, so every ProtectMenu instance shares this single list item and its
        /// current selection.
        /// </summary>
        private static readonly NativeListItem<string> CutItem = new NativeListItem<string>("Cut", Wages);

        readonly NativeItem ConfirmItem = new NativeItem("Confirm");
        readonly NativeListItem<string> RegionItem = new NativeListItem<string>("Region");

        public ProtectMenu(NativeMenu menu) : base(menu, true)
        {
            IsMemberMenu = true;
            ConfirmItem.RightBadgeSet = new BadgeSet("commonmenu", "shop_tick_icon", "shop_tick_icon");
            ConfirmItem.Activated += OnConfirm;
            Menu.SelectedIndexChanged += OnSelected;

            // Region names come from the localized names of the playable zones, and the same
            // strings are used later to look zones up again.
            RegionItem.Items = Main.PlayableZones.Select(val => val.LocalizedName).ToList();
            RegionItem.ItemChanged += OnItemChanged;

            Description = new Description(Menu, DescriptionType.Zone);
            Description.Recalculate(Menu);
            Components.Add(Description);
        }

        private void OnSelected(object sender, SelectedEventArgs e)
        {
            var selectedItem = Menu.SelectedItem;

            if(selectedItem == ConfirmItem)
            {
                // Selecting the cut row leaves the badge color as it was, because only these two
                // rows are handled.
                ConfirmItem.RightBadge.Color = Color.Black;
            }
            else if (selectedItem == RegionItem)
            {
                ConfirmItem.RightBadge.Color = Color.White;
            }
        }

        private void OnConfirm(object sender, EventArgs e)
        {
            var zone = Main.PlayableZones.FirstOrDefault(val => val.LocalizedName == RegionItem.SelectedItem);
            // TrimEnd drops the trailing dollar sign, so "15$" parses to 15.
            var cut = int.Parse(CutItem.SelectedItem.TrimEnd('$'));
        }

        private void OnItemChanged(object sender, ItemChangedEventArgs<string> e)
        {
            SetZone();
        }

        private void SetZone()
        {
            var zone = Main.FindZoneByName(RegionItem.SelectedItem);
            Description.Set(zone);
        }

        public void Refresh(Models.CrewMember member)
        {
            Member = member;
            Menu.Items.Clear();
            Menu.Add(RegionItem);
            Menu.Add(CutItem);
            Menu.Add(ConfirmItem);
            // The panel is recalculated after the rows are re-added so it lays out against the
            // rebuilt menu.
            Description.Recalculate(Menu);
            SetZone();
        }
    }
}
