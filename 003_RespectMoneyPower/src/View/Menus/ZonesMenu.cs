/*
 * Lists every playable zone by localized name and shows the highlighted zone's details in a
 * Description panel.
 */
using GTA;
using LemonUI.Menus;
using Newtonsoft.Json;
using RespectMoneyPower.Models;
using RespectMoneyPower.View.Components;
using System;
using System.ComponentModel;

namespace RespectMoneyPower.View.Menus
{
    public class ZonesMenu : CustomMenu
    {
        private readonly Description Description;
        public ZonesMenu() : base(new NativeMenu(string.Empty, "ZONES"), true)
        {
            foreach (var zone in Main.PlayableZones)
            {
                NativeItem item = new NativeItem(zone.LocalizedName);
                Menu.Add(item);
            }

            Description = new Description(Menu, DescriptionType.Zone);
            Description.Recalculate(Menu);
            Components.Add(Description);
            Menu.SelectedIndexChanged += OnSelected;
            Menu.Opening += OnOpening;
        }

        private void OnOpening(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// The zone is found by the selected item's title, so it relies on zone names matching
        /// their localized names.
        /// </summary>
        private void OnSelected(object sender, SelectedEventArgs e)
        {
            NativeItem item = Menu.SelectedItem;
            Zone zone = Main.FindZoneByName(item.Title);
            Description.Set(zone);
        }
    }
}
