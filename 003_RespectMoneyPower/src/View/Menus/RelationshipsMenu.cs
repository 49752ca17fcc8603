/*
 * Lists every gang with the player's relationship attitude as a number on the right. The rows are
 * rebuilt on each opening, so the values are current whenever the menu is shown.
 */
using System;
using LemonUI;
using LemonUI.Menus;
using RespectMoneyPower.Models;
using RespectMoneyPower.View.Components;

namespace RespectMoneyPower.View.Menus
{
    public class RelationshipsMenu : CustomMenu
    {
        public RelationshipsMenu() :
            base(new NativeMenu(string.Empty, "GANGS"), true)
        {
            Menu.Opening += OnOpening;
        }

        private void OnOpening(object sender, EventArgs e)
        {
            RefreshItems();
        }

        void RefreshItems()
        {
            Menu.Clear();
            foreach (Gang gang in Main.Gangs)
            {
                // The attitude is cast to int, so the row shows its numeric value rather than a
                // name.
                NativeItem item = new NativeItem(gang.Name, string.Empty, ((int)gang.PlayerRelationship.Attitude).ToString());
                Menu.Add(item);
            }
        }
    }
}
