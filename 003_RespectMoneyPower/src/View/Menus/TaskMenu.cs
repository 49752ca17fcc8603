/*
 * Builds a task menu for one crew member with Deal and Follow submenus, plus a Clear row shown
 * only while the member has a task. Refresh must be called with a member before the menu opens,
 * because the opening handler reads that member's task, inventory and position. Activating a
 * submenu row refreshes that submenu with the same member. Clear sets the member idle and
 * refreshes the member menu held in UI.
 */
using LemonUI.Menus;
using Models = RespectMoneyPower.Models;
using GTA.Native;
using RespectMoneyPower.View.Components;
using RespectMoneyPower.Logic;
using System.Linq;
using GTA;

namespace RespectMoneyPower.View.Menus
{
    public class TaskMenu : CustomMenu
    {
        private Models.CrewMember Member;
        readonly Description Info;

        readonly private DealMenu DealMenu;
        readonly private NativeSubmenuItem DealItem;
        readonly private NativeMenu NativeDealMenu = new NativeMenu(string.Empty, "DEAL");

        readonly private ProtectMenu ProtectMenu;
        readonly private NativeSubmenuItem ProtectItem;
        readonly private NativeMenu NativeProtectMenu = new NativeMenu(string.Empty, "PROTECT");

        readonly private FollowMenu FollowMenu;
        readonly private NativeSubmenuItem FollowItem;

        readonly private NativeItem ClearItem = new NativeItem("Clear", "End current task and return to idle.");

        public TaskMenu() : base("TASK", false)
        {
            IsMemberMenu = true;

            DealMenu = new DealMenu(NativeDealMenu);
            ProtectMenu = new ProtectMenu(NativeProtectMenu);

            Menu.ItemActivated += OnActivated;

            DealItem = new NativeSubmenuItem(NativeDealMenu, Menu, string.Empty) { Title = "Deal" };
            Menu.Add(DealItem);

            ProtectItem = new NativeSubmenuItem(NativeProtectMenu, Menu, string.Empty) { Title = "Protect" };

            FollowMenu = new FollowMenu(new NativeMenu(string.Empty, "FOLLOW"));

            FollowItem = new NativeSubmenuItem(FollowMenu.Menu, Menu, string.Empty) { Title = "Follow" };
            Menu.Add(FollowItem);

            Info = new Description(Menu, DescriptionType.Banner);
            Components.Add(Info);

            Menu.Opening += OnOpening;
        }

        private void OnOpening(object sender, System.EventArgs e)
        {
            // Dealing needs a non-empty inventory and is offered only when the member is not
            // already dealing.
            DealItem.Enabled = !Member.Inventory.IsEmpty && Member.CurrentTask != Models.MemberTask.Deal;
            FollowItem.Enabled = Member.CurrentTask != Models.MemberTask.Follow;

            // Removing and re-adding keeps Clear as the last row, present only for a non-idle
            // member.
            if (Menu.Contains(ClearItem)) Menu.Remove(ClearItem);
            if(Member.CurrentTask != Models.MemberTask.Idle)
            {
                ClearItem.Enabled = true;
                Menu.Add(ClearItem);
            }

            // Follow also needs group space and the member being within 30 units.
            FollowItem.Enabled &= !Main.PlayerCrew.IsGroupFull &&
                Main.Player.Position.DistanceTo(Member.Ped.Position) < 30f;
        }

        private void OnActivated(object sender, ItemActivatedArgs e)
        {
            if (e.Item == DealItem)
            {
                // Each submenu is filled with the current member when its row is activated.
                DealMenu.Refresh(Member);
            }
            else if(e.Item == ProtectItem)
            {
                ProtectMenu.Refresh(Member);
            }
            else if(e.Item == FollowItem)
            {
                FollowMenu.Refresh(Member);
            }
            else if(e.Item == ClearItem)
            {
                ClearItem.Enabled = false; // Hides behind menu transition
                Member.Idle();
                UI.CustomMemberMenu.Refresh(Member);
                // Both rows are enabled here; the next opening recomputes them from the member's
                // new state.
                DealItem.Enabled = true;
                FollowItem.Enabled = true;
            }
        }

        public void Refresh(Models.CrewMember member)
        {
            Member = member;
            // The banner description is rebuilt for this member and laid out against this menu.
            Info.Set(member);
            Info.Recalculate(Menu);
        }
    }
}
