/*
 * A stacked panel of custom items, drawn under a LemonUI menu or at a fixed point. A CustomHeader
 * strip sits on top, and a dark gradient background begins below it and is sized to fit the items.
 * Moving the panel through Position or Reposition runs Recalculate, which places the background
 * under the header and then lays out each item from top to bottom at the background's width,
 * growing the background to match. Drawing happens only while the owning menu is visible or
 * AlwaysVisible is set, and it follows the order in which drawables were added.
 */
using GTA.UI;
using LemonUI.Elements;
using LemonUI.Extensions;
using LemonUI.Menus;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RespectMoneyPower.View.Components
{
    public class CustomPanel : I2Dimensional
    {
        private ScaledTexture Gradient { get; set; }
        public CustomSprite CustomSprite { get; set; }
        public Sprite Sprite { get; set; }

        private readonly ScaledTexture Background;
        private readonly CustomHeader Header;
        /// <summary>
        /// Horizontal shift from the menu's left edge: the menu width minus the panel width, so a
        /// narrower panel lines up with the menu's right edge. For example, 431 and 200 give 231.
        /// </summary>
        private readonly float Offset;
        private readonly NativeMenu Menu;

        public List<CustomItem> Items = new List<CustomItem>();
        /// <summary>
        /// Everything that is drawn, in draw order: the background, then the header pieces, then
        /// items and the gradient in the order they were added.
        /// </summary>
        private List<LemonUI.IDrawable> Components = new List<LemonUI.IDrawable>();

        public float Height => Header.Height + Background.Size.Height;
        public float Width;
        /// <summary>
        /// Spacing is the vertical gap between items; MinusHeight is trimmed from the background's
        /// total height after layout.
        /// </summary>
        public float Spacing = 10;
        public float MinusHeight = 3;

        private readonly bool IsBanner;
        public bool Visible => Menu != null && Menu.Visible;
        public bool AlwaysVisible = false;

        public PointF Position
        {
            get { return Header.Position; }
            set { Header.Position = value; Recalculate(); }
        }
        public SizeF Size
        {
            get { return new SizeF(Width, Header.Height + Background.Size.Height); }
            // Width and height are derived from the panel's width and the laid-out items, so
            // assignments are ignored.
            set { }
        }
        public Color Color
        {
            get { return Header.Color; }
            set { Header.Color = value; }
        }

        public CustomPanel(NativeMenu menu, float width, bool banner)
        {
            Menu = menu;
            IsBanner = banner;
            Offset = menu.Width - width;
            Width = width;
            Background = new ScaledTexture("commonmenu", "gradient_bgd");
            Background.Color = Color.FromArgb(200, Color.Black);
            Components.Add(Background);
            Header = new CustomHeader(width, banner);
            // Copies the header's drawables as they are now, so they draw after the background.
            Components.AddRange(Header.Components);
        }

        /// <summary>
        /// Standalone panel with no menu: it draws only if AlwaysVisible is set, and it is placed
        /// with Reposition(PointF).
        /// </summary>
        public CustomPanel(float width)
        {
            Menu = null;
            IsBanner = false;
            Offset = 0;
            Width = width;
            Background = new ScaledTexture("commonmenu", "gradient_bgd");
            Background.Color = Color.FromArgb(200, Color.Black);
            Components.Add(Background);
            Header = new CustomHeader(width, false);
            Components.AddRange(Header.Components);
        }

        public void Recalculate()
        {
            var x = Header.Position.X;
            var y = Header.Position.Y + Header.Height;
            Background.Position = new PointF(x, y);
            RecalculateItems();
        }
        /// <summary>
        /// Needs a menu, so it only suits panels built with one. It places the panel below the
        /// menu's visible rows: with 3 items, (3+1)*37.3+5.5 = 154.7 below the banner's bottom. The
        /// background height is zeroed here and rebuilt by the Recalculate that the Position setter
        /// runs.
        /// </summary>
        public void Reposition()
        {
            var count = Math.Min(Menu.Items.Count, Menu.MaxItems);
            var itemHeight = 37.3f;
            var rowsHeight = (count + 1) * itemHeight + 5.5f;
            Background.Size = new SizeF(Menu.Width - Offset, 0);
            Position = new PointF(Menu.Banner.Position.X + Offset, Menu.Banner.Position.Y + Menu.Banner.Size.Height + rowsHeight);
        }
        /// <summary>
        /// The offset is used only when there is no menu. With a menu, this matches the other
        /// overload but sizes the background from Width.
        /// </summary>
        public void Reposition(PointF offset)
        {
            if (Menu != null)
            {
                var count = Math.Min(Menu.Items.Count, Menu.MaxItems);
                var itemHeight = 37.3f;
                var rowsHeight = (count + 1) * itemHeight + 5.5f;
                Background.Size = new SizeF(Width, 0);
                Position = new PointF(Menu.Banner.Position.X + Offset, Menu.Banner.Position.Y + Menu.Banner.Size.Height + rowsHeight);
            }
            else
            {
                Background.Size = new SizeF(Width, 0);
                Position = new PointF(offset.X, offset.Y);
            }
        }
        /// <summary>
        /// Call after the background is placed. RecalculateItems then keeps the gradient's size and
        /// position in step with the background.
        /// </summary>
        public void AddGradient()
        {
            Gradient = new ScaledTexture(Background.Position, Background.Size, "commonmenu", "header_gradient_script");
            Gradient.Color = System.Drawing.Color.FromArgb(200, Gradient.Color);
            Gradient.Heading = -90;
            Components.Add(Gradient);
        }

        public void Add(CustomItem item)
        {
            Items.Add(item);
            Components.Add(item);
        }
        public void Remove(CustomItem item)
        {
            Items.Remove(item);
            Components.Remove(item);
        }
        /// <summary>
        /// Only items are removed; the background, the header and any gradient stay.
        /// </summary>
        public void Clear()
        {
            foreach (var item in Items)
            {
                Components.Remove(item);
            }
            Items.Clear();
        }

        /// <summary>
        /// Items are stacked from the background's top: the first sits 1 unit down, and each next
        /// one sits the previous item's height plus Spacing lower. With two items of height 20,
        /// Spacing 10 and MinusHeight 3, they sit at 1 and 31, and the background becomes 9+30+30-3
        /// = 66 tall.
        /// </summary>
        private void RecalculateItems()
        {
            var ySpacing = 0f;
            var x = Background.Position.X;
            var y = Background.Position.Y;
            var width = Background.Size.Width;
            var height = 9f;
            for (var i = 0; i < Items.Count; i++)
            {
                height += Items[i].GetHeight() + Spacing;
                ySpacing += (i > 0 ? Items[i - 1].GetHeight() + Spacing : 1);
                Items[i].Recalculate(new PointF(x, y + ySpacing), width);
            }

            height -= MinusHeight;
            Background.Size = new SizeF(Background.Size.Width, height);
            if (Gradient != null)
            {
                Gradient.Size = Background.Size;
                Gradient.Position = Background.Position;
            }
        }

        public void Draw()
        {
            if(AlwaysVisible || Visible)
            {
                foreach(var component in Components)
                {
                    component.Draw();
                }
                // At most one icon is drawn, with a CustomSprite taking precedence. It is drawn
                // after all components, so it sits on top.
                if (CustomSprite != null)
                {
                    CustomSprite.Draw();
                }
                else if (Sprite != null)
                {
                    Sprite.Draw();
                }

            }
        }

    }
}
