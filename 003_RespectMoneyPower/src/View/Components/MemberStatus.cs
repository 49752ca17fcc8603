/*
 * Shows one squad member's HUD card: a gradient background, a headshot, a killed overlay and
 * health and armor bars. The owner sets Position, then calls Recalculate to lay every part out
 * relative to it. After that, it calls Update to read the Ped's health and armor into the bars,
 * and Draw to render them. If no headshot texture was available at construction, Draw asks again
 * each frame and lays the card out once one arrives.
 */
using GTA;
using GTA.UI;
using LemonUI;
using LemonUI.Elements;
using RespectMoneyPower.Logic;
using System;
using System.Drawing;
using System.Linq;

namespace RespectMoneyPower.View.Components
{
    public class MemberStatus : IDrawable
    {
        /// <summary>
        /// Side of the square headshot slot and killed overlay, also used as the background height
        /// and as the gap before the bars start.
        /// </summary>
        private const float IconSize = 50f;

        private static readonly SizeF HeadshotSize = new SizeF(33.3f, 33.3f);
        private static readonly float Spacing = 6f;
        /// <summary>
        /// BarHeight also spaces the armor bar: it sits 16 + 5 = 21 units below the health bar.
        /// </summary>
        private const float BarWidth = 125f, BarHeight = 16f;

        public Ped Ped { get; set; }
        public Sprite Headshot { get; set; }
        public readonly ScaledTexture Background = new("heisthud", "main_gradient");
        public readonly ScaledTexture KilledOverlay = new("heisthud", "kiaoverlay");

        public PointF Position = new(1740f, 930f);
        public readonly BarItem HealthBar = new(BarWidth, null, false, BarHeight);
        public readonly BarItem ArmorBar = new(BarWidth, null, true, BarHeight);
        /// <summary>
        /// Only ever set to true, by Update, so once a death is seen the overlay stays.
        /// </summary>
        bool Dead = false;

        public MemberStatus(Ped ped)
        {
            Ped = ped;
            GetHeadshot();
            Background.Heading = -90f;
            ArmorBar.MonochromeColor = (Color.FromArgb(65, 130, 165), Color.FromArgb(35, 75, 100));
            Update();
        }
        public void Update()
        {
            // Update healthbar.
            float health = Math.Max(0f, (float)Ped.Health / Ped.MaxHealth);
            // Clamped at 0 but not at 1: 150 of 200 health gives 0.75, and any negative health
            // gives 0.
            HealthBar.Set(health);
            // Update armorbar.
            ArmorBar.Set(Ped.Armor / 100f);
            // Player is dead.
            if (!Ped.IsAlive)
            {
                Dead = true;
                if (Headshot != null) Headshot.Color = Color.DarkGray;
            }
        }

        /// <summary>
        /// An empty texture name counts as failure and leaves Headshot null, which Draw treats as
        /// "try again".
        /// </summary>
        private void GetHeadshot()
        {
            // Get headshot texture.
            string texture = Main.Headshots.GetTexture(Ped);
            // If successfuly pulled headshot texture, create sprite.
            if (texture != string.Empty)
                Headshot = new Sprite(texture, texture, HeadshotSize, Position);
        }
        public void Recalculate()
        {
            // Locate background position.
            PointF backgroundPosition = new(Position.X - 6f, Position.Y);
            // Recalculate positions.
            Background.Position = backgroundPosition;
            Background.Size = new(240f, IconSize);
            // Unlike the scaled textures, the headshot's coordinates are multiplied by 0.666, the
            // same as in the other panels: the default Position (1740, 930) puts it at (1158.84,
            // 619.71).
            if (Headshot != null) Headshot.Position = new(Position.X * 0.666f, (Position.Y + 0.5f) * 0.666f);
            // Bars begin right of the icon and gap, at X + 56 and Y + 7; by default that is (1796,
            // 937).
            PointF barPosition = new(Position.X + IconSize + Spacing, Position.Y + 7f);
            // Recalculate killed overlay rectangle.
            KilledOverlay.Position = Position; 
            KilledOverlay.Size = new SizeF(IconSize, IconSize);
            // Recalculate health/armor progress bars.
            HealthBar.Recalculate(barPosition, BarWidth);
            ArmorBar.Recalculate(new(barPosition.X, barPosition.Y + BarHeight + 5f), BarWidth);
        }
        public void Draw()
        {
            // Draw background texture.
            Background.Draw();
            // Draw headshot texture.
            if (Headshot != null) Headshot.Draw();
            else
            {
                // Retry the lookup, and recalculate only when it succeeds so the new sprite leaves
                // its raw Position.
                GetHeadshot();
                if (Headshot != null) Recalculate();
            }
            // Drawn after the headshot so it covers it.
            if (Dead) KilledOverlay.Draw();
            // Draw health bar.
            HealthBar.Draw();
            ArmorBar.Draw();
        }
    }
}
