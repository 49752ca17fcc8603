/*
 * Builds a mission offer panel. It holds a gang-coloured strip with shading, an affiliation line,
 * the member's headshot, a title with wrapped body text on a gradient background, Accept/Decline
 * buttons, and a MissionProfile placed below. The constructor fixes every position from the given
 * top-left point and width. Refresh fills in the texts, tints the strip, sizes the background to
 * the body's line count and moves the profile under it. Icon stays null until the first Refresh,
 * so Draw skips it before then.
 */
using GTA;
using LemonUI;
using LemonUI.Elements;
using LemonUI.Scaleform;
using GTA.UI;
using System.Collections.Generic;
using System.Drawing;
using RespectMoneyPower.Models;
using RespectMoneyPower.Missions;

namespace RespectMoneyPower.View.Components
{
    public class MissionText : IDrawable
    {
        private readonly PointF Position;
        private readonly (ScaledRectangle, ScaledTexture) Banner;
        private Sprite Icon;
        private readonly ScaledText Affiliation;

        public readonly InstructionalButtons Buttons;

        private readonly ScaledTexture Background;
        private readonly (ScaledText, ScaledText) Description;

        public readonly MissionProfile Profile;
        private readonly float Width;
        private const float ICON_SCALE = 65f;

        private readonly List<IDrawable> Components = new List<IDrawable>();

        public MissionText(PointF position, float width)
        {
            // Setup mission text details.
            Profile = new(width);
            // Position is kept as given; the local position below is moved down past the 8-unit
            // strip for all content.
            Position = position;
            Width = width;
            SizeF bannerSize = new(width, 8);
            ScaledRectangle strip = new(position, bannerSize);
            strip.Color = Color.FromArgb(60, 140, 60);
            ScaledTexture shading = new(position, bannerSize, "commonmenu", 
                "gradient_bgd")
            { 
                Color = Color.FromArgb(100, Color.Black)
            };
            Banner = (strip, shading);

            // Setup position for the mission banner.
            position = new(position.X, position.Y + 8);

            // Setup variables for rendering.
            const float bannerHeight = ICON_SCALE;
            // Text starts right of the 65-unit icon slot, plus 6 units of padding.
            float middlePoint = position.X + bannerHeight;
            Affiliation = new ScaledText(new(middlePoint + 6f, position.Y + 6f), string.Empty, 0.355f);

            // Setup mission info values.
            float padding = 6f;
            // The header starts 68 below the content top, just below the 65-unit icon row; with a
            // width of 400 the texts wrap at 388.
            float topOffset = 68f;
            float wrapWidth = width - (padding * 2f);

            // Starts with an empty size; Refresh sets the real height once the text is known.
            Background = new ScaledTexture(position, SizeF.Empty, "commonmenu", "gradient_bgd");
            ScaledText header = new(new PointF(position.X + padding, position.Y + topOffset), string.Empty, 0.525f, (GTA.UI.Font)6) { WordWrap = wrapWidth };
            // The body starts one header line plus 5 units below the header.
            ScaledText body = new(new PointF(position.X + padding, position.Y + topOffset + header.LineHeight + 5f), string.Empty, 0.351f, GTA.UI.Font.ChaletLondon) { WordWrap = wrapWidth };
            Description = (header, body);

            // Buttons.
            InstructionalButton decline = new("Decline", Control.PhoneCancel);
            InstructionalButton accept = new("Accept", Control.PhoneSelect);

            Buttons = new(decline, accept);

            Buttons.Update();
            
            // List order is draw order: the shading goes over the strip, then the background, then
            // the texts on top.
            Components.Add(Banner.Item1);
            Components.Add(Banner.Item2);
            Components.Add(Background);
            Components.Add(Affiliation);
            Components.Add(Description.Item1);
            Components.Add(Description.Item2);
        }

        public void Refresh(string title, string text, Member member, Mission mission)
        {
            Description.Item1.Text = title;
            Description.Item2.Text = text;
            // Recalculated before LineCount is read, so the count reflects the new text rather
            // than the previous one.
            Description.Item2.Recalculate();
            Buttons.Visible = true;

            // Refresh number of lines.
            int lineCount = Description.Item2.LineCount;
            // Refresh available space per each line.
            float lineSpacing = Description.Item2.LineHeight * 1.25f;

            // The gang name goes in upper case on the first line and the member name on the
            // second.
            Affiliation.Text = $"~bold~{member.Gang.Name.ToUpper()}~bold~\n{member.Name}";
            Banner.Item1.Color = member.Gang.Color;

            Icon = member.Headshot;
            Icon.Size = new(ICON_SCALE * 0.666f, ICON_SCALE * 0.666f);
            // Placed at the background's top-left, scaled by 0.666 like its size.
            Icon.Position = new(Background.Position.X * 0.666f, Background.Position.Y * 0.666f);

            // Refresh background size.
            Background.Size = new(Width, 68f + Description.Item1.LineHeight + 5f + (lineCount * lineSpacing) + 5f);

            // Refresh profile.
            Profile.Refresh(mission, new(Background.Position.X, Background.Position.Y + Background.Size.Height + 6));
        }
        /// <summary>
        /// The buttons are drawn on every Draw call, before the panel itself.
        /// </summary>
        public void Draw()
        {
            // Draw buttons.
            Buttons.Draw();
            // Draw all components in display.
            foreach (IDrawable drawable in Components)
                drawable.Draw();
            // Draw face icon.
            if (Icon != null)
                Icon.Draw();
            // Draw profile.
            Profile.Draw();
        }
    }
}
