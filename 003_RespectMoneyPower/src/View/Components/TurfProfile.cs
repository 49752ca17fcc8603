using GTA.UI;
using LemonUI.Menus;
using RespectMoneyPower.Models;
using System.Drawing;

namespace RespectMoneyPower.View.Components
{
    /// <summary>
    /// Turf panel: power balance versus an enemy, or member count for player turf, plus integrity.
    /// </summary>
    public class TurfProfile : CustomPanel
    {
        public readonly BarItem PowerItem;
        public readonly TextItem MemberItem;
        public readonly BarItem IntegrityItem;

        public TurfProfile(NativeMenu menu) : base(menu, menu.Width, false)
        {
            // Setup dimensions for bar items.
            float barWidth = (menu.Width - 24f) / 2;
            // Setup power.
            PowerItem = new BarItem(barWidth, "Power", false, 9f);
            PowerItem.Monochrome = true;
            MemberItem = new TextItem("Members");
            // Setup integrity.
            IntegrityItem = new BarItem(barWidth, "Integrity", false, 9f);
            IntegrityItem.Monochrome = true;
            IntegrityItem.MonochromeColor = (Color.FromArgb(190, 30, 30), Color.FromArgb(105, 25, 25));
            MinusHeight = 5f;
        }
        public void Refresh(Turf turf)
        {
            // Rows are rebuilt on each refresh, so switching between owner and enemy layouts
            // leaves no stale row.
            Clear();
            bool enemy = turf.Gang != Main.PlayerGang;
            if (enemy)
            {
                // Update bars.
                float balance = GetBalanceOfPower(turf);
                // Set power bar.
                Add(PowerItem);
                Reposition(new(0, 0));
                // Set color of power bar.
                PowerItem.MonochromeColor = (Main.PlayerGang.Color, turf.Gang.Color);
                // The marker sprite is only ever drawn here, since this branch requires an enemy turf.
                PowerItem.Set(balance, drawSprite: enemy);
                PowerItem.CenterFill.Color = Color.Ivory;
            }
            // Owned by the player, show member count instead.
            else
            {
                MemberItem.Set(turf.Members.ToString());
                Add(MemberItem);
            }
            // Set integrity bar.
            float integrity = turf.Integrity / Turf.MaxIntegrity;
            IntegrityItem.Monochrome = enemy;
            IntegrityItem.Set(integrity);
            Add(IntegrityItem);
            // Refresh position. 
            Reposition(new(0f, 0f));
        }
 
        /// <summary>
        /// Player share of power against enemy members, e.g. power 30 and 10 members gives 0.75. A
        /// zero sum divides by zero and yields NaN.
        /// </summary>
        public float GetBalanceOfPower(Turf enemyTurf)
        {
            float power = Main.PlayerGang.Power;
            float members = enemyTurf.Members;
            float sum = power + members;
            power /= sum;
            return power;
        }
    }
}
