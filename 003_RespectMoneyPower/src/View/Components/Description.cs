/*
 * Draws a stat card below a LemonUI menu for a crew member, recruit or zone. The card has an icon
 * box with a headshot or zone sprite, a dark container of stacked bar and text items, and, for
 * non-zone types, two small health and armour bars under the icon. The DescriptionType chosen at
 * construction fixes which items exist and how wide they are, and the banner variant becomes the
 * menu's banner instead. A Set overload fills the values, Recalculate(menu) lays everything out
 * below the menu's visible rows, and Draw paints components, then items, then the icon.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using GTA.UI;
using LemonUI.Elements;
using LemonUI.Menus;
using RespectMoneyPower.Models;

namespace RespectMoneyPower.View.Components
{

    public class Description : LemonUI.IDrawable
    {
        /// <summary>
        /// Container is the dark gradient body; Top is the thin or banner strip above it.
        /// </summary>
        private readonly (ScaledTexture Container, ScaledRectangle Top) Container;
        /// <summary>
        /// Dark backing under the icon box for the two stat bars; only the Default type draws it.
        /// </summary>
        private readonly ScaledRectangle BarDisplay;

        private Sprite Icon;
        /// <summary>
        /// Zone sprite. IsCustomSprite decides whether this or the headshot Icon is drawn.
        /// </summary>
        private CustomSprite CustomIcon;
        /// <summary>
        /// Icon position computed by Recalculate and kept so that Set(Zone) can place a newly
        /// assigned sprite.
        /// </summary>
        private PointF SpritePosition;
        private bool IsCustomSprite;

        private readonly bool IsBanner;
        private readonly DescriptionType Type;

        private ScaledRectangle IconBox;
        private readonly float Spacing;

        /// <summary>
        /// Only created for the Zone type, so Set(Zone) requires that type.
        /// </summary>
        public readonly TextItem Supply;
        /// <summary>
        /// Hustle, Combat and, except for zones, Respect. A zone's two bars are retitled Coverage
        /// and Opposition in Set(Zone).
        /// </summary>
        public readonly BarItem[] Bars;
        /// <summary>
        /// Health and armour bars under the icon; null for the Zone type.
        /// </summary>
        public readonly BarItem[] Stats;
        public readonly List<CustomItem> Items = new List<CustomItem>();
        private readonly List<LemonUI.IDrawable> Components = new List<LemonUI.IDrawable>();

        public bool Enabled = true;

        /// <summary>
        /// Set when the shown ped is dead, so that Draw adds the overlay on top of the icon.
        /// </summary>
        bool DeadMember = false;
        readonly ScaledTexture DeathTexture = new ScaledTexture("heisthud", "kiaoverlay");

        public Description(NativeMenu menu, DescriptionType type)
        {
            Type = type;

            IconBox = new ScaledRectangle(PointF.Empty, new SizeF(73, 73));
            // Every type except Default takes the full menu width; Default leaves room for the
            // 73-wide icon box and a 5-unit gap.
            var width = Type is not DescriptionType.Default || Type is DescriptionType.Zone ? menu.Width : menu.Width - IconBox.Size.Width - 5;
            var isBanner = Type is DescriptionType.Banner;
            // The top strip is 8 tall for a banner and 3 otherwise.
            var height = isBanner ? 8 : 3;
            var color = isBanner ? Color.FromArgb(60, 140, 60) : Color.Black;
            Container = (new ScaledTexture(PointF.Empty, new SizeF(width, 100), "commonmenu", "gradient_bgd")
            { Color = Color.FromArgb(200, Color.Black) },
                new ScaledRectangle(PointF.Empty, new SizeF(width, height)) { Color = color,});
            Components.Add(Container.Container);
            Components.Add(Container.Top);

            BarDisplay = new ScaledRectangle(PointF.Empty, new SizeF(width, height))
            { Color = Color.FromArgb(125, Color.Black) };
            if (Type == DescriptionType.Default) Components.Add(BarDisplay);

            // For non-Default types the bars are narrowed to the container width less the icon box
            // and gap, so bar widths match across types.
            if (Type != DescriptionType.Default)
                width = Container.Container.Size.Width - IconBox.Size.Width - 5;

            // Zones get two bars and the other types three; the indexing below depends on this
            // count.
            Bars = new BarItem[Type == DescriptionType.Zone ? 2 : 3]; 
            Bars[0] = new BarItem(width / 2, "Hustle", false, 9f);
            Bars[1] = new BarItem(width / 2, "Combat", false, 9f);
            if (Type != DescriptionType.Zone)
                Bars[2] = new BarItem(width / 2, "Respect", false, 9f);

            // Supply is added first so it stacks above the bars. Zone items are spaced 9 apart,
            // others 10.
            if(Type == DescriptionType.Zone)
            {
                Supply = new TextItem("Supply");
                Items.Add(Supply);
                Spacing = 9;
            }
            else
            {
                Spacing = 10;
            }

            Items.Add(Bars[0]);
            Items.Add(Bars[1]);
            if(Type != DescriptionType.Zone)
                Items.Add(Bars[2]);

            if (Type != DescriptionType.Zone)
            {
                Stats = new BarItem[2];
                // The stat bars span roughly the icon box: 81 wide for Default, 83 otherwise.
                var statWidth = Type is DescriptionType.Default ? IconBox.Size.Width + 8 : IconBox.Size.Width + 10;
                Stats[0] = new BarItem(statWidth, null, false, 9.5f, UI.DefaultBarColors);
                Stats[1] = new BarItem(statWidth, null, false, 9.5f, UI.DefaultBarColors);
                Components.Add(Stats[0]);
                Components.Add(Stats[1]);
            }

            // Banner layout is done once here, relative to the container's position at this
            // moment. For banners, Recalculate later moves only the headshot and the death
            // overlay.
            if (isBanner)
            {
                menu.Banner = Container.Container;
                var pos = Container.Container.Position;
                IconBox.Position = pos;
                var x = IconBox.Position.X + IconBox.Size.Width + 5;
                var y = Container.Container.Position.Y + 3;
                Bars[0].Recalculate(new PointF(x, y), width);
                // Each bar sits one bar height plus Spacing below the previous one.
                Bars[1].Recalculate(new PointF(x, y + Bars[0].GetHeight() + Spacing), width);
                Bars[2].Recalculate(new PointF(x, y + (Bars[1].GetHeight() + Spacing) * 2), width);

                if (Type != DescriptionType.Zone)
                {
                    Stats[0].Position(PointF.Empty, new PointF(IconBox.Position.X + 2, IconBox.Position.Y + IconBox.Size.Height + 3));
                    Stats[1].Position(PointF.Empty, new PointF(IconBox.Position.X + 2, IconBox.Position.Y + IconBox.Size.Height + 3 + 11.5f));
                }

                // The strip and its darkening texture sit 8 above the container, which is the
                // banner strip's height.
                var stripPosition = new PointF(Container.Container.Position.X, Container.Container.Position.Y - 8);
                Container.Top.Position = stripPosition;

                SeparatorTexture = new ScaledTexture("commonmenu", "gradient_bgd")
                {
                    Heading = -180,
                    Color = Color.FromArgb(100, Color.Black),
                    Position = stripPosition,
                    Size = new SizeF(menu.Width, 8),
                };
                Components.Add(SeparatorTexture);

                IsBanner = true;
            }

        }

        ScaledTexture SeparatorTexture;

        /// <summary>
        /// Reattaches the container as the menu's banner.
        /// </summary>
        public void SetAsBanner(NativeMenu menu)
        {
            menu.Banner = Container.Container;
        }

        /// <summary>
        /// Requires a non-Zone type, since Bars[2] and Stats exist only then. Health becomes a 0..1
        /// fraction, so 150 of 200 gives 0.75, and armour is divided by 100, so 50 armour fills
        /// half the bar.
        /// </summary>
        public void Set(CrewMember member)
        {
            Icon = member.Headshot;
            if(member.Ped.IsDead)
            {
                Icon.Color = Color.DarkGray;
                DeadMember = true;
            }
            else
            {
                Icon.Color = Color.White;
                DeadMember = false;
            }
            Bars[0].Set(member.Stats.Hustle, true, false);
            Bars[1].Set(member.Stats.Combat, true, false);
            Bars[2].Set(member.Stats.Respect, true, false);
            Stats[0].Set((float)member.Ped.Health / (float)member.Ped.MaxHealth, false, false);
            // Armour uses a fixed blue colour pair instead of the default bar colours.
            Stats[1].Monochrome = true;
            Stats[1].MonochromeColor = (Color.FromArgb(65, 130, 165), Color.FromArgb(35, 75, 100));
            Stats[1].Set(member.Ped.Armor / 100f, false, false);
            // Switches Draw back to the headshot after a zone was shown.
            IsCustomSprite = false;
        }
        /// <summary>
        /// Fills the card the same way as the crew member overload, but for a recruit.
        /// </summary>
        public void Set(Recruit member)
        {
            Icon = member.Headshot;
            if (member.Ped.IsDead)
            {
                Icon.Color = Color.DarkGray;
                DeadMember = true;
            }
            else
            {
                Icon.Color = Color.White;
                DeadMember = false;
            }
            Bars[0].Set(member.Stats.Hustle, true, false);
            Bars[1].Set(member.Stats.Combat, true, false);
            Bars[2].Set(member.Stats.Respect, true, false);
            Stats[0].Set((float)member.Ped.Health / (float)member.Ped.MaxHealth, false, false);
            Stats[1].Monochrome = true;
            Stats[1].MonochromeColor = (Color.FromArgb(65, 130, 165), Color.FromArgb(35, 75, 100));
            Stats[1].Set(member.Ped.Armor / 100f, false, false);
            IsCustomSprite = false;
        }
        /// <summary>
        /// Needs the Zone type, since Supply exists only then. SpritePosition comes from the last
        /// Recalculate, so call that first, or again, to place the sprite.
        /// </summary>
        public void Set(Zone zone)
        {
            CustomIcon = zone.Sprite;
            IsCustomSprite = true;
            CustomIcon.Position = SpritePosition;
            // Supply is truncated to a whole percent and turns red above 100: 120.7 shows 120% in
            // red, while 100 stays white smoke.
            var supply = (int)zone.SupplyPercentage;
            Supply.Set(supply + "%");
            Supply.AltTitle.Color = supply > 100 ? Color.Red : Color.WhiteSmoke;
            
            Bars[0].Monochrome = true;
            Bars[0].Title.Text = "Coverage";
            Bars[0].Set(zone.Coverage, true, false);
            Bars[1].Monochrome = true;
            Bars[1].MonochromeColor = (Color.FromArgb(190, 30, 30), Color.FromArgb(105, 25, 25));
            Bars[1].Set(zone.Opposition, true, false);
            Bars[1].Title.Text = "Opposition";
        }

        /// <summary>
        /// For non-banner types everything is placed below the menu's visible rows. For a banner,
        /// only the headshot and the death overlay follow the container.
        /// </summary>
        public void Recalculate(NativeMenu menu)
        {
            if (!IsBanner)
            {
                // With 3 visible items, the icon box top ends up (3+1)*37.4+5.5 = 155.1 below the
                // banner's bottom.
                var count = Math.Min(menu.Items.Count, menu.MaxItems);
                var rowsHeight = (count + 1) * 37.4f;
                var pos = menu.Banner.Position;
                IconBox.Position = new PointF(pos.X, pos.Y + menu.Banner.Size.Height + rowsHeight + 5.5f);
                var y = Type == DescriptionType.Zone ? 3f : 0f;
                // Icons use a 2/3 scale of these coordinates, so both axes are multiplied by
                // 0.666. Zone sprites sit 3 lower.
                SpritePosition = new PointF(pos.X * 0.666f, (pos.Y + menu.Banner.Size.Height + rowsHeight + 5.5f + y) * 0.666f);

                if (Icon != null)
                {
                    Icon.Size = Main.HeadshotSizeDefault;
                    Icon.Position = SpritePosition;
                    DeathTexture.Size = new SizeF(63, 63);
                    // The overlay is 10 smaller than the 73 box and inset by 5, so it covers the
                    // headshot area.
                    DeathTexture.Position = new PointF(IconBox.Position.X + 5, IconBox.Position.Y + 5);
                }
                if(CustomIcon != null)
                {
                    CustomIcon.Position = SpritePosition;
                }

                // This provisional height is replaced after the item loop below.
                Container.Container.Size = new SizeF(Container.Container.Size.Width, Items.Count * (34.7f));
                // Non-zone containers start to the right of the icon box; the zone container
                // starts at the menu's left edge.
                var x = Type != DescriptionType.Zone ? IconBox.Position.X + IconBox.Size.Width + 5 : pos.X;
                Container.Top.Position = new PointF(x, IconBox.Position.Y);
                Container.Container.Position = new PointF(x, IconBox.Position.Y + 3);

                // Default items start 5 to the right of the icon box and are the menu width minus
                // 73 wide. Other types start at the box edge and are 5 wider.
                x = IconBox.Position.X + IconBox.Size.Width;
                x += Type is DescriptionType.Default ? 5 : 0;
                var width = menu.Width - IconBox.Size.Width;
                width += Type is DescriptionType.Default ? 0 : 5;
                var itemY = Container.Container.Position.Y + 3;

                y = 0;
                var height = 9f;
                // Same stacking as CustomPanel, but the first item sits at offset 0 and 3 is
                // trimmed. Two 20-high items with Spacing 10 sit at 0 and 30, and the container
                // ends 9+30+30-3 = 66 tall.
                for (var i = 0; i < Items.Count; i++)
                {
                    height += Items[i].GetHeight() + Spacing;
                    y += i > 0 ? Items[i - 1].GetHeight() + Spacing : 0;
                    Items[i].Recalculate(new PointF(x, itemY + y), width);
                }

                height -= 3;
                Container.Container.Size = new SizeF(Container.Container.Size.Width, height);

                // The dark backing is 25 tall and sits 5 below the box; the stat bars sit 7 and
                // 18.5 below the box.
                BarDisplay.Size = new SizeF(IconBox.Size.Width, 25);
                BarDisplay.Position = new PointF(IconBox.Position.X, IconBox.Position.Y + IconBox.Size.Height + 5);
                if (Type != DescriptionType.Zone)
                {
                    Stats[0].Position(PointF.Empty, new PointF(IconBox.Position.X + 2, IconBox.Position.Y + IconBox.Size.Height + 7));
                    Stats[1].Position(PointF.Empty, new PointF(IconBox.Position.X + 2, IconBox.Position.Y + IconBox.Size.Height + 7 + 11.5f));
                }
            }
            else
            {
                if (Icon != null)
                {
                    Icon.Size = Main.HeadshotSizeDefault;
                    // For a banner, the headshot is tied to the container's top-left corner, again
                    // at 2/3 scale.
                    Icon.Position = new PointF(Container.Container.Position.X * 0.666f, Container.Container.Position.Y * 0.666f);
                    DeathTexture.Size = new SizeF(63, 63);
                    DeathTexture.Position = new PointF(Container.Container.Position.X + 5, Container.Container.Position.Y + 5);
                }
            }
        }

        public void Draw()
        {
            // Components are drawn first, then items, and the icon with its death overlay last, so
            // the icon is on top.
            if (Enabled)
            {
                foreach (var component in Components)
                {
                    component.Draw();
                }
                foreach (var item in Items)
                {
                    item.Draw();
                }
                if (IsCustomSprite)
                {
                    CustomIcon.Draw();
                }
                else
                {
                    if (Icon != null)
                    {
                        Icon.Draw();
                        if (DeadMember)
                        {
                            DeathTexture.Draw();
                        }
                    }
                }
            }
        }
    }
}
