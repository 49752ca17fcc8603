/*
 * Assigns a crew member to a zone for a chosen percentage cut. Refresh must run first: it stores
 * the member, rebuilds the three rows in a fixed order and fills the zone description. Opening
 * then resets the cut to 20% and selects the member's current zone. While Confirm is highlighted,
 * the member's projected coverage shows as an extra on the first description bar; leaving Confirm,
 * confirming or closing clears that extra.
 */
using System;
using System.Drawing;
using System.Linq;
using GTA;
using GTA.Math;
using LemonUI;
using LemonUI.Menus;
using LemonUI.Modding;
using LemonUI.Scaleform;
using RespectMoneyPower.Models;
using RespectMoneyPower.View.Components;

namespace RespectMoneyPower.View.Menus
{
    public class DealMenu : CustomMenu
    {
        /// <summary>
        /// The labels double as values: OnConfirm strips the trailing '%' and parses the rest, so
        /// "20%" becomes a cut of 20. Each entry must therefore be digits followed by '%'.
        /// </summary>
        static readonly string[] Percentages = new []
        {
            "10%", "15%", "20%", "25%", "30%"
        };

        /// <summary>
        /// Static, so the selected cut is shared by every DealMenu instance; OnOpening sets it back
        /// to index 2 ("20%") each time.
        /// </summary>
        static readonly NativeListItem<string> CutItem = new NativeListItem<string>("Cut", Percentages);
        private readonly NativeItem ConfirmItem = new NativeItem("Confirm");
        private readonly NativeListItem<string> RegionItem = new NativeListItem<string>("Region");

        private CrewMember Member;

        private readonly Description Description;

        public DealMenu(NativeMenu menu) : base(menu, true)
        {
            IsMemberMenu = true;

            ConfirmItem.RightBadgeSet = new BadgeSet("commonmenu", "shop_tick_icon", "shop_tick_icon");
            ConfirmItem.Activated += OnConfirm;
            Menu.SelectedIndexChanged += OnSelected;

            // Rows are zone localized names, and every later lookup maps the selected name back to
            // a zone by that name.
            RegionItem.Items = Main.PlayableZones.Select(val => val.LocalizedName).ToList();
            RegionItem.ItemChanged += OnItemChanged;

            Description = new Description(Menu, DescriptionType.Zone);
            Description.Recalculate(Menu);
            Components.Add(Description);

            Menu.Opening += OnOpening;
            Menu.Closing += OnClosing;
        }

        private void OnOpening(object sender, EventArgs e)
        {
            CutItem.SelectedIndex = 2;
            // Member is set by Refresh, so Refresh has to run before the menu opens. If the
            // member's zone is not in the list, the first region is selected.
            int index = RegionItem.Items.IndexOf(Member.CurrentZone.LocalizedName);
            if (index != -1)
            {
                RegionItem.SelectedIndex = index;
            }
            else
            {
                RegionItem.SelectedIndex = 0;
            }
        }

        void OnSelected(object sender, SelectedEventArgs e)
        {
            var selected = Menu.SelectedItem;
            if (selected == ConfirmItem)
            {
                ConfirmItem.RightBadge.Color = Color.Black;
                var zone = Main.FindZoneByName(RegionItem.SelectedItem);
                // Coverage is capped at 1 so the extra never exceeds a full bar; a projected 1.3
                // shows as 1.
                Description.Bars[0].SetExtra(Math.Min(1, zone.CoverageWithMember(Member)));
            }
            else
            {
                ConfirmItem.RightBadge.Color = Color.WhiteSmoke;
                Description.Bars[0].DisableExtra();
            }
        }

        private void OnConfirm(object sender, EventArgs e)
        {
            var zone = Main.PlayableZones.FirstOrDefault(val => val.LocalizedName == RegionItem.SelectedItem);
            int cut = int.Parse(CutItem.SelectedItem.TrimEnd('%'));
            Member.Deal(zone, cut);
            // The zone is re-read after Deal so the description shows the state after the deal.
            SetZone();
            Description.Bars[0].DisableExtra();
        }

        void OnItemChanged(object sender, ItemChangedEventArgs<string> e)
        {
            SetZone();
        }

        void SetZone()
        {
            var zone = Main.FindZoneByName(RegionItem.SelectedItem);
            Description.Set(zone);
        }

        public void Refresh(CrewMember member)
        {
            Member = member;
            Menu.Items.Clear();
            Menu.Add(RegionItem);
            Menu.Add(CutItem);
            Menu.Add(ConfirmItem);
            // Layout is recalculated after the rows are re-added and before SetZone fills the
            // description.
            Description.Recalculate(Menu);
            SetZone();
        }

        void OnClosing(object sender, EventArgs e)
        {
            Description.Bars[0].DisableExtra();
        }
    }
}
