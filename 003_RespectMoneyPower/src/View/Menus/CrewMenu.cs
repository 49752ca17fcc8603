using LemonUI.Menus;
using RespectMoneyPower.Models;
using System;
using System.Collections.Generic;

namespace RespectMoneyPower.View.Menus
{
    /// <summary>
    /// One row a crew member: a living member opens the member menu, a fallen one the forget
    /// menu. Rows are rebuilt from Main.PlayerCrew on every open, since a new gang replaces the
    /// crew the menu was built with.
    /// </summary>
    public class CrewMenu : CustomMenu
    {
        private readonly ForgetMenu ForgetMenu;
        private readonly Dictionary<NativeItem, (CrewMember Member, bool Fallen)> MemberItems = new Dictionary<NativeItem, (CrewMember, bool)>();

        public CrewMenu(NativeMenu menu, Crew crew) : base(menu, true)
        {
            ForgetMenu = new ForgetMenu(new NativeMenu(string.Empty, "FALLEN"));
            Menu.Opening += OnOpening;
            Menu.ItemActivated += OnActivated;
        }

        private void OnOpening(object sender, EventArgs e)
        {
            Menu.Clear();
            MemberItems.Clear();
            foreach (CrewMember member in Main.PlayerCrew.Members)
            {
                bool fallen = member.IsDead;
                CustomMenu target = fallen ? ForgetMenu : UI.CustomMemberMenu;
                var item = new NativeSubmenuItem(target.Menu, Menu, string.Empty) { Title = member.Name };
                MemberItems.Add(item, (member, fallen));
                Menu.Add(item);
            }
        }

        private void OnActivated(object sender, ItemActivatedArgs e)
        {
            var (member, fallen) = MemberItems[e.Item];
            // The row's own menu is refreshed, even if the member fell since the list was built.
            if (fallen)
            {
                ForgetMenu.Refresh(member);
            }
            else
            {
                UI.CustomMemberMenu.Refresh(member);
            }
        }
    }
}
