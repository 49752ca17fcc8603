/*
 * Shows the actions for one crew member and settles money between player and member. Refresh
 * stores the member and fills the banner profile. Opening then rebuilds the list, choosing the
 * exchange drug submenu when the member can interact and a plain inventory view otherwise, and
 * adds a Collect or Pay row depending on who owes whom. Activating a submenu item hands the member
 * to that submenu. While Pay is highlighted, the third profile bar previews the respect the
 * payment would add. Refresh has to run before the first opening, because the handlers read the
 * stored member.
 */
using GTA;
using RespectMoneyPower.Logic;
using RespectMoneyPower.Models;
using RespectMoneyPower.View.Components;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using LemonUI.Menus;
using Control = GTA.Control;
using GTA.Native;

namespace RespectMoneyPower.View.Menus
{
    public class MemberMenu : CustomMenu
    {
        private readonly Crew Crew;
        private readonly Description Profile;
        private readonly TaskMenu TaskMenu;
        private readonly NativeSubmenuItem TaskItem;
        private readonly WeaponsMenu WeaponsMenu;
        private readonly NativeSubmenuItem WeaponsItem;
        private readonly ArmorMenu ArmorMenu;
        private readonly NativeSubmenuItem ArmorItem;
        private readonly InventoryActionsMenu InventoryMenu;
        private readonly NativeSubmenuItem InventoryOptionItem;
        private readonly DrugMenu DrugMenu;
        private readonly NativeSubmenuItem DrugMenuItem;
        /// <summary>
        /// Collect and Pay are not added in the constructor; UpdateCollectItem adds whichever
        /// applies when the menu opens.
        /// </summary>
        readonly NativeItem CollectItem = new NativeItem("Collect", "Collect your negotiated profits.");
        readonly NativeItem PayItem = new NativeItem("Pay", "Pay this member's earnings.");
        CrewMember Member;

        public MemberMenu(NativeMenu menu) : base(menu, false)
        {
            IsMemberMenu = true;

            Profile = new Description(menu, DescriptionType.Banner);
            Components.Add(Profile);

            TaskMenu = new TaskMenu();
            TaskItem = new NativeSubmenuItem(TaskMenu.Menu, Menu, string.Empty) { Title = "Task" };
            Menu.Items.Add(TaskItem);

            InventoryMenu = new InventoryActionsMenu(Profile);
            // The Drugs, Weapons and Armor items are created here, but they are added to the list
            // only in OnOpening.
            InventoryOptionItem = new NativeSubmenuItem(InventoryMenu.Menu, Menu, string.Empty) { Title = "Drugs" };

            WeaponsMenu = new WeaponsMenu(Profile);
            WeaponsItem = new NativeSubmenuItem(WeaponsMenu.Menu, Menu, string.Empty) { Title = "Weapons" };

            ArmorMenu = new ArmorMenu(Profile);
            ArmorItem = new NativeSubmenuItem(ArmorMenu.Menu, Menu, string.Empty) { Title = "Armor" };

            DrugMenu = new DrugMenu(new NativeMenu(string.Empty, "DRUGS"), DrugMenuType.Inventory, null);
            DrugMenuItem = new NativeSubmenuItem(DrugMenu.Menu, Menu, string.Empty) { Title = "Drugs" };

            Menu.SelectedIndexChanged += OnSelected;
            Menu.ItemActivated += OnActivated;
            Menu.Opening += OnOpening;
            Menu.Closing += OnClosing;
            Profile.Recalculate(menu);
        }

        private void OnOpening(object sender, EventArgs e)
        {
            // The list is rebuilt on each opening, so the drug entry matches whether the member
            // can interact right now.
            Menu.Clear();
            Menu.Add(TaskItem);
            var inventoryActions = Member.CanInteract ? InventoryOptionItem : DrugMenuItem;
            Menu.Add(inventoryActions);
            Menu.Items.Add(WeaponsItem);
            Menu.Items.Add(ArmorItem);
            UI.MarkPed(Member.Ped, Member.Gang.Color);
            UpdateCollectItem();

            Menu.Recalculate();
            Profile.Recalculate(Menu);
            // Clears any respect preview left over from an earlier Pay highlight.
            Profile.Bars[2].DisableExtra();
            Menu.Previous();
        }

        private void OnClosing(object sender, EventArgs e)
        {
            Profile.Bars[2].DisableExtra();
        }

        private void OnActivated(object sender, ItemActivatedArgs e)
        {
            NativeItem item = e.Item;
            if (item == TaskItem)
            {
                TaskMenu.Refresh(Member);
            }
            else if (item == InventoryOptionItem)
            {
                // InventoryActionsMenu reads this when Give or Take is activated, so it is set
                // before that submenu opens.
                InventoryMenu.Member = Member;
            }
            else if (item == DrugMenuItem)
            {
                DrugMenu.Member = Member;
                DrugMenu.Inventory = Member.Inventory;
            }
            else if (item == WeaponsItem)
            {
                WeaponsMenu.Refresh(Member);
            }
            else if (item == ArmorItem)
            {
                ArmorMenu.Refresh(Member);
            }
            else if (item == CollectItem)
            {
                // Player gets the held money minus the member's earnings and share, as shown; e.g.
                // 500 held with 100 earnings and a 100 share pays 300.
                Game.Player.Money += Member.Money - (int)Member.Earnings - Member.Share;
                // All three balances are zeroed together, so a second collect pays nothing until
                // new money arrives.
                Member.Money = 0;
                Member.Earnings = 0;
                Member.Share = 0;
                CollectItem.AltTitle = $"$0";
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ROBBERY_MONEY_TOTAL", "HUD_FRONTEND_CUSTOM_SOUNDSET", true);
                CollectItem.Enabled = false;
            }
            else if (item == PayItem)
            {
                int debt = (int)Member.Earnings;
                // Payment is capped by the player's cash; e.g. 300 owed with 200 in hand pays 200,
                // and the label then shows whatever Earnings Member.Pay leaves.
                int payment = Math.Min(debt, Game.Player.Money);
                Game.Player.Money -= payment;
                Member.Pay(payment);
                PayItem.AltTitle = $"${(int)Member.Earnings}";
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ROBBERY_MONEY_TOTAL", "HUD_FRONTEND_CUSTOM_SOUNDSET", true);
                // Pay stays disabled until the next opening re-evaluates it.
                PayItem.Enabled = false;
                Profile.Bars[2].DisableExtra();
                Profile.Set(Member);
            }
        }

        private void OnSelected(object sender, SelectedEventArgs e)
        {
            var item = Menu.Items[e.Index];
            if (item == PayItem && PayItem.Enabled)
            {
                int debt = (int)Member.Earnings;
                int payment = Math.Min(debt, Game.Player.Money);
                // The preview is capped so respect never shows above 1; e.g. respect 0.9 and a
                // payment worth 0.25 previews 0.1.
                float respectGain = Math.Min(1 - Member.Stats.Respect, CrewMember.PaymentRespect * payment);
                Profile.Bars[2].SetExtra(respectGain);
            }
            else
            {
                Profile.Bars[2].DisableExtra();
            }
        }

        private void UpdateCollectItem()
        {
            // A positive difference means the player collects, a negative one means the player
            // owes, and zero adds neither row. For example, 500 held against 100 earnings gives
            // 400.
            int diff = Member.Money - (int)Member.Earnings;
            if (diff != 0)
            {
                NativeItem item = diff > 0 ? CollectItem : PayItem;
                // Pay shows the shortfall as a positive amount; e.g. 100 held against 250 earnings
                // shows $150.
                item.AltTitle = $"${Math.Abs(diff)}";
                if (item == CollectItem)
                {
                    item.AltTitle = $"${diff - Member.Share}";
                    CollectItem.Description = $"Collect your profits, minus the member's ${Member.Share} share in earnings.";
                }
                // When the member is out of reach, the row is disabled and its description says
                // why.
                if (!Member.CanInteract)
                {
                    string action = item == CollectItem ? "collect the" : "pay with";
                    item.Description = "You\'re too far from this member to " + action + " cash.";
                    item.Enabled = false;
                }
                else
                {
                    item.Enabled = true;
                }

                // Recomputed whichever row was chosen above: Pay needs more than 1 dollar in hand
                // and the member within reach.
                PayItem.Enabled = Game.Player.Money > 1 && Member.CanInteract;

                // Prevents adding the same row twice.
                if (!Menu.Contains(item))
                {
                    Menu.Add(item);
                }
            }
        }

        public void Update(CrewMember member)
        {
            // Only the member currently shown refreshes the profile; updates for any other member
            // are ignored.
            if (Member == member)
            {
                Profile.Set(member);
            }
        }

        public void Refresh(CrewMember member)
        {
            Menu.Next();
            // The Task row's right label shows the member's current task.
            TaskItem.AltTitle = member.CurrentTask.ToString();
            Profile.Set(member);
            Profile.Recalculate(Menu);
            Menu.Recalculate();
            // Stored last; the profile above already uses the passed member directly.
            Member = member;
        }
    }
}
