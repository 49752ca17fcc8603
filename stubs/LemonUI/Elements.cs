// Replacement of the LemonUI menu library (plain stand-in): drawing elements keep their values and draw nothing.
using System;
using System.Drawing;
using GTA.UI;
using Font = GTA.UI.Font;

namespace LemonUI
{
    public interface IDrawable
    {
        void Draw();
    }

    public class Sound
    {
        /// <summary>
        /// The set and file are dropped and nothing can be played, unlike LemonUI's Sound, which
        /// keeps them for playback.
        /// </summary>
        public Sound(string set, string file)
        {
        }
    }
}

namespace LemonUI.Elements
{
    public interface I2Dimensional : IDrawable
    {
        PointF Position { get; set; }
        SizeF Size { get; set; }
    }

    public class ScaledRectangle : I2Dimensional
    {
        public PointF Position { get; set; }
        public SizeF Size { get; set; }
        public Color Color { get; set; } = Color.White;

        public ScaledRectangle(PointF position, SizeF size)
        {
            Position = position;
            Size = size;
        }

        public void Draw() { }
    }

    public class ScaledTexture : I2Dimensional
    {
        public PointF Position { get; set; }
        public SizeF Size { get; set; }
        public Color Color { get; set; } = Color.White;
        public float Heading { get; set; }

        public ScaledTexture(string dictionary, string texture) : this(PointF.Empty, SizeF.Empty, dictionary, texture)
        {
        }

        /// <summary>
        /// The dictionary and texture names are dropped here, unlike LemonUI, which keeps them to
        /// draw the texture.
        /// </summary>
        public ScaledTexture(PointF position, SizeF size, string dictionary, string texture)
        {
            Position = position;
            Size = size;
        }

        public void Draw() { }
    }

    public class ScaledText : IDrawable
    {
        // Height of one line at scale 1, in the 1080 high scaled screen; a character is about half as wide.
        private const float BaseLineHeight = 40f;

        public PointF Position { get; set; }
        public string Text { get; set; }
        public float Scale { get; set; }
        public Font Font { get; set; }
        public Color Color { get; set; } = Color.White;
        public Alignment Alignment { get; set; }
        public bool Outline { get; set; }
        public float WordWrap { get; set; }
        public float LineHeight => BaseLineHeight * Scale;
        public int LineCount { get; private set; } = 1;

        public ScaledText(PointF position, string text, float scale = 1f, Font font = Font.ChaletLondon)
        {
            Position = position;
            Text = text;
            Scale = scale;
            Font = font;
            Recalculate();
        }

        /// <summary>
        /// Counts the lines the text takes: explicit line breaks, and words wrapped at WordWrap when it is set.
        /// </summary>
        public void Recalculate()
        {
            // This stub estimates line breaks, whereas LemonUI measures text with the game. Each
            // character is taken as half a line height wide, so at scale 1 a 4-letter word plus
            // its space is 100 units.
            float charWidth = LineHeight / 2;
            int lines = 0;
            foreach (string paragraph in (Text ?? string.Empty).Split('\n'))
            {
                lines++;
                float width = 0;
                foreach (string word in paragraph.Split(' '))
                {
                    float wordWidth = (word.Length + 1) * charWidth;
                    if (WordWrap > 0 && width > 0 && width + wordWidth > WordWrap)
                    {
                        lines++;
                        width = 0;
                    }
                    width += wordWidth;
                }
            }
            LineCount = lines;
        }

        public void Draw() { }
    }
}

namespace LemonUI.Extensions
{
    public static class FloatExtensions
    {
        // The scaled screen is 1080 high; the stand-in's screen is 16:9, so 1920 wide.
        private const float ScaledWidth = 1080f * 16f / 9f;

        public static float ToXAbsolute(this float relative)
        {
            return relative * ScaledWidth;
        }
    }
}
