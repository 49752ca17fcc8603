/*
 * Lays out rectangular cells in parallel strips over a unitRows by unitColumns area, centred on
 * Origin and rotated by Rotation degrees. Generate clears Cells, fills the strips one by one with
 * cells of random length, and then removes each cell whose IsValid rejects the zone whitelist.
 * Each cell centre is first computed in grid-local coordinates, then rotated and moved into place
 * by RotatePoint.
 */
using GTA.Math;
using System;
using System.Collections.Generic;

namespace RespectMoneyPower.Common.Spatial
{
    [Serializable]
    public class Grid
    {
        private static readonly System.Random random = new System.Random();

        public Vector2 Origin { get; private set; }
        public float Rotation { get; private set; }
        public float UnitSize { get; private set; }
        public List<Cell> Cells { get; private set; }

        public Grid(Vector2 origin, float rotation, float unitSize)
        {
            Origin = origin;
            Rotation = rotation;
            UnitSize = unitSize;
            Cells = new List<Cell>();
        }

        public void Generate(int unitRows, int unitColumns, int minCellUnits, int maxCellUnits, string fixedDimension, string[] zoneWhitelist)
        {
            Cells.Clear();

            // The mode match ignores case, and an unknown mode throws after Cells has already been
            // cleared.
            if (fixedDimension.ToLower() == "width")
            {
                GenerateFixedWidth(unitRows, unitColumns, minCellUnits, maxCellUnits);
            }
            else if (fixedDimension.ToLower() == "height")
            {
                GenerateFixedHeight(unitRows, unitColumns, minCellUnits, maxCellUnits);
            }
            else
            {
                throw new ArgumentException("Invalid fixed dimension. Use 'width' or 'height'.");
            }

            // Filter cells by valid zones
            Cells.RemoveAll(cell => !cell.IsValid(zoneWhitelist));
        }

        private void GenerateFixedWidth(int unitRows, int unitColumns, int minCellUnits, int maxCellUnits)
        {
            // The strip count uses integer division, so leftover units stay uncovered: 10 columns
            // with minCellUnits 3 gives 3 strips covering 9 units.
            for (int col = 0; col < unitColumns / minCellUnits; col++)
            {
                float currentY = 0;

                while (currentY < unitRows * UnitSize)
                {
                    // The upper bound of Next is exclusive, so adding 1 lets a cell reach
                    // maxCellUnits.
                    int cellHeightUnits = random.Next(minCellUnits, maxCellUnits + 1);
                    float cellHeight = cellHeightUnits * UnitSize;

                    // The last cell is trimmed to end exactly at the strip length: with 10 rows
                    // and UnitSize 5 the strip is 50 long, so at currentY 40 a 3-unit cell of
                    // length 15 shrinks to 10.
                    if (currentY + cellHeight > unitRows * UnitSize)
                    {
                        cellHeight = unitRows * UnitSize - currentY;
                        if (cellHeight <= 0) break;
                    }

                    // Local coordinates put the grid centre at zero: strip 1 with minCellUnits 2,
                    // 10 columns and UnitSize 5 has x = (2 + 1) * 5 - 25 = -10.
                    Vector2 localPosition = new Vector2(
                        (col * minCellUnits + minCellUnits / 2f) * UnitSize - unitColumns / 2f * UnitSize,
                        currentY + cellHeight / 2f - unitRows / 2f * UnitSize);

                    // Apply rotation by Rotation
                    Vector2 globalPosition = RotatePoint(localPosition, Origin, Rotation);

                    Cell cell = new Cell(globalPosition, minCellUnits * UnitSize, cellHeight, Rotation);
                    Cells.Add(cell);

                    currentY += cellHeight;
                }
            }
        }

        private void GenerateFixedHeight(int unitRows, int unitColumns, int minCellUnits, int maxCellUnits)
        {
            for (int row = 0; row < unitRows / minCellUnits; row++)
            {
                float currentX = 0;

                while (currentX < unitColumns * UnitSize)
                {
                    // Mirrors the width mode, with rows as strips and columns filled by random
                    // widths.
                    int cellWidthUnits = random.Next(minCellUnits, maxCellUnits + 1);
                    float cellWidth = cellWidthUnits * UnitSize;

                    if (currentX + cellWidth > unitColumns * UnitSize)
                    {
                        cellWidth = unitColumns * UnitSize - currentX;
                        if (cellWidth <= 0) break;
                    }

                    Vector2 localPosition = new Vector2(
                        currentX + cellWidth / 2f - unitColumns / 2f * UnitSize,
                        (row * minCellUnits + minCellUnits / 2f) * UnitSize - unitRows / 2f * UnitSize);

                    // Apply rotation by Rotation
                    Vector2 globalPosition = RotatePoint(localPosition, Origin, Rotation);

                    Cell cell = new Cell(globalPosition, cellWidth, minCellUnits * UnitSize, Rotation);
                    Cells.Add(cell);

                    currentX += cellWidth;
                }
            }
        }

        private Vector2 RotatePoint(Vector2 point, Vector2 origin, float angle)
        {
            // The angle is in degrees and rotates counterclockwise about zero before the shift by
            // origin, so (10, 0) at 90 degrees lands 10 units along +Y from origin.
            double radianAngle = angle * Math.PI / 180.0;
            double cosTheta = Math.Cos(radianAngle);
            double sinTheta = Math.Sin(radianAngle);

            float x = point.X;
            float y = point.Y;

            return new Vector2(
                (float)(x * cosTheta - y * sinTheta + origin.X),
                (float)(x * sinTheta + y * cosTheta + origin.Y)
            );
        }
    }
}
