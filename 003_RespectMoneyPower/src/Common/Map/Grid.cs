/*
 * Builds a fixed rows-by-columns array of square cells 100 units wide from an origin and finds the
 * in-bounds neighbours of a cell.
 */
using GTA.Math;
using System.Collections.Generic;

namespace RespectMoneyPower.Common.Map
{
    public class Grid
    {
        public const float CellSize = 100;
        public Vector2 Origin { get; }
        public int Rows { get; }
        public int Columns { get; }
        public Cell[,] Cells { get; }

        public Grid(Vector2 origin, int rows, int columns)
        {
            Origin = origin;
            Rows = rows;
            Columns = columns;
            Cells = new Cell[rows, columns];
            CreateGrid();
        }

        private void CreateGrid()
        {
            for(int r = 0; r < Rows; r++)
            {
                for(int c = 0; c < Columns; c++)
                {
                    // The row index moves along X and the column along Y, so cell [1, 2] sits at
                    // Origin plus (100, 200), the point Cell treats as its centre.
                    var position = Origin + new Vector2(r * CellSize, c * CellSize);
                    Cells[r, c] = new Cell(r, c, position, CellSize);
                }
            }
        }

        public List<Cell> GetCellNeighbors(int row, int col, bool includeDiagonals = true)
        {
            var neighbors = new List<Cell>();
            int[,] offsets = includeDiagonals
                ? new int[,] { { -1, 0 }, { 1, 0 }, { 0, -1 }, { 0, 1 }, { -1, -1 }, { -1, 1 }, { 1, -1 }, { 1, 1 }}
                : new int[,] { { -1, 0 }, { 1, 0 }, { 0, -1 }, { 0, 1 }};

            for(int i = 0; i < offsets.GetLength(0); i++)
            {
                int newRow = row + offsets[i, 0];
                int newCol = col + offsets[i, 1];
                // Out-of-range offsets are dropped, so a corner cell returns 3 neighbours with
                // diagonals and 2 without, and an inner cell returns 8 or 4.
                if(newRow >= 0 && newRow < Rows && newCol >= 0 && newCol < Columns)
                {
                    neighbors.Add(Cells[newRow, newCol]);
                }
            }
            return neighbors;
        }
    }
}
