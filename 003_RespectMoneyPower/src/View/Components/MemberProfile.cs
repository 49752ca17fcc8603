/*
 * A full-width panel under a LemonUI menu that shows the player's respect and the current zone's
 * reputation as bars, refreshed from Main's shared state.
 */
using GTA;
using LemonUI.Elements;
using LemonUI.Menus;
using RespectMoneyPower.Models;
using System.Drawing;

namespace RespectMoneyPower.View.Components
{
    public class MemberProfile : CustomPanel
    {
        public readonly BarItem Respect;
        public readonly BarItem Reputation;

        public MemberProfile(NativeMenu menu) : base(menu, menu.Width, false) 
        {
            // Each bar gets half of the menu width less 24.
            var width = (menu.Width - 24) / 2;
            Respect = new BarItem(width, "Respect", true, 9f);
            Add(Respect);
            Reputation = new BarItem(width, "Reputation", true, 9f);
            Reputation.MonochromeColor = (Color.FromArgb(220, 90, 50), Color.FromArgb(115, 60, 40));
            Add(Reputation);
            MinusHeight = 5;
            Refresh();
        }

        public void Refresh()
        {
            Respect.Set(Main.PlayerRespect, true, false);
            // Without a current zone, the reputation bar keeps its last value.
            if(Main.CurrentZone != null)
            {
                Reputation.Set(Main.CurrentZone.Reputation, true, false);
            }
            // Because this panel has a menu, Reposition places it under the menu's rows and does
            // not use the point passed.
            Reposition(new PointF(0, 14));
        }
    }
}
