/*
 * A single menu row with a fixed left label and a right-aligned value. The owning panel calls
 * Recalculate with the row's origin and width, and Set to change the value text.
 */
using GTA.UI;
using LemonUI.Elements;
using LemonUI.Menus;
using System.Drawing;

namespace RespectMoneyPower.View.Components
{
    public class TextItem : CustomItem
    {
        public readonly ScaledText Title, AltTitle;

        const float FONT_SCALE = 0.355f;

        public TextItem(string title)
        {
            // Create left text of the element.
            Title = new ScaledText(PointF.Empty, title, FONT_SCALE)
            {
                Color = Color.WhiteSmoke,
            };
            // Create right text of the element.
            AltTitle = new ScaledText(PointF.Empty, string.Empty, FONT_SCALE)
            {
                Alignment = GTA.UI.Alignment.Right,
                Color = Color.WhiteSmoke,
            };
        }
        public override void Recalculate(PointF position, float width)
        {
            // Setup positions.
            Title.Position = new(position.X + 6f, position.Y);
            // The value is right-aligned 12 units in from the row's right edge, while the label
            // starts 6 units in from the left.
            AltTitle.Position = new(position.X + width - 12f, position.Y);
        }
        /// <summary>
        /// Only the right-hand value changes; the label is fixed at construction.
        /// </summary>
        public void Set(string altTitle)
        {
            AltTitle.Text = altTitle;
        }

        /// <summary>
        /// The row is one text line tall, measured from the label.
        /// </summary>
        public override float GetHeight()
        {
            return Title.LineHeight;
        }
        public override void Draw()
        {
            // Draw each text components.
            Title.Draw();
            AltTitle.Draw();
        }
    }
}
