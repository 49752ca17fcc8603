/*
 * A Cell owned by a gang that works out which of its four sides and four corners face no same-gang
 * neighbor, and draws map blips along those edges. SetBorderFlags first sets every flag, then
 * clears each one that has a same-gang neighbor. AddBorderBlips then replaces the current blips
 * with strips and squares in the gang's color. Blips and flags are not serialized, so after
 * deserialization Initialize must run before AddBorderBlips, which reads the blip list. SetGang
 * resets InfluenceLevels to the new owner alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;
using GTA;
using GTA.Native;
using RespectMoneyPower.Models;

namespace RespectMoneyPower.Common.Spatial
{
    [Serializable]
    public class TerritoryCell : Cell
    {
        /// <summary>
        /// Blips currently drawn for this cell. Each call to AddBorderBlips deletes and replaces
        /// them.
        /// </summary>
        [NonSerialized]
        private List<Blip> blips;
        /// <summary>
        /// A set bit means that side or corner faces no same-gang neighbor.
        /// </summary>
        [NonSerialized]
        private BorderFlags borders;
        public Gang Gang { get; private set; }
        public Dictionary<Gang, float> InfluenceLevels { get; private set; }

        public TerritoryCell(Vector2 position, float width, float height, float rotation, Gang gang)
            : base(position, width, height, rotation)
        {
            Gang = gang;
            // Starts empty. The owning gang gets an entry only through SetGang.
            InfluenceLevels = new Dictionary<Gang, float>();
            Initialize();
        }
        /// <summary>
        /// Restores the non-serialized fields: a new empty blip list and every border flag set.
        /// </summary>
        public void Initialize()
        {
            blips = new List<Blip>();
            borders = BorderFlags.All;
        }
        /// <summary>
        /// Changing owner discards every gang's influence and gives the new gang a level of 1.
        /// </summary>
        public void SetGang(Gang gang)
        {
            Gang = gang;
            InfluenceLevels.Clear();
            InfluenceLevels.Add(gang, 1);
        }
        /// <summary>
        /// True only when every bit of flag is set, so a combined flag needs all of its parts.
        /// </summary>
        public bool GetBorderFlag(BorderFlags flag)
        {
            return (borders & flag) == flag;
        }
        public void SetBorderFlag(BorderFlags flag, bool toggle)
        {
            if (toggle) borders |= flag;
            else borders &= ~flag;
        }
        /// <summary>
        /// True while at least one side or corner still faces no same-gang neighbor.
        /// </summary>
        public bool IsBordered()
        {
            return borders != 0;
        }
        /// <summary>
        /// Neighbors are classified by the sign of the center offset, with +Y as Top. A side counts
        /// only when one component is exactly 0, so a neighbor off by any fraction is taken as a
        /// corner. Rotation is ignored, and a neighbor at the same center clears nothing.
        /// </summary>
        public void SetBorderFlags(List<TerritoryCell> neighbors)
        {
            borders = BorderFlags.All;

            foreach (var neighbor in neighbors)
            {
                if (neighbor.Gang == Gang)
                {
                    Vector2 diff = (neighbor.Center - Center);

                    if (diff.X == 0 && diff.Y > 0) borders &= ~BorderFlags.Top;
                    else if (diff.X == 0 && diff.Y < 0) borders &= ~BorderFlags.Bottom;
                    else if (diff.X > 0 && diff.Y == 0) borders &= ~BorderFlags.Right;
                    else if (diff.X < 0 && diff.Y == 0) borders &= ~BorderFlags.Left;
                    else if (diff.X < 0 && diff.Y > 0) borders &= ~BorderFlags.TopLeft;
                    else if (diff.X > 0 && diff.Y > 0) borders &= ~BorderFlags.TopRight;
                    else if (diff.X < 0 && diff.Y < 0) borders &= ~BorderFlags.BottomLeft;
                    else if (diff.X > 0 && diff.Y < 0) borders &= ~BorderFlags.BottomRight;
                }
            }
        }
        public void AddBorderBlips()
        {
            if (blips.Any()) foreach (Blip b in blips) b.Delete();
            blips.Clear();

            // Define blip dimensions
            float blipWidth = Width / 2;
            // Example for Width 100: short length 25, far offset 37.5, long length 75 and long
            // close offset 37.5. The top strip then spans Y+25 to Y+50, and a left strip drawn
            // with it spans Y-50 to Y+25.
            float blipShortLen = Width / 4;
            float blipShortFarOffset = blipShortLen * 1.5f;
            float blipLongLen = blipShortLen * 3;
            float blipShortCloseOffset = blipShortLen / 2;
            float blipLongCloseOffset = (blipShortLen * 1.5f);

            // Check if both top and bottom flags are set, or both left and right flags are set
            if ((borders & (BorderFlags.Top | BorderFlags.Bottom)) == (BorderFlags.Top | BorderFlags.Bottom) ||
                (borders & (BorderFlags.Left | BorderFlags.Right)) == (BorderFlags.Left | BorderFlags.Right))
            {
                // Create a full-cell blip
                blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Center.X, Center.Y, 0f, Width, Width));
            }
            else
            {
                // Reached only when opposite sides are not both set; the full blip above is
                // square, using Width for both sides. Top is checked before Bottom, and a lone
                // Left or Right strip is drawn only when neither is set.
                bool bordersTop = false;
                bool bordersBottom = false;
                bool bordersLeft = false;
                bool bordersRight = false;

                // Check top border
                if (GetBorderFlag(BorderFlags.Top))
                {
                    // Full-width strip along the top edge, a quarter of Width thick.
                    blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Center.X, Center.Y + blipShortFarOffset, 0f, Width, blipShortLen));
                    bordersTop = true;
                    if (GetBorderFlag(BorderFlags.Left))
                    {
                        // Side strip beside the top strip, three quarters of Width long and
                        // shifted down so the two meet without overlapping.
                        blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Center.X - blipLongCloseOffset, Center.Y - blipShortLen / 2, 0f, blipShortLen, blipLongLen));
                        bordersLeft = true;
                    }
                    else if (GetBorderFlag(BorderFlags.Right))
                    {
                        blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Center.X + blipLongCloseOffset, Center.Y - blipShortLen / 2, 0f, blipShortLen, blipLongLen));
                        bordersRight = true;
                    }
                }
                else if (GetBorderFlag(BorderFlags.Bottom))
                {
                    // Mirror of the top case: the strip sits below the center, and any side strip
                    // shifts up.
                    blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Center.X, Center.Y - blipShortFarOffset, 0f, Width, blipShortLen));
                    bordersBottom = true;
                    if (GetBorderFlag(BorderFlags.Left))
                    {
                        blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Center.X - blipLongCloseOffset, Center.Y + blipShortLen / 2, 0f, blipShortLen, blipLongLen));
                        bordersLeft = true;
                    }
                    else if (GetBorderFlag(BorderFlags.Right))
                    {
                        blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Center.X + blipLongCloseOffset, Center.Y + blipShortLen / 2, 0f, blipShortLen, blipLongLen));
                        bordersRight = true;
                    }
                }
                else if (GetBorderFlag(BorderFlags.Left))
                {
                    // With no top or bottom strip, a left or right strip runs the full Width on
                    // its own.
                    blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Center.X - blipShortFarOffset, Center.Y, 0f, blipShortLen, Width));
                    bordersLeft = true;
                }
                else if (GetBorderFlag(BorderFlags.Right))
                {
                    blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Center.X + blipShortFarOffset, Center.Y, 0f, blipShortLen, Width));
                    bordersRight = true;
                }

                // Check for corner borders
                if (!bordersTop && GetBorderFlag(BorderFlags.TopLeft) && !bordersLeft)
                {
                    // Corner squares, a quarter of Width on each side, are drawn only where
                    // neither adjacent strip was drawn.
                    blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Center.X - blipLongCloseOffset, Center.Y + blipLongCloseOffset, 0f, blipShortLen, blipShortLen));
                }

                if (!bordersTop && GetBorderFlag(BorderFlags.TopRight) && !bordersRight)
                {
                    blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Center.X + blipLongCloseOffset, Center.Y + blipLongCloseOffset, 0f, blipShortLen, blipShortLen));
                }

                if (!bordersBottom && GetBorderFlag(BorderFlags.BottomLeft) && !bordersLeft)
                {
                    blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Center.X - blipLongCloseOffset, Center.Y - blipLongCloseOffset, 0f, blipShortLen, blipShortLen));
                }

                if (!bordersBottom && GetBorderFlag(BorderFlags.BottomRight) && !bordersRight)
                {
                    blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Center.X + blipLongCloseOffset, Center.Y - blipLongCloseOffset, 0f, blipShortLen, blipShortLen));
                }
            }

            // Set common blip properties
            foreach (var blip in blips)
            {
                blip.Rotation = (int)Rotation;
                blip.RotationFloat = Rotation;
                blip.DisplayType = BlipDisplayType.MainMapSelectable;
                blip.IsHiddenOnLegend = true;
                blip.Alpha = 125;
                // Each blip takes the gang's color and is also kept in Main.Blips, outside this
                // cell's own list.
                blip.Color = Gang.BlipColor;
                Main.Blips.Add(blip);
            }
        }
    }
}
