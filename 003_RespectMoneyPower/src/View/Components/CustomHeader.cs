/*
 * A coloured top strip for panels, drawn either as a plain thin black line or as a taller coloured
 * banner strip with a darkening gradient texture over it. Its drawables are exposed through
 * Components so that an owning panel can draw them in its own list. Setting Position moves both
 * pieces, while Recalculate moves and resizes only the background.
 */
using LemonUI.Elements;
using LemonUI.Extensions;
using System.Collections.Generic;
using System.Drawing;

namespace RespectMoneyPower.View.Components
{
    internal class CustomHeader : LemonUI.IDrawable
    {
        public PointF Position
        {
            get { return Background.Position; }
            set { 
                Background.Position = value;
                if(Texture != null)
                {
                    Texture.Position = value;
                }
            }
        }
        /// <summary>
        /// Fixed at construction: 8 for a banner and 3 for the plain line. Recalculate keeps it
        /// when the width changes.
        /// </summary>
        public readonly float Height;
        private readonly ScaledRectangle Background;
        private readonly ScaledTexture Texture;

        /// <summary>
        /// Public so CustomPanel can copy these drawables into its own list. Anything added here
        /// after that copy is not drawn by the panel.
        /// </summary>
        public List<LemonUI.IDrawable> Components = new List<LemonUI.IDrawable>();
        private Color color = Color.FromArgb(60, 140, 60);
        /// <summary>
        /// A banner's strip is drawn in this colour, also when it is set later; the plain line
        /// stays black.
        /// </summary>
        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                if (Texture != null)
                {
                    Background.Color = value;
                }
            }
        }

        public CustomHeader(float width, bool banner) 
        {
            Background = new ScaledRectangle(PointF.Empty, System.Drawing.SizeF.Empty);
            Components.Add(Background);
            if (banner)
            {
                // A banner starts with the default green until Color is set.
                Background.Color = Color;
                Texture = new ScaledTexture("commonmenu", "gradient_bgd");
                Texture.Color = Color.FromArgb(100, Color.Black);
                // Rotates the gradient by half a turn, so its shading runs the other way over the
                // strip.
                Texture.Heading = -180;
                Components.Add(Texture);
                Height = 8;
            }
            else
            {
                Background.Color = Color.Black;
                Height = 3;
            }
            Background.Size = new SizeF(width, Height);
        }

        public void Recalculate(PointF position, float width)
        {
            Background.Position = position;
            Background.Size = new SizeF(width, Height);
        }

        public void Draw()
        {
            // Draws in insertion order, so the banner texture sits on top of the background.
            foreach(var component in Components)
            {
                component.Draw();
            }
        }
    }
}
