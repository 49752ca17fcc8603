/*
 * A menu panel with two bars: the player's respect and the current zone's reputation, both read
 * from Main by Refresh, which then repositions the panel.
 */
using LemonUI.Menus;
using System.Drawing;

namespace RespectMoneyPower.View.Components
{
    public class PlayerProfile : CustomPanel
    {
        public readonly BarItem Respect, Reputation;

        /// <summary>
        /// Two bars share the row width less 24 units: a 431-wide menu gives 203.5 each.
        /// </summary>
        public PlayerProfile(NativeMenu menu) : base(menu, menu.Width, false)
        {
            // Setup dimensions for bar items.
            float barWidth = (menu.Width - 24f) / 2;
            // Add respect.
            Respect = new BarItem(barWidth, "Respect", true, 9f);
            Add(Respect);
            // Add reputation.
            Reputation = new BarItem(barWidth, "Reputation", true, 9f);
            Reputation.MonochromeColor = (Color.FromArgb(220, 90, 50), Color.FromArgb(115, 60, 40));
            Add(Reputation);
            MinusHeight = 5f;
            // Initial refresh.
            Refresh();
        }
        /// <summary>
        /// When there is no current zone, the reputation bar keeps its previous value.
        /// </summary>
        public void Refresh()
        {
            // Set respect.
            Respect.Set(Main.PlayerRespect);
            // Set reputation.
            if (Main.CurrentZone != null) Reputation.Set(Main.CurrentZone.Reputation);
            // Refresh position. 
            Reposition();
        }
    }
}
