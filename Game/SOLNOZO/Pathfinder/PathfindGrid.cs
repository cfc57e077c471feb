/*
 * Holds the cell grid a route search runs over, the set of attack targets, and a cache of finished
 * routes. Each target goes into a flat list and also into a table of 2×2-cell buckets. The nearest
 * and random lookups walk that table in square rings outward from the origin's bucket, so they
 * need not scan every target. Every change to targets or buildings empties the route cache,
 * because a stored route assumes the target set it was found with. Pathfinder reads grid and the
 * live target list directly, and writes finished routes back through CachePathfinderPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SOLNOZO.Model;

namespace SOLNOZO.Pathfinder
{
    public class PathfindGrid
    {
		// SOLNOZO.Pathfinder.PathfindGrid.grid is the PathfindGrid's byte array 
		public byte[][] grid;
		public bool IsFilled;

        // This is used to maximizing performance of a sub-subset of operations when findin the closest target
        public const int TargetTableFactor = 2;

        /// <summary>
        /// Every target in insertion order, except defense targets, which are put at the front.
        /// </summary>
        private List<Point> listOfTargets;

        /// <summary>
        /// Bucket table; each list holds the targets whose coordinates, divided by
        /// TargetTableFactor, give that index.
        /// </summary>
        private List<Point>[,] m_targetsTable;
        /// <summary>
        /// Jagged view holding the very same List objects as m_targetsTable, so clearing through it
        /// also clears the table.
        /// </summary>
        private List<Point>[][] m_targetsTableAccessor;

        /// <summary>
        /// Finished routes keyed by start point, radius and target mode; emptied by every target or
        /// building change.
        /// </summary>
        private Dictionary<PathfinderPathKey, List<Pathfinder.PathFinderNode>> m_cachedPathfinderPath = new Dictionary<PathfinderPathKey, List<Pathfinder.PathFinderNode>>(new PathfinderPathKey.EqualityComparer());

		private class PathfinderPathKey
		{
			private int m_startX;
			private int m_startY;
			private int m_radius;
            private bool m_useListOfTargetsOnly;

			public PathfinderPathKey(Point start, int radius, bool useListOfTargetsOnly)
			{
				this.m_startX = start.X;
				this.m_startY = start.Y;
				this.m_radius = radius;
                this.m_useListOfTargetsOnly = useListOfTargetsOnly;
			}

			public class EqualityComparer : IEqualityComparer<PathfinderPathKey>
			{
				/// <summary>
				/// Two keys match only when all four fields match; the target point is not part of
				/// the key.
				/// </summary>
				public bool Equals(PathfinderPathKey x, PathfinderPathKey y)
				{
					return x.m_startX == y.m_startX && x.m_startY == y.m_startY && x.m_radius == y.m_radius && x.m_useListOfTargetsOnly == y.m_useListOfTargetsOnly;
				}

				public int GetHashCode(PathfinderPathKey x)
				{
					return x.m_startX.GetHashCode() ^ x.m_startX.GetHashCode() ^ x.m_radius.GetHashCode() ^ x.m_useListOfTargetsOnly.GetHashCode();
				}
			}
		}

		public PathfindGrid()
		{
		}
		
		/// <summary>
		/// Sizes the grid to w×h cells and the bucket table to w/2 × h/2 (integer division), with
		/// one empty list per bucket.
		/// </summary>
		public PathfindGrid(int w, int h)
        {
			listOfTargets = new List<Point>();
            
            grid = new byte[w][];

            for (int i = 0; i < w; i++)
            {
                grid[i] = new byte[h];
            }

            m_targetsTable = new List<Point>[w / TargetTableFactor, h / TargetTableFactor];
            m_targetsTableAccessor = new List<Point>[w / TargetTableFactor][];
            for (int i = 0; i < m_targetsTable.GetLength(0); i++)
            {
                m_targetsTableAccessor[i] = new List<Point>[h / TargetTableFactor];
                for (int j = 0; j < m_targetsTable.GetLength(1); j++)
                {
                    m_targetsTable[i, j] = new List<Point>();

                    m_targetsTableAccessor[i][j] = m_targetsTable[i, j];
                }
            }
        }

        public int TargetsCount
        {
            get
            {
                return listOfTargets.Count;
            }
        }

        public List<Point> InternalListOfTargets
        {
            get
            {
                // Returns the live list, not a copy, and Pathfinder reads it in place. Edits
                // should go through AddTarget, RemoveBuilding or ClearTargets so that the buckets
                // and the cache stay in step.
                return listOfTargets;
            }
        }

		/// <summary>
		/// Zeroes every cell and drops all targets and cached routes. Needs the sized constructor;
		/// after the parameterless one, grid and the tables are null.
		/// </summary>
		public void ClearData()
        {
			IsFilled = false;

			// Clear grid values
            for (int i = 0; i < grid.Length; i++)
            {
                var gridRow = grid[i];
                for (int j = 0, gridRowLength = gridRow.Length; j < gridRowLength; j++)
                    gridRow[j] = 0;
            }

            ClearTargets();
        }

        /// <summary>
        /// Sets the building's footprint, width×height cells from its map position, to 0 and
        /// removes any target on those cells. Cells at 64 or beyond on either axis are skipped.
        /// </summary>
        public void RemoveBuilding(Building building)
        {
            int x = building.GetMapPosition().X;
            int y = building.GetMapPosition().Y;
            int width = building.GetWidth();
            int height = building.GetHeight();

            for (int gi = 0; gi < width; gi++)
            {
                for (int gj = 0; gj < height; gj++)
                {
                    if (x + gi < 64 && y + gj < 64)
                    {
                        grid[x + gi][y + gj] = 0;
                        RemoveTarget(x + gi, y + gj);
                    }
                }
            }

			m_cachedPathfinderPath.Clear();
        }

        private void RemoveTarget(int x, int y)
        {
            RemoveTargetFromList(x, y, listOfTargets);

            int qx = x / TargetTableFactor;
            int qy = y / TargetTableFactor;
            RemoveTargetFromList(x, y, m_targetsTable[qx, qy]);

			m_cachedPathfinderPath.Clear();
        }

        /// <summary>
        /// Removes every entry at (x, y), duplicates included. The index advances only when nothing
        /// was removed, so the element shifted into the freed slot is checked too.
        /// </summary>
        private void RemoveTargetFromList(int x, int y, List<Point> list)
        {
            int loc = 0;
            while (loc < list.Count)
            {
                if (list[loc].X == x && list[loc].Y == y)
                {
                    list.RemoveAt(loc);
                }
                else
                {
                    loc++;
                }
            }
        }

        public void AddTarget(Point targetPoint)
        {
            AddTarget(targetPoint, false);
        }

        /// <summary>
        /// Defense targets go to the front of the flat list, so scans that keep the first of equal
        /// matches, such as Pathfinder's full nearest scan, prefer them. The bucket lists always
        /// append.
        /// </summary>
        public void AddTarget(Point targetPoint, bool isDefense)
        {
			if (isDefense)
			{
				listOfTargets.Insert(0, targetPoint);
			}
			else
			{
				listOfTargets.Add(targetPoint);
			}

            int qx = targetPoint.X / TargetTableFactor;
            int qy = targetPoint.Y / TargetTableFactor;
            m_targetsTable[qx, qy].Add(targetPoint);

			m_cachedPathfinderPath.Clear();
        }

        public void ClearTargets()
        {
            listOfTargets.Clear();

            // All bucket columns have the same length, so the first column's length serves for
            // every row; this needs at least one bucket column.
            var lenI = m_targetsTableAccessor.GetLength(0);
            var lenJ  = m_targetsTableAccessor[0].GetLength(0);

            for (int i = 0; i < lenI; i++)
            {
                var j_acc = m_targetsTableAccessor[i];

				for (int j = 0; j < lenJ; j++)
                {
                    j_acc[j].Clear();
                }
            }

			m_cachedPathfinderPath.Clear();
        }

        /// <summary>
        /// Finds the nearest target by Manhattan distance, searching ring by ring of buckets.
        /// distance is the largest number of rings from the origin bucket to any table edge. In a
        /// 32×32 table, origin (10,30) is bucket (5,15): lower is 16, upper is max(27,17)=27, so up
        /// to 27 rings are searched.
        /// </summary>
        public Point GetClosestTargetPoint_Faster(Point origin)
        {
            int qox = origin.X / TargetTableFactor;
            int qoy = origin.Y / TargetTableFactor;

            int lowerXDist = qox + 1;
            int lowerYDist = qoy + 1;
            int lowerDist = lowerXDist <= lowerYDist ? lowerYDist : lowerXDist;
            int upperXDist = m_targetsTable.GetLength(0) - qox;
            int upperYDist = m_targetsTable.GetLength(1) - qoy;
            int upperDist = upperXDist <= upperYDist ? upperYDist : upperXDist;
            int distance = lowerDist <= upperDist ? upperDist : lowerDist;

            // m_stack is static, so all grids share this buffer; it is cleared before use.
            if (m_stack == null)
            {
                m_stack = new List<List<Point>>(m_targetsTable.GetLength(0) * m_targetsTable.GetLength(1));
            }
            else
            {
                m_stack.Clear();
            }

            bool hasFound = false;
            Point closestTargetPoint = null;
            int closestDist = int.MaxValue;

            for (int i = 0; i < distance; i++)
            {
                FillTableStack(qox, qoy, i, ref m_stack);

                for (int j = 0; j < m_stack.Count; j++)
                {
                    int dist = int.MaxValue;
                    Point temp = FindNearestTargetInListOfTargets(origin, m_stack[j], out dist);
                    if (dist < closestDist)
                    {
                        closestDist = dist;
                        closestTargetPoint = temp;
                    }
                }
                m_stack.Clear();

                // After the first ring with a hit, one more ring is scanned before returning. A
                // point in the next ring's buckets can be fewer cells away than one in a corner
                // bucket of the current ring. If that extra pass does not happen within the loop
                // bound, the closest point found so far is returned.
                if (closestTargetPoint != null)
                {
                    if (hasFound)
                    {
                        return closestTargetPoint;
                    }
                    else
                    {
                        hasFound = true;
                    }
                }
            }

			return closestTargetPoint;
        }

        /// <summary>
        /// Picks a random target near the origin. Rings are visited with a step of floor(r·6)+1,
        /// where r comes from the troop's generator. In the first ring holding a non-empty bucket,
        /// a random bucket is chosen and then the entry at floor(r·(Count−1)); r=0.5 over a bucket
        /// of 3 gives index 1. Returns null when every visited ring was empty.
        /// </summary>
        public Point GetRandomTargetPoint_Faster(Point origin, Troop troop)
        {
            int qox = origin.X / TargetTableFactor;
            int qoy = origin.Y / TargetTableFactor;

            int lowerXDist = qox + 1;
            int lowerYDist = qoy + 1;
            int lowerDist = lowerXDist <= lowerYDist ? lowerYDist : lowerXDist;
            int upperXDist = m_targetsTable.GetLength(0) - qox;
            int upperYDist = m_targetsTable.GetLength(1) - qoy;
            int upperDist = upperXDist <= upperYDist ? upperYDist : upperXDist;
            int distance = lowerDist <= upperDist ? upperDist : lowerDist;

            if (m_stack == null)
            {
                m_stack = new List<List<Point>>(m_targetsTable.GetLength(0) * m_targetsTable.GetLength(1));
            }
            else
            {
                m_stack.Clear();
            }

            Point randomTargetPoint = null;

            for (int i = 0; i < distance; i += (int)Math.Floor(troop.GetNextRandom(Troop.RandType.General) * 6) + 1)
            {
				FillTableStack(qox, qoy, i, ref m_stack);

                if (m_stack.Count > 0)
                {
                    for (int k = 0; k < 5; k++)
                    {
                        int randIndex = 0;
                        if (m_stack.Count > 1)
                        {
                            randIndex = (int)Math.Floor(troop.GetNextRandom(Troop.RandType.General) * m_stack.Count);
                        }
                        if (m_stack.Count > randIndex && m_stack[randIndex].Count > 0)
                        {
                            randomTargetPoint = m_stack[randIndex][(int)Math.Floor(troop.GetNextRandom(Troop.RandType.General) * (m_stack[randIndex].Count - 1))];
                        }
                        if (randomTargetPoint != null)
                        {
                            break;
                        }
                    }
                    m_stack.Clear();

                    if (randomTargetPoint != null)
                    {
                        break;
                    }
                }
            }

            return randomTargetPoint;
        }

        private static List<List<Point>> m_stack;
        /// <summary>
        /// Appends the non-empty buckets on the square ring dist buckets away from (x, y), clamped
        /// to the table. For (3,3) at dist 1 that is x 2..4 and y 2..4: the rows y=2 and y=4 come
        /// from the first loop, and the two sides at y=3 from the second, eight buckets in all. At
        /// dist 0 both bounds collapse to (3,3), which is added once because ys&lt;ye fails.
        /// </summary>
        private void FillTableStack(int x, int y, int dist, ref List<List<Point>> stack)
        {
            int xe = x + dist;
            xe = xe >= 0 ? (xe >= m_targetsTable.GetLength(0) ? m_targetsTable.GetLength(0) - 1 : xe) : 0;
            int ye = y + dist;
            ye = ye >= 0 ? (ye >= m_targetsTable.GetLength(1) ? m_targetsTable.GetLength(1) - 1 : ye) : 0;
            int xs = x - dist;
            xs = xs >= 0 ? (xs >= xe ? xe : xs) : 0;
            int ys = y - dist;
            ys = ys >= 0 ? (ys >= ye ? ye : ys) : 0;

            for (int i = xs; i <= xe; i++)
            {
                if (m_targetsTable[i, ys].Count > 0)
                {
                    stack.Add(m_targetsTable[i, ys]);
                }
                if (ys < ye && m_targetsTable[i, ye].Count > 0)
                {
                    stack.Add(m_targetsTable[i, ye]);
                }
            }
            for (int j = ys + 1; j <= ye - 1; j++)
            {
                if (m_targetsTable[xs, j].Count > 0)
                {
                    stack.Add(m_targetsTable[xs, j]);
                }
                if (xs < xe && m_targetsTable[xe, j].Count > 0)
                {
                    stack.Add(m_targetsTable[xe, j]);
                }
            }
        }

        /// <summary>
        /// Linear Manhattan scan in which ties keep the earlier entry. An empty list gives null and
        /// int.MaxValue, which never beats closestDist in the caller.
        /// </summary>
        public Point FindNearestTargetInListOfTargets(Point origin, List<Point> targets, out int distance)
        {
            int dist = int.MaxValue;
            Point target = null;

            for (int j = 0; j < targets.Count; j++)
            {
                int mag = Mathf.Abs(origin.X - targets[j].X) + Mathf.Abs(origin.Y - targets[j].Y);
                if (mag < dist)
                {
                    target = targets[j];
                    dist = mag;
                }
            }

            distance = dist;
            return target;
        }

		/// <summary>
		/// Stores a copy, so later changes to the caller's list do not alter the cached route.
		/// </summary>
		public void CachePathfinderPath(List<Pathfinder.PathFinderNode> path, Point start, int radius, bool useListOfTargetsOnly)
		{
			var key = new PathfinderPathKey(start, radius, useListOfTargetsOnly);

			m_cachedPathfinderPath[key] = new List<Pathfinder.PathFinderNode>(path);
		}

		/// <summary>
		/// A hit returns a fresh copy, so callers can consume or edit the route without touching
		/// the cache; a miss returns null.
		/// </summary>
		public List<Pathfinder.PathFinderNode> FindPathfinderPath(Point start, int radius, bool useListOfTargetsOnly)
		{
			var key = new PathfinderPathKey(start, radius, useListOfTargetsOnly);

			List<Pathfinder.PathFinderNode> path;
			if (!m_cachedPathfinderPath.TryGetValue(key, out path))
			{
				return null;
			}

			return new List<Pathfinder.PathFinderNode>(path);
		}
    }
}
