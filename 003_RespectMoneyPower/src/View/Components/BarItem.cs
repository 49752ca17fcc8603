/*
 * A menu item that draws a horizontal bar, with an optional title, a fill whose colour follows its
 * level, an optional marker at the fill edge, two shading textures split at a midpoint, and a
 * pulsing extra segment for a pending gain or loss. Recalculate or Position places the rectangles,
 * Set sizes and colours the fill, and SetExtra adds the extra segment and starts a fade that
 * Update advances from game time on every Draw. Set should run before SetExtra and DisableExtra,
 * since those read the fill's size and the stored fill fraction. The marker and the extra segment
 * are positioned only when Set and SetExtra run.
 */
using LemonUI;
using LemonUI.Elements;
using System.Collections.Generic;
using System.Drawing;

namespace RespectMoneyPower.View.Components
{
    public class BarItem : CustomItem
    {
        public readonly ScaledText Title;
        private readonly ScaledRectangle Background, Fill;
        private readonly ScaledTexture Texture;
        public ScaledTexture CenterFill;
        public ScaledTexture CenterOutline;
        /// <summary>
        /// Stays null until SetMiddleTexture runs; Recalculate, Position and Draw skip it until
        /// then.
        /// </summary>
        private (ScaledTexture, ScaledTexture) MiddleTextures;
        public readonly float Width;
        /// <summary>
        /// The last fill fraction given to Set, capped at 1; a loss shrinks the fill below it and
        /// DisableExtra restores the fill from it.
        /// </summary>
        private float FillPercentage;
        private readonly ScaledRectangle ExtraFill;
        /// <summary>
        /// The extra segment's opacity, kept between 0 and 255 by Update.
        /// </summary>
        private float Alpha;
        private bool Increasing;
        /// <summary>
        /// The game time seen at the last Update or SetExtra; Update advances the fade by the
        /// difference from it.
        /// </summary>
        private int GameTime;
        private bool IsNegative;
        private bool DrawSprite = false;
        /// <summary>
        /// Once SetMiddleTexture runs, this holds an absolute screen X, not a fraction. The initial
        /// 0.5 is never used for positioning, because MiddleTextures is only assigned after
        /// MidPoint is set.
        /// </summary>
        private float MidPoint = 0.5f;
        private const float FADE_SPEED = 0.4f;
        private bool DrawExtra = false;
        public bool Monochrome { get; set; }
        public (Color, Color) MonochromeColor { get; set; }
        /// <summary>
        /// Must hold at least three pairs, with Item1 as the fill colour and Item2 as the
        /// background colour. Index 0 is used at high fill, index 2 at low fill and index 1 in
        /// between.
        /// </summary>
        public (Color, Color)[] GradientColors { get; set; }
        /// <summary>
        /// The bar is 12 narrower than barWidth. The fill and extra rectangles start empty until
        /// Set and SetExtra size them, and the monochrome colours default to the second default
        /// pair.
        /// </summary>
        public BarItem(float barWidth, string title = null, bool monochrome = false, float height = 9f, (Color, Color)[] colors = null)
        {
            Width = barWidth;
            Monochrome = monochrome;

            SizeF size = new SizeF(barWidth - 12f, height);

            GradientColors = colors == null ? UI.DefaultBarColors : colors;
            MonochromeColor = (UI.DefaultBarColors[1].Item1, UI.DefaultBarColors[1].Item2);

            if (title != null)
            {
                Title = new ScaledText(PointF.Empty, title, 0.355f, GTA.UI.Font.ChaletLondon)
                {
                    Color = Color.WhiteSmoke
                };
            }

            Background = new ScaledRectangle(Point.Empty, size);
            Fill = new ScaledRectangle(Point.Empty, SizeF.Empty);
            Texture = new ScaledTexture(Point.Empty, size, "commonmenu", "gradient_bgd") { Color = Color.FromArgb(75, Color.Black) };
            ExtraFill = new ScaledRectangle(PointF.Empty, SizeF.Empty);
        }

        /// <summary>
        /// Returns a new list on each call; Title is in it as null when no title was given.
        /// </summary>
        public List<IDrawable> GetComponents => new List<IDrawable>
        {
            Title, Background, Fill, ExtraFill, Texture
        };


        /// <summary>
        /// Right-aligns the bar: its left edge is width minus bar width minus 9 from position.X.
        /// For example, with width 431 and barWidth 200 (bar 188), it starts 234 in. With a title,
        /// the bar is moved down by the line height minus the bar height, so its bottom lines up
        /// with the bottom of the title's line.
        /// </summary>
        public override void Recalculate(PointF position, float width)
        {
            float heightOffset = 0f;
            if (Title != null)
            {
                Title.Position = new PointF(position.X + 6f, position.Y);
                heightOffset += Title.LineHeight - Background.Size.Height;
            }
            float xOffset = width - Background.Size.Width - 9f;

            PointF p = new PointF(position.X + xOffset, position.Y + heightOffset);
            Background.Position = p;
            Fill.Position = p;
            Texture.Position = p;

            // Only moves the middle textures; the right one goes back to the stored MidPoint X,
            // and both keep their sizes.
            if (MiddleTextures.Item1 != null || MiddleTextures.Item2 != null)
            {
                MiddleTextures.Item1.Position = new PointF(Background.Position.X - 1f, Background.Position.Y);
                MiddleTextures.Item2.Position = new PointF(MidPoint, Background.Position.Y);
            }


        }


        /// <summary>
        /// Position the UI item using absolute position coordinates.
        /// </summary>
        /// <param name="titlePosition"></param>
        /// <param name="barPosition"></param>
        public void Position(PointF titlePosition, PointF barPosition)
        {
            if (Title != null)
            {
                Title.Position = titlePosition;
            }
            Background.Position = barPosition;
            Fill.Position = barPosition;
            Texture.Position = barPosition;
            if (MiddleTextures.Item1 != null || MiddleTextures.Item2 != null)
            {
                MiddleTextures.Item1.Position = new PointF(Background.Position.X - 1f, Background.Position.Y);
                MiddleTextures.Item2.Position = new PointF(MidPoint, Background.Position.Y);
            }

        }


        /// <summary>
        /// Percentages above 1 are capped to 1, and the fill width is that fraction of the bar. For
        /// example, 0.5 on a 188-wide bar gives 94. Colours come from the gradient, or from the
        /// monochrome pair when Monochrome is set.
        /// </summary>
        public void Set(float percentage, bool effect = true, bool drawSprite = false)
        {
            FillPercentage = System.Math.Min(1f, percentage);
            percentage = System.Math.Min(1f, percentage);
            Fill.Size = new SizeF(Background.Size.Width * percentage, Background.Size.Height);
            if (!Monochrome)
            {
                Fill.Color = GetGradientColor(percentage, false);
                Background.Color = GetGradientColor(percentage, true);
            }
            else
            {
                Fill.Color = MonochromeColor.Item1;
                Background.Color = MonochromeColor.Item2;
            }

            DrawSprite = drawSprite;
            if (DrawSprite)
            {
                // The two marker sprites are created on first use and reused on later calls.
                if (CenterFill == null)
                {
                    CenterOutline = new ScaledTexture(PointF.Empty, new SizeF(6f, 14f), "mphud", "missionpassedbox");
                    CenterFill = new ScaledTexture(PointF.Empty, new SizeF(4f, 12f), "mphud", "missionpassedgradien");
                    CenterOutline.Color = Color.FromArgb(125, CenterOutline.Color);
                }

                // Centres each sprite on the fill edge, so the 6x14 outline and the 4x12 fill
                // share a centre. For example, with the bar at X 100, width 188 and 0.5, the
                // outline X is 100 + 94 - 3 = 191.
                float spriteX = Background.Position.X + Background.Size.Width * percentage - CenterOutline.Size.Width * 0.5f;
                float spriteY = Background.Position.Y + Background.Size.Height / 2 - CenterOutline.Size.Height * 0.5f;

                CenterOutline.Position = new PointF(spriteX, spriteY);

                spriteX = Background.Position.X + Background.Size.Width * percentage - CenterFill.Size.Width * 0.5f;
                spriteY = Background.Position.Y + Background.Size.Height / 2 - CenterFill.Size.Height * 0.5f;

                CenterFill.Position = new PointF(spriteX, spriteY);
            }




            // With effect on, each call builds a new pair of middle textures split at the fill
            // edge.
            if (effect) SetMiddleTexture(percentage);
        }
        /// <summary>
        /// Splits the bar at the fraction middleScalar and covers each side with a translucent
        /// black gradient, rotated -90 on the left and 90 on the right. For example, with the bar
        /// at X 100, width 188 and 0.25, MidPoint is 147 and the widths are 47 and 141. The left
        /// texture starts 1 unit left of the bar.
        /// </summary>
        public void SetMiddleTexture(float middleScalar)
        {
            float backgroundWidth = Background.Size.Width;
            float middleX = Background.Position.X + backgroundWidth * middleScalar;
            MidPoint = middleX;

            string dictionary = "commonmenu", name = "header_gradient_script";
            float height = Background.Size.Height;
            float width1 = MidPoint - Background.Position.X;
            float width2 = Background.Position.X + backgroundWidth - MidPoint;
            SizeF size1 = new SizeF(width1, height);
            SizeF size2 = new SizeF(width2, height);
            var position1 = new PointF(Background.Position.X - 1f , Background.Position.Y);
            var position2 = new PointF(MidPoint, Background.Position.Y);
            Color color = Color.FromArgb(100, Color.Black);

            var texture1 = new ScaledTexture(dictionary, name)
            {
                Position = position1,
                Size = size1,
                Heading = -90f,
                Color = color
            };

            var texture2 = new ScaledTexture(dictionary, name)
            {
                Position = position2,
                Size = size2,
                Heading = 90f,
                Color = color
            };

            MiddleTextures = (texture1, texture2);
        }

        /// <summary>
        /// The sign picks the mode and the magnitude is capped at 1. A gain draws a gold segment
        /// after the fill that fades in from 0. A loss shrinks the fill and shows the removed part
        /// in the fill colour, fading out from 255. For example, with a 188 bar at 0.5 fill,
        /// SetExtra(0.7) is capped to the 94 still free, and SetExtra(-0.2) leaves a 56.4 fill with
        /// a 37.6 segment after it.
        /// </summary>
        public void SetExtra(float percentage)
        {
            IsNegative = percentage < 0;
            percentage = System.Math.Abs(percentage);
            percentage = System.Math.Min(1f, percentage);

            float barFillSizeX = Background.Size.Width * percentage;

            // Caps a gain so fill plus extra never passes the bar's end; a loss lies within the fill.
            if (!IsNegative && barFillSizeX + Fill.Size.Width > Background.Size.Width) barFillSizeX = Background.Size.Width - Fill.Size.Width;

            ExtraFill.Size = new SizeF(barFillSizeX, Fill.Size.Height);
            if (IsNegative)
            {
                Fill.Size = new SizeF(Background.Size.Width * (FillPercentage - percentage), Fill.Size.Height);
                ExtraFill.Color = Fill.Color;
                ExtraFill.Position = new PointF(Fill.Position.X + Fill.Size.Width, Fill.Position.Y);
                this.Alpha = 255;
                this.Increasing = false;
            }
            else
            {
                ExtraFill.Color = Color.Gold;
                ExtraFill.Position = new PointF(Fill.Position.X + Fill.Size.Width, Fill.Position.Y);
                this.Alpha = 0;
                this.Increasing = true;
            }
            // Restarting the clock here means the first fade step counts only time since this
            // call.
            this.GameTime = GTA.Game.GameTime;
            DrawExtra = true;

        }

        /// <summary>
        /// Hides the extra segment; only a loss needs the fill width restored, because only a loss
        /// shrank it.
        /// </summary>
        public void DisableExtra()
        {
            DrawExtra = false;
            if (IsNegative)
            {
                Fill.Size = new SizeF(Background.Size.Width * FillPercentage, Background.Size.Height); //Only set the fill back when the extra is disabled, this will prevent instant fill-changing.
            }
        }

        /// <summary>
        /// Moves opacity up or down by 0.4 per unit of elapsed game time, reversing at 0 and 255.
        /// For example, 50 elapsed changes it by 20. Nothing changes unless game time has moved
        /// forward.
        /// </summary>
        public void Update()
        {
            int gameTime = GTA.Game.GameTime;
            if (gameTime > GameTime)
            {
                int elapsed = gameTime - GameTime;
                GameTime = gameTime;
                if (Increasing)
                {
                    Alpha += FADE_SPEED * elapsed;
                    if (Alpha >= 255)
                    {
                        Alpha = 255;
                        Increasing = false;
                    }
                }
                else
                {
                    Alpha -= FADE_SPEED * elapsed;
                    if (Alpha <= 0)
                    {
                        Alpha = 0;
                        Increasing = true;
                    }
                }
            }
        }
        /// <summary>
        /// At 0.65 or above it returns the start colour, and at 0.15 or below the end colour.
        /// Between these, t = (p - 0.25) / 0.5, and Lerp clamps its factor to 0..1. For example, p
        /// = 0.2 gives t = -0.1, which clamps to the end colour. p = 0.4 gives t = 0.3, which is
        /// 60% from end to middle. p = 0.5 gives t = 0.5, which is 20% from middle to start.
        /// </summary>
        public Color GetGradientColor(float percentage, bool background)
        {
            Color startColor = background ? GradientColors[0].Item2 : GradientColors[0].Item1;
            Color middleColor = background ? GradientColors[1].Item2 : GradientColors[1].Item1;
            Color endColor = background ? GradientColors[2].Item2 : GradientColors[2].Item1;
            if (percentage >= 0.65f) return startColor;
            if (percentage <= 0.15f) return endColor;

            float t = (percentage - 0.25f) / 0.5f;
            return t < 0.4f ? Lerp(endColor, middleColor, t * 2) : Lerp(middleColor, startColor, (t - 0.4f) * 2);
        }
        /// <summary>
        /// Each channel steps by a truncated integer and stays within 0..255; the result is always
        /// fully opaque.
        /// </summary>
        private Color Lerp(Color col1, Color col2, float t)
        {
            t = System.Math.Max(0f, System.Math.Min(1f, t));
            int r = System.Math.Max(0, System.Math.Min(255, col1.R + (int)((col2.R - col1.R) * t)));
            int g = System.Math.Max(0, System.Math.Min(255, col1.G + (int)((col2.G - col1.G) * t)));
            int b = System.Math.Max(0, System.Math.Min(255, col1.B + (int)((col2.B - col1.B) * t)));
            return Color.FromArgb(255, r, g, b);
        }
        /// <summary>
        /// With a title, Recalculate places the bar inside the title's line, so the line height
        /// covers both.
        /// </summary>
        public override float GetHeight()
        {
            // Title is null when the bar was built without a title; then only the bar counts.
            return Title != null ? Title.LineHeight : Background.Size.Height;
        }

        /// <summary>
        /// Layering runs from background, fill and extra up to the overlay texture, marker and
        /// middle textures. The extra colour is rebuilt every frame from the current opacity.
        /// </summary>
        public override void Draw()
        {
            if (Title != null) Title.Draw();
            Background.Draw();
            Fill.Draw();
            if (DrawExtra)
            {
                this.Update();
                Color c = IsNegative ? Fill.Color : Color.Gold;
                ExtraFill.Color = Color.FromArgb((int)Alpha, c);
                ExtraFill.Draw();
            }
            Texture.Draw();
            if (DrawSprite)
            {
                CenterOutline.Draw();
                CenterFill.Draw();
            }

            if (MiddleTextures.Item1 != null || MiddleTextures.Item2 != null)
            {
                MiddleTextures.Item1.Draw();
                MiddleTextures.Item2.Draw();
            }
        }
    }
}
