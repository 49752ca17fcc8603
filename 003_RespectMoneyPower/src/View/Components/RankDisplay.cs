/*
 * Draws a menu header made of a dark gradient banner, a green accent strip, a separator shade and
 * a titled progress bar showing player respect. The constructor also lays out a rank icon and
 * number, which are exposed publicly but are not in the drawn component list. The banner is handed
 * to the menu first, and every other position is then derived from the banner's Position at that
 * moment. Refresh copies Main.PlayerRespect into the bar, and Draw renders the components in the
 * order they were added.
 */
using GTA.UI;
using LemonUI;
using LemonUI.Elements;
using LemonUI.Menus;
using System.Collections.Generic;
using System.Drawing;

namespace RespectMoneyPower.View.Components
{
    public class RankDisplay : IDrawable
    {
        private const float FONT_SCALE = 0.355f;
        private readonly (ScaledTexture, ScaledRectangle) Container;
        private readonly ScaledTexture SeparatorTexture;
        public readonly BarItem ProgressBar;
        public readonly ScaledTexture RankTexture;
        public readonly ScaledText RankNumber;

        private readonly List<IDrawable> Components = new();

        public RankDisplay(NativeMenu menu)
        {
            // Setup banner width.
            float bannerWidth = menu.Width;
            // Color for left text.
            Color darkgreen = Color.FromArgb(60, 140, 60);
            // Setup banner background.
            ScaledTexture banner = new(PointF.Empty, new SizeF(bannerWidth, 45f), "commonmenu", "gradient_bgd")
            {
                Color = Color.FromArgb(200, Color.Black)
            };
            ScaledRectangle accent = new(PointF.Empty, new SizeF(bannerWidth, 8f))
            {
                Color = darkgreen
            };
            Container = (banner, accent);
            Components.Add(Container.Item1);
            Components.Add(Container.Item2);
            // Setup rank texture.
            RankTexture = new ScaledTexture(PointF.Empty, new SizeF(45f, 45f), "mpleaderboard", "leaderboard_freemoderank_icon")
            {
                Color = Color.FromArgb(240, 200, 70)
            };
            RankNumber = new ScaledText(PointF.Empty, "1", 0.399375f, GTA.UI.Font.Pricedown)
            {
                Color = Color.LemonChiffon,
                Outline = true,
                Alignment = GTA.UI.Alignment.Center
            };

            // Setup progress bar.
            ProgressBar = new BarItem((bannerWidth - 24f) / 2, "Respect Money Power", true, 9f);
            ProgressBar.Title.Scale = 0.44375f;
            ProgressBar.Title.Font = GTA.UI.Font.Pricedown;
            ProgressBar.Title.Outline = true;
            Components.Add(ProgressBar);
            // Center positions based on banner size.
            menu.Banner = Container.Item1;
            PointF pos = Container.Item1.Position;
            float titleX = pos.X + 7f;
            // Right-aligns the bar: it starts at the banner's right edge minus its width, plus 3.
            float barX = pos.X + Container.Item1.Size.Width - ProgressBar.Width + 3f;
            // The title is centred vertically, at the banner's midline minus half a text line; the
            // bar sits 4 units above that midline.
            float titleY = Container.Item1.Position.Y + (Container.Item1.Size.Height / 2f) - (ProgressBar.Title.LineHeight / 2f);
            float barY = Container.Item1.Position.Y + (Container.Item1.Size.Height / 2f) - 4f;

            RankTexture.Position = pos;
            // The number is centred on the 45-unit icon, at 22.5 + 0.5 across and half the icon's
            // height minus half a text line down.
            RankNumber.Position = new(pos.X + (RankTexture.Size.Width / 2f) + 0.5f, pos.Y + (RankTexture.Size.Height / 2f) - (RankNumber.LineHeight / 2f));
            ProgressBar.Position(new(titleX, titleY), new(barX, barY));
            // Placeholder fill shown until Refresh sets the real respect value.
            ProgressBar.Set(0.4f);

            // Create a sub-menu separator.
            PointF subMenuPosition = new(Container.Item1.Position.X, Container.Item1.Position.Y - 8f);
            Container.Item2.Position = subMenuPosition;
            SeparatorTexture = new ScaledTexture("commonmenu", "gradient_bgd")
            {
                Color = Color.FromArgb(100, Color.Black),
                Position = subMenuPosition,
                Size = new(menu.Width, 8f)
            };
            Components.Add(SeparatorTexture);
        }
        public void Refresh()
        {
            // Update progress bar.
            ProgressBar.Set(Main.PlayerRespect);
        }
        public void Draw()
        {
            // Draw each drawable in components.
            foreach (IDrawable drawable in Components)
                drawable.Draw();
        }
    }
}
