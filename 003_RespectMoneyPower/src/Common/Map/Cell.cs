/*
 * Models one square of the territory grid: its owning gang, a control value that falls while rival
 * peds stand inside and recovers otherwise, and the map blips outlining its edges. CheckCapture is
 * meant to be called repeatedly; each call walks Main.ScriptEntities, adjusts control, and on
 * capture gives the cell to the allowed rival with the most peds inside. SetBorderFlags records
 * which sides lack a same-gang neighbour, and AddBorderBlips turns those flags into area blips, so
 * flags must be set before blips are drawn. Position is the square's centre and Size its side
 * length.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using System.Collections.Generic;
using System.Linq;
using RespectMoneyPower.Models;
using GTA.UI;

namespace RespectMoneyPower.Common.Map
{
    public class Cell
    {
        /// <summary>
        /// Amount control moves per qualifying ped per CheckCapture call; from full control one
        /// rival ped alone needs about 40 calls to take the cell.
        /// </summary>
        private const float CaptureRate = 0.025f;

        public int Row { get; }
        public int Column { get; }
        public Vector2 Position { get; }
        public float Size { get; }
        public Gang Gang { get; set; }
        public bool IsActive { get; set; } = false;
        /// <summary>
        /// Ranges from 0 to 1; 1 means fully held by Gang, and reaching 0 means captured.
        /// </summary>
        private float control = 1f;
        /// <summary>
        /// Starts with every edge bordered until SetBorderFlags clears sides shared with same-gang
        /// neighbours.
        /// </summary>
        private BorderFlags borders = BorderFlags.All;
        /// <summary>
        /// Blips made by AddBorderBlips, kept so the next call can delete them.
        /// </summary>
        private readonly List<Blip> blips = new List<Blip>();

        public Cell(int row, int column, Vector2 position, float size)
        {
            Row = row;
            Column = column;
            Position = position;
            Size = size;
        }

        public bool CheckCapture(List<Gang> allowedGangs)
        {
            bool capture = false;
            bool contested = false;

            foreach(var entity in Main.ScriptEntities)
            {
                // Only living peds that belong to some gang count; other entities are skipped.
                if(entity is Ped ped && ped.IsAlive && Gang.GetPedGang(ped, out var gang))
                {
                    if(IsPointInside((Vector2)ped.Position))
                    {
                        // Each rival ped inside lowers control and each own-gang ped raises it, so
                        // two rivals against one defender net -0.025 per call. Peds of gangs not
                        // in allowedGangs have no effect.
                        if(gang != Gang && allowedGangs.Contains(gang))
                        {
                            control -= CaptureRate;
                            if(control <= 0f)
                            {
                                // Control resets to full at the moment of capture, and any rivals
                                // later in the same loop keep lowering it from there.
                                control = 1f;
                                capture = true;
                            }
                            contested = true;
                        }
                        else if(gang == Gang)
                        {
                            control += CaptureRate;
                            if(control > 1f)
                                control = 1f;
                        }
                    }
                }
            }

            // Regeneration happens only when no rival is inside, on top of any gain from own-gang
            // peds.
            if(!contested)
            {
                if(control < 1)
                {
                    control += CaptureRate;
                    if(control > 1f)
                        control = 1f;
                }
            }

            if(capture)
            {
                // The new owner is decided by a fresh count of living allowed rival peds in the
                // cell at this moment.
                var newGang = GetCapturingGang(allowedGangs);
                SetGang(newGang);
                return true;
            }

            return false;
        }

        public List<Vector2> GetCorners()
        {
            float halfSize = Size / 2f;
            // Corners come with lower Y first: bottom-left, bottom-right, top-left, top-right;
            // IsPointInside reorders them.
            var corners = new List<Vector2>
            {
                new Vector2(Position.X - halfSize, Position.Y - halfSize),
                new Vector2(Position.X + halfSize, Position.Y - halfSize),
                new Vector2(Position.X - halfSize, Position.Y + halfSize),
                new Vector2(Position.X + halfSize, Position.Y + halfSize)
            };

            return corners;
        }

        public Vector3 GetClosestStreetPosition()
        {
            return World.GetNextPositionOnStreet(Position);
        }

        private Gang GetCapturingGang(List<Gang> allowedGangs)
        {
            var controlCount = new Dictionary<Gang, int>();

            foreach(var entity in Main.ScriptEntities)
            {
                if(entity is Ped ped && ped.IsAlive && Gang.GetPedGang(ped, out var gang))
                {
                    if(IsPointInside((Vector2)ped.Position))
                    {
                        if(gang != Gang && allowedGangs.Contains(gang))
                        {
                            if(!controlCount.ContainsKey(gang))
                            {
                                controlCount[gang] = 0;
                            }

                            controlCount[gang]++;
                        }
                    }
                }
            }

            // Highest count wins; OrderByDescending is stable, so ties keep the order in which the
            // dictionary returns the gangs.
            return controlCount.OrderByDescending(g => g.Value).FirstOrDefault().Key;
        }

        private bool IsPointInside(Vector2 point)
        {
            // Swapping the last two corners gives the loop (-,-), (+,-), (+,+), (-,+) that the
            // even-odd test walks.
            var vertices = GetCorners();
            // Order the corners around the square
            vertices.Reverse(2, 2);
            // Flips once for each edge crossed by a ray from the point toward larger X; for this
            // square an odd count means the point lies between the left and right edges and within
            // the Y span.
            bool inside = false;
            for (int i = 0, j = vertices.Count - 1; i < vertices.Count; j = i++)
            {
                //Ray casting algorithm
                if ((vertices[i].Y > point.Y) != (vertices[j].Y > point.Y) && point.X < (vertices[j].X - vertices[i].X) * (point.Y - vertices[i].Y) / (vertices[j].Y - vertices[i].Y) + vertices[i].X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        private void SetGang(Gang gang)
        {
            // The ticker names the street at the cell's centre.
            Gang = gang;

            var streetName = World.GetStreetName(Position);
            Notification.PostTicker($"{gang.Name} has captured a territory on ~y~{streetName}!", true, true);
        }

        public bool GetBorderFlag(BorderFlags flag)
        {
            // True only when every bit of flag is set, so a combined flag needs all its sides.
            return (borders & flag) == flag;
        }

        public void SetBorderFlag(BorderFlags flag, bool toggle)
        {
            if(toggle)
            {
                borders |= flag;
            }
            else
            {
                borders &= ~flag;
            }
        }

        public bool IsBordered()
        {
            // True when at least one edge or corner still lacks a same-gang neighbour.
            return borders != 0;
        }

        public void SetBorderFlags(List<Cell> neighbors)
        {
            // Resetting to All first keeps a side bordered unless a same-gang neighbour lies that
            // way, including sides with no neighbour at all.
            borders = BorderFlags.All;
            foreach(var cell in neighbors)
            {
                if(cell.Gang == Gang)
                {
                    // The direction comes from the signs of the centre difference: a neighbour at
                    // Position plus (0, 100) clears Top, and one at (-100, 100) clears TopLeft.
                    var deltaPosition = cell.Position - Position;
                    if(deltaPosition.X == 0 && deltaPosition.Y > 0)
                        borders &= ~BorderFlags.Top;
                    else if(deltaPosition.X == 0 && deltaPosition.Y < 0)
                        borders &= ~BorderFlags.Bottom;
                    else if(deltaPosition.X > 0 && deltaPosition.Y == 0)
                        borders &= ~BorderFlags.Right;
                    else if(deltaPosition.X < 0 && deltaPosition.Y == 0)
                        borders &= ~BorderFlags.Left;
                    else if(deltaPosition.X < 0 && deltaPosition.Y > 0)
                        borders &= ~BorderFlags.TopLeft;
                    else if(deltaPosition.X > 0 && deltaPosition.Y > 0)
                        borders &= ~BorderFlags.TopRight;
                    else if(deltaPosition.X < 0 && deltaPosition.Y < 0)
                        borders &= ~BorderFlags.BottomLeft;
                    else if(deltaPosition.X > 0 && deltaPosition.Y < 0)
                        borders &= ~BorderFlags.BottomRight;
                }
            }
        }

        public void AddBorderBlips()
        {
            // Old blips are deleted and unregistered so repeated calls do not stack outlines.
            if(blips.Any())
            {
                foreach(var blip in blips)
                {
                    blip.Delete();
                    Main.Blips.Remove(blip);
                }
            }

            blips.Clear();

            // With Size 100: petsize 25, petOffset and lineOffset 37.5, petsizeSmall 75; a 25-wide
            // strip centred 37.5 from the centre covers the outer quarter of the cell.
            float petsize = Size / 4f;
            float petOffset = petsize * 1.5f;
            float petsizeSmall = petsize * 3f;

            float lineOffset = petsize * 1.5f;

            // Two opposite bordered sides are drawn as one blip over the whole cell rather than as
            // separate strips.
            if((borders & (BorderFlags.Top | BorderFlags.Bottom)) == (BorderFlags.Top | BorderFlags.Bottom) || (borders & (BorderFlags.Left | BorderFlags.Right)) == (BorderFlags.Left | BorderFlags.Right))
            {
                blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Position.X, Position.Y, 0f, Size, Size));
            }
            else
            {
                // These record which strips were drawn so the corner squares below are skipped
                // where a strip already covers that corner.
                bool t = false, b = false, l = false, r = false;

                if(GetBorderFlag(BorderFlags.Top))
                {
                    blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Position.X, Position.Y + petOffset, 0f, Size, petsize));
                    t = true;

                    if(GetBorderFlag(BorderFlags.Left))
                    {
                        // The 75-long side strip is shifted 12.5 away from the top strip, so with
                        // Size 100 it covers the left edge from Y-50 to Y+25, meeting the top
                        // strip without overlap.
                        blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Position.X - lineOffset, Position.Y - petsize / 2f, 0f, petsize, petsizeSmall));
                        l = true;
                    }
                    else if(GetBorderFlag(BorderFlags.Right))
                    {
                        blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Position.X + lineOffset, Position.Y - petsize / 2f, 0f, petsize, petsizeSmall));
                        r = true;
                    }
                }
                else if(GetBorderFlag(BorderFlags.Bottom))
                {
                    blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Position.X, Position.Y - petOffset, 0f, Size, petsize));
                    b = true;

                    if(GetBorderFlag(BorderFlags.Left))
                    {
                        blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Position.X - lineOffset, Position.Y + petsize / 2f, 0f, petsize, petsizeSmall));
                        l = true;
                    }
                    else if(GetBorderFlag(BorderFlags.Right))
                    {
                        blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Position.X + lineOffset, Position.Y + petsize / 2f, 0f, petsize, petsizeSmall));
                        r = true;
                    }
                }
                else if(GetBorderFlag(BorderFlags.Left))
                {
                    blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Position.X - petOffset, Position.Y, 0f, petsize, Size));
                    l = true;
                }
                else if(GetBorderFlag(BorderFlags.Right))
                {
                    blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Position.X + petOffset, Position.Y, 0f, petsize, Size));
                    r = true;
                }

                // A corner square is added only where neither adjacent strip was drawn; a cell
                // bordered only at TopLeft gets just a 25 by 25 square there.
                if(!t && GetBorderFlag(BorderFlags.TopLeft) && !l)
                {
                    blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Position.X - lineOffset, Position.Y + lineOffset, 0f, petsize, petsize));
                }

                if(!t && GetBorderFlag(BorderFlags.TopRight) && !r)
                {
                    blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Position.X + lineOffset, Position.Y + lineOffset, 0f, petsize, petsize));
                }

                if(!b && GetBorderFlag(BorderFlags.BottomLeft) && !l)
                {
                    blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Position.X - lineOffset, Position.Y - lineOffset, 0f, petsize, petsize));
                }

                if(!b && GetBorderFlag(BorderFlags.BottomRight) && !r)
                {
                    blips.Add(Function.Call<Blip>(Hash.ADD_BLIP_FOR_AREA, Position.X + lineOffset, Position.Y - lineOffset, 0f, petsize, petsize));
                }
            }

            foreach(var blip in blips)
            {
                // Blips are half transparent, hidden from the legend and coloured for the owning
                // gang, so Gang must be set when this runs.
                blip.DisplayType = BlipDisplayType.MainMapSelectable;
                blip.IsHiddenOnLegend = true;
                blip.Alpha = 125;
                blip.Color = Gang.BlipColor;
                Main.Blips.Add(blip);
            }
        }
    }
}
