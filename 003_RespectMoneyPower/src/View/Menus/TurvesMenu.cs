/*
 * Lists every turf with a profile panel for the highlighted one, and lets the player collect
 * income from their own turf while standing inside it. The rows are rebuilt on each opening and
 * are tied back to turfs by matching the row title to the turf name. A collectable row shows its
 * income and gets a collect handler. Other non-rival turfs get a tick badge, and rival turfs get
 * neither.
 */
using RespectMoneyPower.Logic;
using RespectMoneyPower.Models;
using RespectMoneyPower.View.Components;
using System;
using System.Drawing;
using System.Linq;
using GTA;
using GTA.Native;
using LemonUI.Menus;

namespace RespectMoneyPower.View.Menus
{
    public class TurvesMenu : CustomMenu
    {
        public readonly TurfProfile Profile;

        public TurvesMenu(NativeMenu menu) : base(menu, true)
        {
            Profile = new TurfProfile(menu);
            Components.Add(Profile);

            Menu.SelectedIndexChanged += OnSelected;
            Menu.Opening += OnOpening;
        }

        private void OnOpening(object sender, EventArgs e)
        {
            RefreshItems();
            // Shows the profile for whichever row is highlighted after the rebuild.
            var turf = Main.Turves.FirstOrDefault(t => t.Name == Menu.SelectedItem.Title);
            Profile.Refresh(turf);
        }

        private void RefreshItems()
        {
            Menu.Clear();

            foreach(var turf in Main.Turves)
            {
                var item = new NativeItem(turf.Name);

                if(!turf.IsRivalTurf)
                {
                    // A row is collectable only when the turf is the player's, its income
                    // truncated to an integer is above zero, and the player's position, flattened
                    // to two dimensions, is inside the turf area.
                    if(turf.PlayerTerritory == true && (int)turf.GeneratedIncome > 0 && turf.Area.Contains((GTA.Math.Vector2)Game.Player.Character.Position))
                    {
                        item.AltTitle = "$" + ((int)turf.GeneratedIncome).ToString();
                        item.Activated += OnCollected;
                    }
                    else
                    {
                        item.RightBadgeSet = new BadgeSet("commonmenu", "shop_tick_icon", "shop_tick_icon");
                    }
                }

                Menu.Add(item);
            }
        }

        private void OnCollected(object sender, EventArgs e)
        {
            var item = Menu.SelectedItem;
            var turf = Main.Turves.FirstOrDefault(t => t.Name == item.Title);

            if(turf.GeneratedIncome > 0)
            {
                // Pays the truncated income and then zeroes the whole value, so 123.7 pays 123 and
                // the 0.7 is dropped.
                Game.Player.Money += (int)turf.GeneratedIncome;
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ROBBERY_MONEY_TOTAL", "HUD_FRONTEND_CUSTOM_SOUNDSET", true);
                turf.GeneratedIncome = 0;

                item.AltTitle = string.Empty;
                item.RightBadgeSet = new BadgeSet("commonmenu", "shop_tick_icon", "shop_tick_icon");
                // The badge is black because this row is the highlighted one, matching the
                // coloring in OnSelected.
                item.RightBadge.Color = Color.Black;
                // The handler is removed so the row cannot pay again; the row now looks like the
                // non-collectable rows.
                item.Activated -= OnCollected;
            }
        }

        private void OnSelected(object sender, SelectedEventArgs e)
        {
            var item = Menu.Items[e.Index];
            var turf = Main.Turves.FirstOrDefault(t => t.Name == item.Title);
            Profile.Refresh(turf);

            // The highlighted badge turns black and every other badge turns white.
            foreach(var i in Menu.Items.Where(x => x.RightBadgeSet != null))
            {
                if(i == item)
                {
                    i.RightBadge.Color = Color.Black;
                }
                else
                {
                    i.RightBadge.Color= Color.White;
                }
            }
        }

        private void OnConfirm(object sender, EventArgs e)
        {
        }

        private void OnClosing(object sender, EventArgs e)
        {
        }
    }
}
