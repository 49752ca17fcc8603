/*
 * Shows a drug's icon, price and profit bar in a card below a LemonUI menu. Set fills the values
 * and makes the card visible. Recalculate must run with the menu to place the icon and card under
 * the menu's visible rows, including when the menu is right-aligned. Nothing is drawn until Set is
 * first called.
 */
using GTA.UI;
using LemonUI.Elements;
using LemonUI.Extensions;
using LemonUI.Menus;
using RespectMoneyPower.Models;
using System.Drawing;

namespace RespectMoneyPower.View.Components
{
    internal class DrugDescription : LemonUI.IDrawable
    {
        private readonly (ScaledTexture Container, ScaledRectangle Top) Container;

        private CustomSprite Icon;
        private PointF IconPosition;
        private readonly TextItem Price;
        private readonly BarItem ProfitBar;
        public bool Visible { get; set; }

        /// <summary>
        /// Space reserved for the icon to the left of the card; the card is the menu width minus
        /// this and a 5-unit gap.
        /// </summary>
        private SizeF IconSize = new(73, 73);

        public DrugDescription(NativeMenu menu)
        {
            var width = menu.Width - IconSize.Width - 5;
            Container = (new ScaledTexture(PointF.Empty, new SizeF(width, 70), "commonmenu", "gradient_bgd")
            { Color = Color.FromArgb(200, Color.Black) },
                new ScaledRectangle(PointF.Empty, new SizeF(width, 3)) { Color = Color.Black });

            Price = new TextItem("Price");
            ProfitBar = new BarItem(Container.Container.Size.Width / 2, "Profit", false, 9f);

            Visible = false;
        }

        public void Set(DrugType drugType, int price, float percentage, bool canAfford)
        {
            Icon = Main.DrugIcons[drugType];
            // Icons come from the shared Main.DrugIcons table, so each Set resizes and places the
            // chosen one again.
            Icon.Size = new SizeF(48.285f, 48.285f);
            Icon.Position = IconPosition;
            Price.AltTitle.Text = "$" + price.ToString();
            // The price is dimmed when the player cannot afford it.
            Price.AltTitle.Color = canAfford ? Color.WhiteSmoke : Color.FromArgb(255, 163, 159, 148);
            ProfitBar.Set(percentage, true, false);
            Visible = true;
        }

        public void Recalculate(NativeMenu menu)
        {
            // Like other panels this uses only the visible items, up to MaxItems.
            var count = System.Math.Min(menu.Items.Count, menu.MaxItems);
            var menuX = menu.Banner.Position.X;
            // For right alignment, the left edge is the screen's absolute right edge minus the
            // menu width, shifted by the menu's X offset.
            if (menu.Alignment == GTA.UI.Alignment.Right)
            {
                menuX = 1f.ToXAbsolute() - menu.Width + menu.Offset.X;
            }
            var start = new PointF(menuX, menu.Banner.Position.Y + menu.Banner.Size.Height + (count + 1) * 37.4f + 5);
            // The icon uses a 2/3 scale of these coordinates and sits one unit lower than the
            // card.
            IconPosition = new PointF(start.X * 0.666f, (start.Y + 1) * 0.666f);
            if(Icon != null)
            {
                Icon.Position = IconPosition;
            }

            var x = start.X + IconSize.Width + 5;
            Container.Top.Position = new PointF(x, start.Y);
            Container.Container.Position = new PointF(x, start.Y + 3);

            var y = Container.Container.Position.Y + 5;
            Price.Recalculate(new PointF(x, y), Container.Container.Size.Width);
            // The profit bar goes below the card top by Price's height plus 14.2.
            ProfitBar.Recalculate(new PointF(x, Container.Container.Position.Y + Price.GetHeight() + 14.2f), Container.Container.Size.Width);
        }

        public void Draw()
        {
            if (Visible)
            {
                if (Icon != null) Icon.Draw();
                Container.Container.Draw();
                Container.Top.Draw();
                Price.Draw();
                ProfitBar.Draw();
            }
        }
    }
}
