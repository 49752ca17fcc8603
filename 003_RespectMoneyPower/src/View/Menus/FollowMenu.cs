/*
 * Sets an hourly wage for one crew member and makes them follow. Refresh stores the member and
 * re-adds the pay list and confirm row, and confirming parses the chosen wage and passes it to the
 * member's Follow. Refresh has to run before Confirm, since the member starts unset.
 */
using RespectMoneyPower.Models;
using System;
using System.Drawing;
using LemonUI.Menus;

namespace RespectMoneyPower.View.Menus
{
    public class FollowMenu : CustomMenu
    {
        private static readonly string[] Wages = { "10$", "15$", "20$", "25$", "30$" };
        /// <summary>
        /// Static, so every FollowMenu instance shares this list item and its selected wage.
        /// </summary>
        private static readonly NativeListItem<string> PayItem = new NativeListItem<string>("Pay", "Choose the hourly pay for this member.", Wages);
        private readonly NativeItem ConfirmItem = new NativeItem("Confirm");
        private CrewMember Member;

        public FollowMenu(NativeMenu menu) : base(menu, true)
        {
            IsMemberMenu = true;
            ConfirmItem.RightBadgeSet = new BadgeSet("commonmenu", "shop_tick_icon", "shop_tick_icon");
            ConfirmItem.Activated += OnConfirm;
            Menu.Add(PayItem);
            Menu.Add(ConfirmItem);
            Menu.SelectedIndexChanged += OnSelected;
        }


        private void OnSelected(object sender, SelectedEventArgs e)
        {
            NativeItem item = Menu.SelectedItem;
            if (item == ConfirmItem)
            {
                // The tick badge turns black while the confirm row is highlighted and turns white
                // otherwise.
                ConfirmItem.RightBadge.Color = Color.Black;
            }
            else if (item != ConfirmItem)
            {
                ConfirmItem.RightBadge.Color = Color.White;
            }
        }

        private void OnConfirm(object sender, EventArgs e)
        {
            // The trailing dollar sign is stripped before parsing, so "15$" becomes 15.
            int wage = int.Parse(PayItem.SelectedItem.TrimEnd('$'));
            Member.Follow(wage);
        }

        public void Refresh(CrewMember member)
        {
            Member = member;
            Menu.Items.Clear();
            Menu.Add(PayItem);
            Menu.Add(ConfirmItem);
        }
    }
}
