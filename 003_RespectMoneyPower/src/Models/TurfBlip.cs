/*
 * Draws a turf area on the map as semi-transparent, rotated area blips, one per Rectangle child of
 * an XML node. The constructor parses each rectangle's X, Y, Rotation, Width and Height with the
 * invariant culture, then draws the blips. Toggle deletes them all and redraws only when asked.
 * Every blip is also kept in Main.Blips, which is updated on both creation and deletion.
 */
using System.Collections.Generic;
using System.Drawing;
using GTA;
using GTA.Native;
using System.Xml;
using System.Globalization;
using GTA.Math;

namespace RespectMoneyPower.Models
{
    public class TurfBlip
    {
        private readonly List<Blip> blips;
        private readonly List<Rectangle> rects;
        BlipColor blipColor;
        /// <summary>
        /// Setting Color recolors the existing blips and is kept for later redraws.
        /// </summary>
        public BlipColor Color
        {
            get => blipColor;
            set
            {
                blipColor = value;
                foreach (Blip blip in blips)
                {
                    blip.Color = blipColor;
                }
            }
        }

        /// <summary>
        /// Read only when blips are drawn, so a change shows after Toggle(true) redraws them.
        /// </summary>
        public static bool ShowBlipsOnMinimap;

        /// <summary>
        /// Draw blips in Rectangle nodes
        /// </summary>
        /// <param name="blipNode">Defines rectangles</param>
        public TurfBlip(XmlNode blipNode, BlipColor blipColor)
        {
            blips = new List<Blip>();
            rects = new List<Rectangle>();
            
            this.blipColor = blipColor;
            
            CultureInfo info = CultureInfo.InvariantCulture;

            // Rectangles
            XmlNodeList rectNodes = blipNode.SelectNodes("Rectangle");
            // A missing attribute or a value that is not a number makes the constructor throw
            // before any blip is drawn.
            foreach (XmlNode rectNode in rectNodes)
            {
                PointF position = new PointF(
                    float.Parse(rectNode.Attributes["X"].Value, info),
                    float.Parse(rectNode.Attributes["Y"].Value, info));

                float rotation = float.Parse(rectNode.Attributes["Rotation"].Value, info);

                SizeF size = new SizeF(
                    float.Parse(rectNode.Attributes["Width"].Value, info),
                    float.Parse(rectNode.Attributes["Height"].Value, info));

                Rectangle rectangle = new Rectangle(position, rotation, size);
                rects.Add(rectangle);
            }

            DrawBlips();
        }

        private void DrawBlips()
        {
            // Draw rectangular blips
            foreach (Rectangle rectangle in rects)
            {
                PointF position = rectangle.Position;
                SizeF size = rectangle.Size;
                // The native area blip is placed at height 0 with the rectangle's width and
                // height, then rotated by its rotation.
                Blip blip = Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, position.X, position.Y, 0f, size.Width, size.Height);
                blip.DisplayType = ShowBlipsOnMinimap ? BlipDisplayType.BothMapSelectable : BlipDisplayType.MainMapSelectable;
                blip.Color = blipColor;
                blip.RotationFloat = rectangle.Rotation;
                blip.Alpha = 100;
                blip.IsHiddenOnLegend = true;
                blip.IsShortRange = true;
                blips.Add(blip);
                Main.Blips.Add(blip);
            }
        }

        /// <summary>
        /// Toggle(false) hides the turf. Toggle(true) redraws from the stored rectangles, which
        /// also applies the current color and ShowBlipsOnMinimap.
        /// </summary>
        public void Toggle(bool toggle)
        {
            foreach (Blip blip in this.blips)
            {
                Main.Blips.Remove(blip);
                blip.Delete();
            }
            blips.Clear();
            if (toggle)
            {
                DrawBlips();
            }
        }
    }

    /// <summary>
    /// Plain value type holding one parsed rectangle: its position, rotation and size.
    /// </summary>
    public struct Rectangle
    {
        public PointF Position;
        public float Rotation;
        public SizeF Size;

        public Rectangle(PointF position, float rotation, SizeF size)
        {
            this.Position = position;
            this.Rotation = rotation;
            this.Size = size;
        }
    }
}
