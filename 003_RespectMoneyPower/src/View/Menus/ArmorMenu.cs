/*
 * Lists every armor type in Main.ArmorTypes as a priced row for one crew member and, on
 * activation, charges the player and puts that armor on the member's ped. Refresh stores the
 * member, and opening and each purchase rebuild the rows from it. Each row is disabled by the
 * member's current armor, their distance and the player's money. The shared Description is the
 * banner and is updated after a purchase.
 */
using GTA;
using GTA.Native;
using LemonUI.Menus;
using RespectMoneyPower.Models;
using RespectMoneyPower.View.Components;
using System;
using System.Linq;

namespace RespectMoneyPower.View.Menus
{
    /// <summary>
    /// Submenu for buying armor for one crew member. Refresh must run before the menu opens,
    /// since opening reads Member.
    /// </summary>
    public class ArmorMenu : CustomMenu
    {
        private readonly Description Info;
        private CrewMember Member;

        public ArmorMenu(Description profile) : base("ARMOR", false)
        {
            IsMemberMenu = true;
            Info = profile;
            profile.SetAsBanner(Menu);
            Components.Add(Info);
            Info.Recalculate(Menu);
            Menu.Opening += OnOpening;
            Menu.ItemActivated += OnActivated;
        }

        private void OnOpening(object sender, EventArgs e)
        {
            RefreshItems();
        }

        public void Refresh(CrewMember member)
        {
            Member = member;
        }

        private void RefreshItems()
        {
            Menu.Clear();
            foreach (Armor armor in Main.ArmorTypes)
            {
                var item = new NativeItem(armor.Name, string.Empty, $"${armor.Price}");
                // Armor is matched by name, so a member with no armor (null ArmorType) matches no
                // row and falls through to the later checks.
                if (Member.ArmorType?.Name == armor.Name)
                {
                    item.Description = "They're already wearing this armor.";
                    item.Enabled = false;
                }
                else if (!Member.CanInteract)
                {
                    item.Description = "You're too far from this member to give them armor.";
                    item.Enabled = false;
                }
                else
                {
                    item.Description = "Buy this armor for this member.";
                    // Only affordable rows are enabled: a $500 armor with $499 held stays
                    // disabled.
                    item.Enabled = Game.Player.Money >= armor.Price;
                }
                Menu.Add(item);
            }
        }

        private void OnActivated(object sender, ItemActivatedArgs e)
        {
            // The row is found by its title, so the first armor with that name is used; First
            // throws if none matches.
            Armor armor = Main.ArmorTypes.First(a => a.Name == e.Item.Title);
            Game.Player.Money -= armor.Price;
            Member.ArmorType = armor;
            Member.Ped.Armor = armor.Value;
            Info.Set(Member);
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "PICK_UP", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
            // Rebuilding after the purchase disables the row just bought and checks the reduced
            // money again.
            RefreshItems();
        }
    }
}
