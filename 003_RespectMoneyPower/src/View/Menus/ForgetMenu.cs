/*
 * Offers two ways to drop a dead member from the player's crew. Refresh stores the member and
 * fills the banner description. Activating either item removes that member. Honour Memory first
 * charges a fixed price and raises the player's respect and every listed member's respect.
 * Afterwards the menu steps back while members remain, or hides once the crew is empty.
 */
using GTA;
using RespectMoneyPower.Models;
using RespectMoneyPower.View.Components;
using System;
using System.ComponentModel;
using System.Linq;
using GTA.Native;
using LemonUI.Menus;

namespace RespectMoneyPower.View.Menus
{
    public class ForgetMenu : CustomMenu
    {
        const int HonourPrice = 2000;
        /// <summary>
        /// Added to each crew member's respect when a memory is honoured.
        /// </summary>
        const float RespectGain = 0.075f;
        readonly NativeItem HonourItem = new NativeItem("Honour Memory", "Pay tribute to fallen member to gain respect.");
        readonly NativeItem ForgetItem = new NativeItem("Forget", "Sever connections with deceased member.");
        readonly Description Info;
        CrewMember Member;

        public ForgetMenu(NativeMenu menu) : base(menu, false)
        {
            Info = new Description(menu, DescriptionType.Banner);
            Components.Add(Info);

            HonourItem.AltTitle = "$" + HonourPrice;
            Menu.Items.Add(HonourItem);
            Menu.Items.Add(ForgetItem);

            Menu.ItemActivated += OnActivated;
            Menu.Opening += OnOpening;

            Info.Recalculate(menu);
        }

        private void OnOpening(object sender, EventArgs e)
        {
            // Re-checked on each opening; e.g. holding 1999 against the 2000 price disables
            // honouring.
            HonourItem.Enabled = Game.Player.Money >= HonourPrice;
        }

        public void Refresh(CrewMember member)
        {
            Menu.Next();
            Menu.Previous();
            Info.Set(member);
            Info.Recalculate(Menu);
            Member = member;
        }

        private void OnActivated(object sender, ItemActivatedArgs e)
        {
            NativeItem item = e.Item;
            if (item == HonourItem)
            {
                Game.Player.Money -= HonourPrice;
                Function.Call(GTA.Native.Hash.PLAY_SOUND_FRONTEND, -1, "PICK_UP", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
                Main.PlayerRespect += 0.0215f;
                // This loop runs before the removal below, so the member being forgotten, if still
                // listed, is credited too.
                foreach (var member in Main.PlayerCrew.Members)
                {
                    member.Stats.Respect += RespectGain;
                }
            }
            // Runs for both items, so honouring also removes the member.
            try
            {
                Main.PlayerCrew.Members.Remove(Member);
                if (Main.PlayerCrew.Members.Any())
                {
                    Menu.Back();
                }
                else
                {
                    Menu.Visible = false;
                }
            }
            catch
            {
                Member.Remove = true; // tells the crew handler to remove this member asap
                Menu.Visible = false;
            }
        }
    }
}
