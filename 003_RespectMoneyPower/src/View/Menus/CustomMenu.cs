using LemonUI;
using LemonUI.Elements;
using LemonUI.Menus;
using System.Collections.Generic;
using System.Drawing;

namespace RespectMoneyPower.View.Menus
{
    /// <summary>
    /// Base of every menu: wraps a NativeMenu, registers it in UI.Menus and the menu pool, and
    /// holds the components drawn while the menu is visible. With banner set, the menu gets the
    /// standard banner: a gradient in half the menu colour under an 8-unit strip in the colour.
    /// </summary>
    public abstract class CustomMenu
    {
        public readonly NativeMenu Menu;
        public readonly List<IDrawable> Components = new List<IDrawable>();
        public bool IsMemberMenu { get; set; }
        private readonly ScaledTexture BannerTexture;
        private readonly ScaledRectangle BannerStrip;
        private Color color = Color.FromArgb(60, 140, 60);

        public List<NativeItem> Items => Menu.Items;

        public bool Visible
        {
            get => Menu.Visible;
            set => Menu.Visible = value;
        }

        public Color Color
        {
            get => color;
            set
            {
                color = value;
                if (BannerStrip != null)
                {
                    BannerStrip.Color = value;
                    BannerTexture.Color = Color.FromArgb(value.R / 2, value.G / 2, value.B / 2);
                }
            }
        }

        protected CustomMenu(NativeMenu menu, bool banner)
        {
            Menu = menu;
            if (banner)
            {
                BannerTexture = new ScaledTexture(PointF.Empty, new SizeF(Menu.Width, 52.5f), "commonmenu", "gradient_nav");
                BannerStrip = new ScaledRectangle(PointF.Empty, new SizeF(Menu.Width, 8));
                Menu.Banner = BannerTexture;
                Components.Add(BannerStrip);
                Color = color;
                RepositionBanner();
            }
            UI.Menus.Add(this);
            UI.Pool.Add(Menu);
        }

        protected CustomMenu(string subtitle, bool banner) : this(new NativeMenu(string.Empty, subtitle), banner)
        {
        }

        /// <summary>
        /// Lays the menu out again after its items changed.
        /// </summary>
        public void Refresh()
        {
            Menu.Recalculate();
            RepositionBanner();
        }

        /// <summary>
        /// Puts the strip back on top of the banner once the menu has moved it.
        /// </summary>
        public void RepositionBanner()
        {
            if (BannerStrip != null)
            {
                BannerStrip.Position = new PointF(Menu.Banner.Position.X, Menu.Banner.Position.Y - 8);
            }
        }
    }
}
