/*
 * Pairs a gang with the territory cells it holds; the list passed in is stored as the same
 * reference.
 */
using RespectMoneyPower.Models;
using System.Collections.Generic;

namespace RespectMoneyPower.Common.Spatial
{
    public class Territory
    {
        public Gang Gang { get; private set; }
        public List<TerritoryCell> Cells { get; private set; }

        public Territory(Gang gang, List<TerritoryCell> cells)
        {
            Gang = gang;
            Cells = cells;
        }
    }
}
