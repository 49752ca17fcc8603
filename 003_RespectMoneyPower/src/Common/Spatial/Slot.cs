/*
 * A square of a two-dimensional occupancy grid indexed as [row, column]. It can list its in-bounds
 * four-way neighbors and the free rectangular areas that can grow diagonally from it. Both methods
 * only read the grid they are given. Because Slot is a struct, the neighbors returned are copies,
 * so setting IsOccupied on them leaves the grid unchanged.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace RespectMoneyPower.Common.Spatial
{
    public struct Slot
    {
        public bool IsOccupied { get; set; }
        public int Row { get; private set; }
        public int Column { get; private set; }

        public Slot(int row, int column)
        {
            Row = row;
            Column = column;
            IsOccupied = false;
        }

        public IEnumerable<Slot> GetNeighbors(Slot[,] grid)
        {
            int rows = grid.GetLength(0);
            int cols = grid.GetLength(1);

            // Offsets are row then column, giving up, right, down and left. Off-grid positions are
            // skipped, so a corner slot yields two neighbors.
            var directions = new[]
            {
                (dx: -1, dy: 0),
                (dx: 0, dy: 1),
                (dx: 1, dy: 0),
                (dx: 0, dy: -1)
            };

            foreach (var dir in directions)
            {
                int newRow = Row + dir.dx;
                int newCol = Column + dir.dy;

                if (newRow >= 0 && newRow < rows && newCol >= 0 && newCol < cols)
                {
                    yield return grid[newRow, newCol];
                }
            }
        }

        /// <summary>
        /// For each diagonal, grows a square one step at a time up to maxSize and keeps the largest
        /// free width and height. Example: on a free 3x3 grid with maxSize 2, slot (0,0) gets only
        /// (2,2), while slot (1,1) gets (±1,±1) four times because step 2 leaves the grid.
        /// </summary>
        public List<(int width, int height)> GetExpandableAreas(Slot[,] grid, int maxSize)
        {
            var gridHeight = grid.GetLength(0);
            var gridWidth = grid.GetLength(1);
            var expandableAreas = new List<(int width, int height)>();

            var diagonalDirections = new[]
            {
                (dr: -1, dc: -1),
                (dr: -1, dc: 1),
                (dr: 1, dc: -1),
                (dr: 1, dc: 1)
            };

            foreach (var neighbor in diagonalDirections)
            {
                int offsetDirectionRow = neighbor.dr;
                int offsetDirectionColumn = neighbor.dc;
                int maxWidth = maxSize;
                int maxHeight = maxSize;

                for (int i = 1; i <= maxSize; i++)
                {
                    int checkRow = Row + (i * offsetDirectionRow);
                    int checkCol = Column + (i * offsetDirectionColumn);

                    // Leaving the grid caps both sizes at the last step that fit.
                    if (checkRow < 0 || checkRow >= gridHeight ||
                        checkCol < 0 || checkCol >= gridWidth)
                    {
                        maxWidth = Math.Min(maxWidth, i - 1);
                        maxHeight = Math.Min(maxHeight, i - 1);
                        break;
                    }

                    // Walks back from the new diagonal slot along its column, which limits width,
                    // and along its row, which limits height. Squares level with this slot's own
                    // row or column are not checked.
                    for (int j = 0; j < i; j++)
                    {
                        var checkSlotRow = checkRow - (j * offsetDirectionRow);
                        if (checkSlotRow < 0 || checkSlotRow >= gridHeight || !grid[checkSlotRow, checkCol].IsFree())
                        {
                            maxWidth = Math.Min(maxWidth, i - 1);
                        }
                        var checkSlotColumn = checkCol - (j * offsetDirectionColumn);
                        if (checkSlotColumn < 0 || checkSlotColumn >= gridWidth || !grid[checkRow, checkSlotColumn].IsFree())
                        {
                            maxHeight = Math.Min(maxHeight, i - 1);
                        }
                    }
                    if (maxWidth <= 0 || maxHeight <= 0) break;
                }

                if (maxWidth > 0 && maxHeight > 0)
                {
                    // Width is a column count signed by the column direction, and height is a row
                    // count signed by the row direction. A direction where either is 0 is left
                    // out, so the list holds zero to four entries.
                    expandableAreas.Add((maxWidth * offsetDirectionColumn, maxHeight * offsetDirectionRow));
                }
            }

            return expandableAreas;
        }

        public bool IsFree() => !IsOccupied;
    }
}
