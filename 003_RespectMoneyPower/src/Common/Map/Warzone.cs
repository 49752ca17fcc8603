using BehavioursFramework;
using GTA.Math;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Common.Spatial;
using RespectMoneyPower.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;

namespace RespectMoneyPower.Common.Map
{
    /// <summary>
    /// Battlefield split between exactly two gangs, with cells marked active or inactive, frontline
    /// cells and deployment points rebuilt whenever a capture happens.
    /// </summary>
    public class Warzone : Grid, IProcessable
    {

        private readonly bool[,] activeGrid;
        private readonly List<Gang> gangs = new List<Gang>();
        private readonly GameTimer captureTimer = new GameTimer();
        private List<Cell> frontlineCells;
        private const float NoiseThreshold = 0.35f;
        private const float ActivationThreshold = 0.4f; // Threshold for activating cells

        public List<DeploymentPoint> DeploymentPoints { get; private set; }
        public Dictionary<Gang, int> ReinforcementPoints = new Dictionary<Gang, int>();

        public Warzone(Vector2 origin, int rows, int columns)
            : base(origin, rows, columns)
        {
            activeGrid = new bool[rows, columns];
            DeploymentPoints = new List<DeploymentPoint>();
        }


        /// <summary>
        /// Generates a warzone by coordinating the generation of active cells and assigning territories.
        /// </summary>
        public void GenerateBattlefield(List<(Gang gang, Vector2 position)> factionPositions)
        {
            // Must run only once per Warzone: a second call would add the same gangs to
            // ReinforcementPoints again and throw.
            if (factionPositions.Count != 2)
                throw new ArgumentException("Exactly two faction positions must be provided.");

            ReinforcementPoints.Add(factionPositions[0].gang, 0);
            ReinforcementPoints.Add(factionPositions[1].gang, 0);
            gangs.Add(factionPositions[0].gang);
            gangs.Add(factionPositions[1].gang);

            // Generate active cells using the GenerateActiveCells method
            GenerateActiveCells();

            // Assign territories to factions using the AssignFactionTerritories method
            AssignFactionTerritories(factionPositions);

            // Ensure all active cells have a faction assigned
            EnsureAllActiveCellsAssigned(factionPositions);

            // Update must follow territory assignment, since borders, deployment points and the
            // frontline all depend on each cell's gang.
            Update();

            // Award each gang one reinforcement point per deployment point at the start of the battle
            foreach(DeploymentPoint point in DeploymentPoints)
            {
                ReinforcementPoints[point.Gang]++;
            }
        }

        public void Process()
        {
            foreach(var point in DeploymentPoints)
            {
                point.Process();
            }

            // Captures are checked every 500 ms, not every tick.
            if(captureTimer.Ended)
            {
                bool capture = false;

                foreach(Cell cell in frontlineCells)
                {
                    if(cell.CheckCapture(gangs))
                    {
                        // Points go to whichever gang holds the cell after CheckCapture returns
                        // true.
                        ReinforcementPoints[cell.Gang]++;
                        capture = true;
                    }
                }

                if(capture)
                {
                    // Rebuilt once per check rather than per capture, however many cells changed
                    // hands.
                    Update();
                }

                captureTimer.Wait(500);
            }
        }

        /// <summary>
        /// Returns null when no frontline cell belongs to another gang.
        /// </summary>
        public Cell GetClosestCapturableEnemyCell(Vector3 position, Gang gang)
        {
            Cell closestCell = null;
            float closestDistance = float.MaxValue;

            foreach (Cell cell in frontlineCells.Where(cell => cell.Gang != gang))
            {
                float distance = World.GetDistance(position, (Vector3)cell.Position);

                if (distance < closestDistance)
                {
                    closestCell = cell;
                    closestDistance = distance;
                }
            }

            return closestCell;
        }

        private void Update()
        {
            SetCellBorders();
            // The old list is cleared before being replaced, so any code still holding it sees it
            // empty.
            DeploymentPoints.Clear();
            DeploymentPoints = GenerateDeploymentPoints();
            frontlineCells?.Clear();
            frontlineCells = GetFrontlineCells();
        }

        private List<Cell> GetFrontlineCells()
        {
            var frontlineCells = new List<Cell>();

            // A cell is on the frontline when any active direct neighbour has a different gang.
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    var cell = Cells[row, col];
                    if (!activeGrid[cell.Row, cell.Column])
                        continue;

                    var neighbors = GetCellNeighbors(row, col, false);
                    if (neighbors.Any(n => activeGrid[n.Row, n.Column] && n.Gang != cell.Gang))
                    {
                        frontlineCells.Add(cell);
                    }
                }
            }

            return frontlineCells;
        }

        /// <summary>
        /// Treats a point as adjacent when it lies within one cell size of the cell centre on both
        /// axes, a square test rather than a distance.
        /// </summary>
        private bool IsPositionAdjacentToCell(Vector2 position, Cell cell)
        {
            return System.Math.Abs(position.X - cell.Position.X) <= cell.Size &&
                   System.Math.Abs(position.Y - cell.Position.Y) <= cell.Size;
        }

        /// <summary>
        /// Sets the border flags for all active cells in the warzone based on their neighbors.
        /// </summary>
        private void SetCellBorders()
        {
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    var cell = Cells[row, col];
                    if (!activeGrid[cell.Row, cell.Column])
                        continue;

                    // The true argument takes in a wider neighbour set than the false one used
                    // elsewhere, so border flags consider more cells.
                    var neighbors = GetCellNeighbors(row, col, true);

                    cell.SetBorderFlags(neighbors);

                    // Add border blips for this cell
                    cell.AddBorderBlips();
                }
            }
        }

        /// <summary>
        /// Generates the active grid using randomization and ensures cell connectivity.
        /// </summary>
        private void GenerateActiveCells()
        {
            // Cells start all active; only the edge is thinned, so the interior always stays
            // active.
            System.Random random = new System.Random();

            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    activeGrid[row, col] = true;
                }
            }

            DeactivateCornerCells(random);

            // Deactivate some border cells via randomization, with connectivity check
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    // Roughly 65% of border cells are tried for removal, but only ones already
                    // touching an inactive cell, so holes grow inward from the edge rather than
                    // appearing alone.
                    if (IsBorderCell(row, col) && random.NextDouble() > NoiseThreshold)
                    {
                        if (CanDeactivate(row, col))
                            activeGrid[row, col] = false;
                    }
                }
            }

            // Ensure cell connectivity
            EnsureCellConnectivity();
        }

        private void DeactivateCornerCells(System.Random random)
        {
            // Each corner is removed with a 60% chance, giving the first inactive cells the border
            // pass can grow from.
            if (random.NextDouble() > ActivationThreshold) activeGrid[0, 0] = false;
            if (random.NextDouble() > ActivationThreshold) activeGrid[0, Columns - 1] = false;
            if (random.NextDouble() > ActivationThreshold) activeGrid[Rows - 1, 0] = false;
            if (random.NextDouble() > ActivationThreshold) activeGrid[Rows - 1, Columns - 1] = false;
        }

        private bool IsBorderCell(int row, int col)
        {
            return row == 0 || row == Rows - 1 || col == 0 || col == Columns - 1;
        }

        private bool CanDeactivate(int row, int col)
        {
            var neighbors = GetCellNeighbors(row, col, false);
            return neighbors.Any(neighbor => !activeGrid[neighbor.Row, neighbor.Column]);
        }

        /// <summary>
        /// A single pass: cells with fewer than two active neighbours are dropped, but cells left
        /// isolated by those removals later in the pass are not checked again.
        /// </summary>
        private void EnsureCellConnectivity()
        {
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    if (activeGrid[row, col] && GetActiveNeighborCount(row, col) < 2)
                    {
                        activeGrid[row, col] = false;
                    }
                }
            }
        }

        private int GetActiveNeighborCount(int row, int col)
        {
            var neighbors = GetCellNeighbors(row, col, false);
            return neighbors.Count(n => activeGrid[n.Row, n.Column]);
        }

        private Cell GetDirectionalStartingCell(Vector2 position)
        {
            // Convert global position to grid-local coordinates
            var localPosition = position - Origin;

            // Calculate starting row/column based on the faction's global position
            int startRow = Main.Clamp((int)(localPosition.Y / CellSize), 0, Rows - 1);
            int startCol = Main.Clamp((int)(localPosition.X / CellSize), 0, Columns - 1);

            // Perform a breadth-first search (BFS) to find the nearest active border cell
            var queue = new Queue<(int row, int col)>();
            var visited = new HashSet<(int row, int col)>();

            queue.Enqueue((startRow, startCol));
            visited.Add((startRow, startCol));

            // Breadth-first search outward, so the first active border cell found is one of the
            // nearest by step count; it throws only when no active border cell exists.
            while (queue.Count > 0)
            {
                var (row, col) = queue.Dequeue();

                if (activeGrid[row, col] && IsBorderCell(row, col))
                {
                    return Cells[row, col]; // Return an active border cell
                }

                foreach (var neighbor in GetCellNeighbors(row, col, true))
                {
                    if (!visited.Contains((neighbor.Row, neighbor.Column)))
                    {
                        queue.Enqueue((neighbor.Row, neighbor.Column));
                        visited.Add((neighbor.Row, neighbor.Column));
                    }
                }
            }

            throw new InvalidOperationException("No valid starting cell found.");
        }

        /// <summary>
        /// Assigns territories to two factions by expanding from their starting positions on the grid,
        /// using a directional(goose-like) expansion method. Each faction expands until all active cells are assigned.
        /// </summary>
        /// <param name="factionPositions">The two factions and their global starting positions.</param>
        private void AssignFactionTerritories(List<(Gang gang, Vector2 position)> factionPositions)
        {
            // Extract faction data
            var (factionA, factionAPosition) = factionPositions[0];
            var (factionB, factionBPosition) = factionPositions[1];

            // Find the nearest starting cell for each faction
            Cell factionAStart = GetDirectionalStartingCell(factionAPosition);
            Cell factionBStart = GetDirectionalStartingCell(factionBPosition);

            factionAStart.Gang = factionA;
            factionBStart.Gang = factionB;

            // Track territories and visited cells
            var factionATerritory = new HashSet<Cell> { factionAStart };
            var factionBTerritory = new HashSet<Cell> { factionBStart };

            var factionAQueue = new Queue<Cell>();
            var factionBQueue = new Queue<Cell>();

            factionAQueue.Enqueue(factionAStart);
            factionBQueue.Enqueue(factionBStart);

            var random = new System.Random();

            // Calculate the total number of active cells
            int totalActiveCells = activeGrid.Cast<bool>().Count(cell => cell);

            // Yields to the game each round, since this loop can run for many frames. It only
            // stops once the two sets together reach the active cell count.
            while (factionATerritory.Count + factionBTerritory.Count < totalActiveCells)
            {
                ExpandFaction(factionAQueue, factionATerritory, factionBTerritory, factionA, random);
                ExpandFaction(factionBQueue, factionBTerritory, factionATerritory, factionB, random);

                Script.Yield();
            }
        }

        /// <summary>
        /// Expands a faction's territory by propagating into adjacent active cells, 
        /// without overlapping with the rival faction.
        /// </summary>
        /// <param name="factionQueue">The BFS queue for the faction.</param>
        /// <param name="ownCells">The territory of the faction.</param>
        /// <param name="rivalCells">The territory of the rival faction.</param>
        /// <param name="faction">The faction being expanded.</param>
        /// <param name="random">Random generator for picking cells to expand from and into.</param>
        private void ExpandFaction(Queue<Cell> factionQueue, HashSet<Cell> ownCells, HashSet<Cell> rivalCells, Gang faction, System.Random random)
        {
            // Ensure queue has at least one cell to propagate; re-add some random cell if it's empty
            if (factionQueue.Count == 0 && ownCells.Count > 0)
            {
                var randomCell = ownCells.ElementAt(random.Next(ownCells.Count));
                factionQueue.Enqueue(randomCell);
            }

            if (factionQueue.Count > 0)
            {
                var currentCell = factionQueue.Dequeue();
                // Only unowned active cells are taken, so neither gang can grab the other's cells.
                var neighbors = GetCellNeighbors(currentCell.Row, currentCell.Column, false)
                    .Where(neighbor => activeGrid[neighbor.Row, neighbor.Column] &&
                                       neighbor.Gang == null)
                    .ToList();

                if (neighbors.Count > 0)
                {
                    // Randomly pick a neighbor to expand into
                    var nextCell = neighbors[random.Next(neighbors.Count)];
                    nextCell.Gang = faction;
                    ownCells.Add(nextCell);
                    factionQueue.Enqueue(nextCell);
                }
            }
        }

        /// <summary>
        /// Iterates through every active cell and ensures zone control.
        /// </summary>
        private void EnsureAllActiveCellsAssigned(List<(Gang gang, Vector2 position)> factionPositions)
        {
            var (factionA, _) = factionPositions[0];
            var (factionB, _) = factionPositions[1];

            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    // Cells the expansion never reached go to the gang owning more of their
                    // neighbours, with a coin flip on a tie, including the zero-to-zero case.
                    if (activeGrid[row, col] && Cells[row, col].Gang == null)
                    {
                        // Count neighbors per faction
                        var neighbors = GetCellNeighbors(row, col, false);
                        int factionACount = neighbors.Count(cell => cell.Gang == factionA);
                        int factionBCount = neighbors.Count(cell => cell.Gang == factionB);

                        // Assign to the faction with more nearby cells
                        if (factionACount > factionBCount)
                        {
                            Cells[row, col].Gang = factionA;
                        }
                        else if (factionBCount > factionACount)
                        {
                            Cells[row, col].Gang = factionB;
                        }
                        else
                        {
                            // Randomly choose if counts are equal
                            Cells[row, col].Gang = new System.Random().Next(0, 2) == 0 ? factionA : factionB;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds deployment points for vehicle spawning at the corners of active cells that border enemy cells.
        /// </summary>
        private List<DeploymentPoint> GenerateDeploymentPoints()
        {
            // Collects corners of active cells that touch an enemy; a corner is skipped when
            // within 50 units of one already chosen or within one cell size of an enemy cell,
            // keeping points apart and behind the line.
            var uniqueCorners = new HashSet<Vector2>();
            var deploymentPoints = new List<DeploymentPoint>();

            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    var cell = Cells[row, col];
                    if (!activeGrid[cell.Row, cell.Column])
                        continue;

                    var neighbors = GetCellNeighbors(row, col, false)
                        .Where(n => activeGrid[n.Row, n.Column]);

                    // Get enemy neighbors
                    var enemyNeighbors = neighbors.Where(n => n.Gang != cell.Gang).ToList();

                    if (enemyNeighbors.Count > 0)
                    {
                        var globalCorners = cell.GetCorners();

                        foreach (var corner in globalCorners)
                        {
                            if (!uniqueCorners.Any(p => p.DistanceTo(corner) < 50) && !enemyNeighbors.Any(n => IsPositionAdjacentToCell(corner, n)))
                            {
                                uniqueCorners.Add(corner);
                                deploymentPoints.Add(new DeploymentPoint(corner, cell.Gang));
                            }
                        }
                    }
                }
            }

            return deploymentPoints;
        }
    }
}
