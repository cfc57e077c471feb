/*
 * Runs an A* search over a PathfindGrid's byte cells and returns the route as a list of
 * PathFinderNode. Each public entry point first checks its input and sizes the reusable per-cell
 * array and open queue from the grid. It then picks an end point and calls FindNewPathInternal,
 * which searches until a cell counts as reached. That method then walks the parent links back to
 * the start and stores the route in the grid's cache. Cells are addressed by one flat index built
 * with shifts, so grid sides must be powers of two. All search state lives in fields reused across
 * calls, so one instance must not run two searches at once.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SOLNOZO.Model;

namespace SOLNOZO.Pathfinder
{
    public class Pathfinder
    {
		/// <summary>
		/// Target list of the current search, taken live from InternalListOfTargets.
		/// </summary>
		private List<Point> _listOfTargets;
        /// <summary>
        /// One step of a returned route. Routes built here fill X, Y, F, PX and PY, put the cell's
        /// byte in G, and leave H at 0.
        /// </summary>
        public class PathFinderNode
        {
            public int F;
            public int G;
            public int H;
            public int X;
            public int Y;
            public int PX;
            public int PY;
        }
        /// <summary>
        /// Compact per-cell search state kept in mCalcGrid. Status is compared against
        /// mOpenNodeValue and mCloseNodeValue, which change every search, so entries left by older
        /// searches count as neither open nor closed.
        /// </summary>
        public struct PathFinderNodeFast
        {
            public int F;
            public int G;
            public UInt16 PX;
            public UInt16 PY;
            public byte Status;
        }
        public enum HeuristicFormula
        {
            Manhattan = 1,
            MaxDXDY = 2,
            DiagonalShortCut = 3,
            Euclidean = 4,
            EuclideanNoSQR = 5,
            Custom1 = 6
        }
        /// <summary>
        /// Grid of the current search, indexed [x][y].
        /// </summary>
        private byte[][] mGrid = null;
        /// <summary>
        /// Open set; it is created once over mCalcGrid and holds flat cell indices.
        /// </summary>
        private PriorityQueueB mOpen;
        private List<PathFinderNode> mClose = new List<PathFinderNode>();
        private bool mStop = false;
        private bool mTieBreaker = false;
        /// <summary>
        /// When true, diagonal steps cost 2.41 times the cell's cost.
        /// </summary>
        public bool mHeavyDiagonals = false;
        private HeuristicFormula mFormula = HeuristicFormula.Manhattan;
        /// <summary>
        /// Eight directions when true, only the first four when false.
        /// </summary>
        private bool mDiagonals = true;
        /// <summary>
        /// Weight multiplied into every heuristic value.
        /// </summary>
        private int mHEstimate = 2;
        /// <summary>
        /// When true, closed cells may be reopened if a cheaper G reaches them.
        /// </summary>
        private bool mReopenCloseNodes = true;
        /// <summary>
        /// Number of closed cells after which the search gives up and returns null.
        /// </summary>
        private int mSearchLimit = 2000;
        private PathFinderNodeFast[] mCalcGrid = null;
        /// <summary>
        /// Open and closed markers for Status. Both rise by 2 at the start of each search (1/2,
        /// then 3/4, and so on), so mCalcGrid needs clearing only when they would wrap.
        /// </summary>
        private byte mOpenNodeValue = 1;
        private byte mCloseNodeValue = 2;
        //Promoted local variables to member variables to avoid recreation between calls
        private int mH = 0;
        private int mLocation = 0;
        private int mNewLocation = 0;
        private ushort mLocationX = 0;
        private ushort mLocationY = 0;
        private ushort mNewLocationX = 0;
        private ushort mNewLocationY = 0;
        /// <summary>
        /// Step offsets as (dx, dy). The first four are straight moves and the rest are diagonal,
        /// which is the split mHeavyDiagonals relies on.
        /// </summary>
        private sbyte[,] mDirection = new sbyte[,] {
            { 0, -1 } , // up
            { 1, 0 } , // right
            { 0, 1 } , // down
            { -1, 0 } , // left
            { 1, -1 } , // upright
            { 1, 1 }, // downright
            { -1, 1 }, // downleft 
            { -1, -1 }  }; // upleft       
        /// <summary>
        /// Cells closed in the current search, compared against mSearchLimit.
        /// </summary>
        private int mCloseNodeCounter = 0;
        private ushort mGridX = 0;
        private ushort mGridY = 0;
        private ushort mGridXMinus1 = 0;
        /// <summary>
        /// Shift that turns y into a row offset in the flat index.
        /// </summary>
        private ushort mGridYLog2 = 0;
        /// <summary>
        /// Set when a popped cell counts as reached; mLocation then still holds that cell for the
        /// route walk.
        /// </summary>
        private bool mFound = false;
        private int mNewG = 0;

        public Pathfinder()
        {
        }

        public void SetGrid(PathfindGrid pGrid)
        {
        }

        /// <summary>
        /// Reports whether the node's coordinates match any entry of _listOfTargets.
        /// </summary>
        private bool IsTarget(PathFinderNode node)
        {
            foreach (Point p in _listOfTargets)
            {
                if (p.X == node.X && p.Y == node.Y)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fallback nearest-target scan over every target by Manhattan distance. Ties keep the
        /// first entry, so defense targets at the front of the list win. Returns null for an empty
        /// list.
        /// </summary>
        private Point GetClosestTargetPoint(Point start)
        {
            int startX = start.X;
            int startY = start.Y;
            Point closestTargetPoint = null;
            int closestTargetDist = 10000000;

            int listLength = _listOfTargets.Count;
            for(int i = 0; i < listLength; i++)
            {
                Point p = _listOfTargets[i];
                int mag = Mathf.Abs(startX - p.X) + Mathf.Abs(startY - p.Y);
                if (mag < closestTargetDist)
                {
                    closestTargetDist = mag;
                    closestTargetPoint = p;
                }
            }

            return closestTargetPoint;
        }

        /// <summary>
        /// Scans the (2·radius−1)² square centred on (centerX, centerY); radius 2 covers offsets
        /// −1..1, nine cells. In list mode with a list present, it returns the first list target
        /// met in scan order, with no circle test. Otherwise it keeps grid cells with value 1
        /// inside 0..41 that WorldStats.IsInMapCircle accepts, returning the one with the smallest
        /// i²+j² (the first in scan order on ties), or null if none qualify.
        /// </summary>
        public Point IsTargetInRadius(int radius, int centerX, int centerY, bool useListOfTargetsOnly)
        {
			Point currentClosestTarget = null;
			int currentClosestDistance = 0;
            
            for (int i = -radius+1; i < radius; i++)
            {
                for (int j = -radius+1; j < radius; j++)
                {
                    int gridXPos = centerX + i;
                    int gridYPos = centerY + j;
                    if (useListOfTargetsOnly && _listOfTargets != null)
                    {
                        for (int t = 0; t < _listOfTargets.Count; t++)
                        {
                            if (_listOfTargets[t].X == gridXPos && _listOfTargets[t].Y == gridYPos)
                            {
								return _listOfTargets[t];
                            }
                        }
                    }
                    else if (gridXPos >= 0 && gridXPos < WorldStats.MAP_WIDTH && gridYPos >= 0 && gridYPos < WorldStats.MAP_HEIGHT)
                    {
                        if (mGrid[gridXPos][gridYPos] != 0 && mGrid[gridXPos][gridYPos] == 1)
						{
							if (WorldStats.IsInMapCircle(centerX, centerY, radius, gridXPos, gridYPos))
							{
								int mag = i * i + j * j;

								if (currentClosestTarget == null || currentClosestDistance > mag)
								{
									currentClosestTarget = new Point(gridXPos, gridYPos);
									currentClosestDistance = mag;
								}
							}
                        }
                    }
                }
            }

			return currentClosestTarget;
		}

        /// <summary>
        /// Same as the four-argument form, with targets taken from grid values.
        /// </summary>
        public List<PathFinderNode> PathfindNew(PathfindGrid pGrid, Point start, int radius)
        {
            return PathfindNew(pGrid, start, radius, false);
        }
        
        /// <summary>
        /// Routes from start toward the nearest target. A cached route for the same start, radius
        /// and mode is returned before the grid is even read. Otherwise the grid must have
        /// power-of-two sides and there must be at least one target.
        /// </summary>
        public List<PathFinderNode> PathfindNew(PathfindGrid pGrid, Point start, int radius, bool useListOfTargetsOnly)
        {
            // Only starts within 0..41 on both axes are searched.
            if (pGrid == null || pGrid.grid == null || start.X < 0 || start.Y < 0 || start.X >= WorldStats.MAP_WIDTH || start.Y >= WorldStats.MAP_HEIGHT)
            {
                return null;
            }

            List<PathFinderNode> cachedPath = pGrid.FindPathfinderPath(start, radius, useListOfTargetsOnly);
            if (cachedPath != null)
            {
                return cachedPath;
            }

            mGrid = pGrid.grid;

			#region Init Grid System
			mGridX = (ushort)(mGrid.GetUpperBound(0) + 1);
			mGridY = (ushort)(mGrid[0].GetUpperBound(0) + 1);
			mGridXMinus1 = (ushort)(mGridX - 1);
            // Truncated log2 of the height; the check below rejects sides for which it is not
            // exact.
            mGridYLog2 = (ushort)Mathf.Log(mGridY, 2);

            if (Mathf.Log(mGridX, 2) != (int)Mathf.Log(mGridX, 2) ||
                Mathf.Log(mGridY, 2) != (int)Mathf.Log(mGridY, 2))
			{
				return null;
			}
			// mCalcGrid is reused while the cell count stays the same; mOpen is created only once.
			if (mCalcGrid == null || mCalcGrid.Length != (mGridX * mGridY))
			{
				mCalcGrid = new PathFinderNodeFast[mGridX * mGridY];
            }
			if (mOpen == null)
			{
				mOpen = new PriorityQueueB(mCalcGrid);
            }

            #endregion

			#region Init targets and return null if no targets
            _listOfTargets = pGrid.InternalListOfTargets;

			// if there are no targets at all, break out
			if (_listOfTargets == null || _listOfTargets.Count == 0)
			{
				return null;
			}

            // end only steers the heuristic; which cell counts as reached is decided in
            // FindNewPathInternal.
            Point end = pGrid.GetClosestTargetPoint_Faster(start);
            if (end == null)
            {
                // Fall back to the slower search over every target
                end = GetClosestTargetPoint(start);
            }

			#endregion

            return FindNewPathInternal(pGrid, start, end, radius, useListOfTargetsOnly, false);
        }

        public List<PathFinderNode> PathfindNewRandom(PathfindGrid pGrid, Point start, int radius, Troop troop)
        {
            return PathfindNewRandom(pGrid, start, radius, troop, false);
        }

        /// <summary>
        /// Works like PathfindNew but aims at a random nearby target. It does not read the cache
        /// first, though the route it finds is still cached.
        /// </summary>
        public List<PathFinderNode> PathfindNewRandom(PathfindGrid pGrid, Point start, int radius, Troop troop, bool useListOfTargetsOnly)
        {
            if (pGrid == null || pGrid.grid == null || start.X < 0 || start.Y < 0 || start.X >= WorldStats.MAP_WIDTH || start.Y >= WorldStats.MAP_HEIGHT)
            {
                return null;
            }

            mGrid = pGrid.grid;

            #region Init Grid System
            mGridX = (ushort)(mGrid.GetUpperBound(0) + 1);
            mGridY = (ushort)(mGrid[0].GetUpperBound(0) + 1);
            mGridXMinus1 = (ushort)(mGridX - 1);
            mGridYLog2 = (ushort)Mathf.Log(mGridY, 2);

            if (Mathf.Log(mGridX, 2) != (int)Mathf.Log(mGridX, 2) ||
                Mathf.Log(mGridY, 2) != (int)Mathf.Log(mGridY, 2))
            {
                return null;
            }
            if (mCalcGrid == null || mCalcGrid.Length != (mGridX * mGridY))
            {
                mCalcGrid = new PathFinderNodeFast[mGridX * mGridY];
            }
            if (mOpen == null)
            {
                mOpen = new PriorityQueueB(mCalcGrid);
            }

            #endregion

            #region Init targets and return null if no targets
            _listOfTargets = pGrid.InternalListOfTargets;

            // if there are no targets at all, break out
            if (_listOfTargets == null || _listOfTargets.Count == 0)
            {
                return null;
            }

            Point end = pGrid.GetRandomTargetPoint_Faster(start, troop);
            if (end == null)
            {
                // Fall back to the slower search over every target
                end = GetClosestTargetPoint(start);
            }

            #endregion

            return FindNewPathInternal(pGrid, start, end, radius, useListOfTargetsOnly, false);
        }

        /// <summary>
        /// Routes to one exact cell and ignores targets. There is no power-of-two check here, and
        /// mGrid is taken from pGrid only when no earlier call on this instance has set it.
        /// </summary>
        public List<PathFinderNode> FindPathToPosition(PathfindGrid pGrid, Point start, Point end)
        {
            if (pGrid == null || pGrid.grid == null || end.X < 0 || end.Y < 0 || end.X >= WorldStats.MAP_WIDTH || end.Y >= WorldStats.MAP_HEIGHT)
            {
                return null;
            }

            if (mGrid == null)
            {
                mGrid = pGrid.grid;
            }

            #region Init Grid System
            mGridX = (ushort)(mGrid.GetUpperBound(0) + 1);
            mGridY = (ushort)(mGrid[0].GetUpperBound(0) + 1);
            mGridXMinus1 = (ushort)(mGridX - 1);
            mGridYLog2 = (ushort)Mathf.Log(mGridY, 2);

            if (mCalcGrid == null || mCalcGrid.Length != (mGridX * mGridY))
            {
                mCalcGrid = new PathFinderNodeFast[mGridX * mGridY];
            }
            if (mOpen == null)
            {
                mOpen = new PriorityQueueB(mCalcGrid);
            }

            #endregion

            return FindNewPathInternal(pGrid, start, end, 0, false, true);
        }

        #region Search path to the building
        /// <summary>
        /// Uses radius 0 and list-only mode, so the search stops at the first cell holding any
        /// entry of _listOfTargets, and end only guides the heuristic. _listOfTargets is not
        /// refreshed here; it keeps whatever the last PathfindNew or PathfindNewRandom call set.
        /// </summary>
        public List<PathFinderNode> FindPathToBuilding(PathfindGrid pGrid, Point start, Point end)
        {
            if (pGrid == null || pGrid.grid == null || end.X < 0 || end.Y < 0 || end.X >= WorldStats.MAP_WIDTH || end.Y >= WorldStats.MAP_HEIGHT)
            {
                return null;
            }

            if (mGrid == null)
            {
                mGrid = pGrid.grid;
            }

            #region Init Grid System
            mGridX = (ushort)(mGrid.GetUpperBound(0) + 1);
            mGridY = (ushort)(mGrid[0].GetUpperBound(0) + 1);
            mGridXMinus1 = (ushort)(mGridX - 1);
            mGridYLog2 = (ushort)Mathf.Log(mGridY, 2);

            if (mCalcGrid == null || mCalcGrid.Length != (mGridX * mGridY))
            {
                mCalcGrid = new PathFinderNodeFast[mGridX * mGridY];
            }
            if (mOpen == null)
            {
                mOpen = new PriorityQueueB(mCalcGrid);
            }

            #endregion

            return FindNewPathInternal(pGrid, start, end, 0, true, false);
        }
        #endregion
        /// <summary>
        /// Core A* loop. A cell is addressed as (y &lt;&lt; mGridYLog2) + x and decoded with a mask
        /// and a shift: on a 64×64 grid, (5,2) becomes 2·64+5 = 133, and then 133 &amp; 63 = 5 and
        /// 133 &gt;&gt; 6 = 2. The loop ends when a popped cell counts as reached, when the open
        /// set empties, or when more than mSearchLimit cells have been closed.
        /// </summary>
        private List<PathFinderNode> FindNewPathInternal(PathfindGrid pGrid, Point start, Point end, int radius, bool useListOfTargetsOnly, bool ignoreTargets)
        {
            mFound = false;
            mStop = false;
            mCloseNodeCounter = 0;
            // New generation markers make every Status left by earlier searches stale without
            // clearing mCalcGrid, until the byte markers would wrap: then it is cleared and they
            // start again.
            if (mCloseNodeValue > 250)
            {
                Array.Clear(mCalcGrid, 0, mCalcGrid.Length);
                mOpenNodeValue = 1;
                mCloseNodeValue = 2;
            }
            mOpenNodeValue += 2;
            mCloseNodeValue += 2;

            mClose.Clear();
            mOpen.Clear();

            mLocation = (start.Y << mGridYLog2) + start.X;
            mCalcGrid[mLocation].G = 0;
            mCalcGrid[mLocation].F = mHEstimate;
            mCalcGrid[mLocation].PX = (ushort)start.X;
            mCalcGrid[mLocation].PY = (ushort)start.Y;
            mCalcGrid[mLocation].Status = mOpenNodeValue;

            mOpen.Push(mLocation);

            while (mOpen.Count > 0 && !mStop)
            {
                mLocation = mOpen.Pop();
                // A cell can be pushed several times as cheaper G values are found, so copies
                // popped after it was closed are skipped.
                if (mCalcGrid[mLocation].Status == mCloseNodeValue)
                {
                    continue;
                }
                mLocationX = (ushort)(mLocation & (mGridXMinus1)); //Bit ops in place of mod
                mLocationY = (ushort)(mLocation >> mGridYLog2); //Bit ops in place of mult

                // With radius ≤ 1 the popped cell itself is tested: against the exact end when
                // ignoring targets, by list membership in list mode, and otherwise by grid value
                // 1. With a larger radius, IsTargetInRadius checks for a target around the popped
                // cell.
                if (radius <= 1)
                {
                    bool isTargetBool = false;
                    if (ignoreTargets)
                    {
                        isTargetBool = end.X == mLocationX &&
                                        end.Y == mLocationY;
                    }
                    else
                    {
                        if (useListOfTargetsOnly && _listOfTargets != null)
                        {
                            for (int i = 0, listLength = _listOfTargets.Count; i < listLength; i++)
                            {
                                Point p = _listOfTargets[i];
                                if (p.X == mLocationX && p.Y == mLocationY)
                                {
                                    isTargetBool = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            isTargetBool = mGrid[mLocationX][mLocationY] != 0 &&
                                (mGrid[mLocationX][mLocationY] == 1);
                        }
                    }
                    if (isTargetBool)
                    {
                        // end becomes the reached cell; the point passed in may be an entry of
                        // the target list, so it is not moved.
                        end = new Point(mLocationX, mLocationY);

                        mCalcGrid[mLocation].Status = mCloseNodeValue;
                        mFound = true;

                        break;
                    }
                }
                else
                {
                    Point exit = IsTargetInRadius(radius, mLocationX, mLocationY, useListOfTargetsOnly);

                    if (exit != null)
                    {
                        // end becomes the target found around the cell, so the route's last node
                        // is that target while the search stopped at a cell within reach of it.
                        end = exit;
                        mCalcGrid[mLocation].Status = mCloseNodeValue;
                        mFound = true;

                        break;
                    }
                }

                // This is checked after the goal test, so a goal popped at the limit still
                // succeeds.
                if (mCloseNodeCounter > mSearchLimit)
                {
                    return null;
                }

                //Lets calculate each successors
                for (int i = 0; i < ((!mDiagonals) ? 4 : 8); i++)
                {
                    // The coordinates are ushort, so a step left of or above 0 wraps to 65535, and
                    // the bounds test below rejects it along with steps past the far edge.
                    mNewLocationX = (ushort)(mLocationX + mDirection[i, 0]);
					mNewLocationY = (ushort)(mLocationY + mDirection[i, 1]);
                    mNewLocation = (mNewLocationY << mGridYLog2) + mNewLocationX; //Bit ops instead of mults

					if (mNewLocationX >= mGridX || mNewLocationY >= mGridY)
					{
					continue;
					}

                    if (mCalcGrid[mNewLocation].Status == mCloseNodeValue && !mReopenCloseNodes)
                    {
                        continue; 
                    }

                    // Empty cells cost 1, 255 marks a wall, and any other byte is that step's
                    // cost.
                    byte gridValue = mGrid[mNewLocationX][mNewLocationY] != 0 ? mGrid[mNewLocationX][mNewLocationY] : (byte)1;

                    if (gridValue == 255)
                    {
                        continue;
                    }

					// With mHeavyDiagonals, a diagonal costs the truncated value·2.41: a cost of 1
					// gives 2, and a cost of 4 gives 9.
					if (mHeavyDiagonals && i > 3)
                        mNewG = mCalcGrid[mLocation].G + (int)(gridValue * 2.41f);
                    else
                        mNewG = mCalcGrid[mLocation].G + gridValue;

					// An open or closed cell is updated only when this route is strictly cheaper.
					// The update re-pushes the cell and marks it open, which also reopens closed
					// cells.
					if ((mCalcGrid[mNewLocation].Status == mOpenNodeValue ||
                        mCalcGrid[mNewLocation].Status == mCloseNodeValue) && mCalcGrid[mNewLocation].G <= mNewG)
                    {
                        continue;
                    }

                    mCalcGrid[mNewLocation].PX = mLocationX;
                    mCalcGrid[mNewLocation].PY = mLocationY;
                    mCalcGrid[mNewLocation].G = mNewG;

                    // The heuristic is measured from the neighbour to end and scaled by
                    // mHEstimate. With the default Manhattan formula, a neighbour 3 across and 4
                    // down from end gets H = 2·7 = 14.
                    switch (mFormula)
                    {
                        default:
                        case HeuristicFormula.Manhattan:
                            mH = mHEstimate * (Mathf.Abs(mNewLocationX - end.X) + Mathf.Abs(mNewLocationY - end.Y));
                            break;
                        case HeuristicFormula.MaxDXDY:
                            mH = mHEstimate * Mathf.Max(Mathf.Abs(mNewLocationX - end.X), Mathf.Abs(mNewLocationY - end.Y));
                            break;
                        case HeuristicFormula.DiagonalShortCut:
                            int h_diagonal = Mathf.Min(Mathf.Abs(mNewLocationX - end.X), Mathf.Abs(mNewLocationY - end.Y));
                            int h_straight = (Mathf.Abs(mNewLocationX - end.X) + Mathf.Abs(mNewLocationY - end.Y));
                            mH = (mHEstimate * 2) * h_diagonal + mHEstimate * (h_straight - 2 * h_diagonal);
                            break;
                        case HeuristicFormula.Euclidean:
							mH = (int)(mHEstimate * Mathf.Sqrt(Mathf.Pow((mNewLocationX - end.X), 2) + Mathf.Pow((mNewLocationY - end.Y), 2)));
							break;
                        case HeuristicFormula.EuclideanNoSQR:
                            mH = (int)(mHEstimate * (Mathf.Pow((mNewLocationX - end.X), 2) + Mathf.Pow((mNewLocationY - end.Y), 2)));
                            break;
                        case HeuristicFormula.Custom1:
							Point dxy = new Point(Mathf.Abs(end.X - mNewLocationX), Mathf.Abs(end.Y - mNewLocationY));
                            int Orthogonal = Mathf.Abs(dxy.X - dxy.Y);
                            int Diagonal = Mathf.Abs(((dxy.X + dxy.Y) - Orthogonal) / 2);
                            mH = mHEstimate * (Diagonal + Orthogonal + dxy.X + dxy.Y);
                            break;
                    }
                    // Adds the cross product of the start-to-end offset and the current cell's
                    // offset from end, times 0.001 and truncated, so H grows by 1 for every 1000
                    // of cross product.
                    if (mTieBreaker)
                    {
                        int dx1 = mLocationX - end.X;
                        int dy1 = mLocationY - end.Y;
                        int dx2 = start.X - end.X;
                        int dy2 = start.Y - end.Y;
                        int cross = Mathf.Abs(dx1 * dy2 - dx2 * dy1);
                        mH = (int)(mH + cross * 0.001);
                    }
                    mCalcGrid[mNewLocation].F = mNewG + mH;

					mOpen.Push(mNewLocation);
                    mCalcGrid[mNewLocation].Status = mOpenNodeValue;
				}
                mCloseNodeCounter++;
                mCalcGrid[mLocation].Status = mCloseNodeValue;
			}

			// Builds the route back to front. The first node inserted is end with zeroed fields.
			// Each cell from the reached one is then inserted at the front, following PX/PY, until
			// a cell whose parent is itself. That cell is the start, since the start was seeded
			// with its own coordinates, and it is left out. Each node's G holds the cell's byte,
			// with 0 for empty and for 255.
			if (mFound)
            {
                mClose = new List<PathFinderNode>();

                PathFinderNode fNodeTmp = new PathFinderNode();
                PathFinderNodeFast pNodeTmp = mCalcGrid[mLocation];

                //We're at the goal and were're makin our way back to start
                fNodeTmp = new PathFinderNode();
                fNodeTmp.F = 0;
                fNodeTmp.G = 0;
                fNodeTmp.H = 0;
                fNodeTmp.X = end.X;
                fNodeTmp.Y = end.Y;
                fNodeTmp.PX = 0;
                fNodeTmp.PY = 0;
                mClose.Insert(0, fNodeTmp);

                int parentX = mLocationX;
                int parentY = mLocationY;


                // pNode is the node we're currently at
                pNodeTmp = mCalcGrid[(mLocationY << mGridYLog2) + mLocationX];
                fNodeTmp = new PathFinderNode();
                fNodeTmp.X = parentX;
                fNodeTmp.Y = parentY;
                fNodeTmp.F = pNodeTmp.F;
                fNodeTmp.G = (mGrid[fNodeTmp.X][fNodeTmp.Y] != 0 && mGrid[fNodeTmp.X][fNodeTmp.Y] != 255) ? mGrid[fNodeTmp.X][fNodeTmp.Y] : 0;
                fNodeTmp.H = 0;
                fNodeTmp.PX = pNodeTmp.PX;
                fNodeTmp.PY = pNodeTmp.PY;

                //While we're not back to the start, insert next node at
                //beginning of list
                while (fNodeTmp.X != fNodeTmp.PX || fNodeTmp.Y != fNodeTmp.PY)
                {
                    // A cell whose byte is 30, 3 or 201 drops everything gathered so far, end node
                    // included, so the returned route stops at the first such cell counted from
                    // the start.
                    if(fNodeTmp.G == 30 || fNodeTmp.G == 3 || fNodeTmp.G == 201)
                    {
                        mClose.Clear();
                    }

                    mClose.Insert(0, fNodeTmp);
                    parentX = fNodeTmp.PX;
                    parentY = fNodeTmp.PY;

                    pNodeTmp = mCalcGrid[(parentY << mGridYLog2) + parentX];

                    fNodeTmp = new PathFinderNode();
                    fNodeTmp.X = parentX;
                    fNodeTmp.Y = parentY;
                    fNodeTmp.F = pNodeTmp.F;
                    fNodeTmp.G = (mGrid[fNodeTmp.X][fNodeTmp.Y] != 0 && mGrid[fNodeTmp.X][fNodeTmp.Y] != 255) ? mGrid[fNodeTmp.X][fNodeTmp.Y] : 0;
                    fNodeTmp.H = 0;
                    fNodeTmp.PX = pNodeTmp.PX;
                    fNodeTmp.PY = pNodeTmp.PY;
                }

				// The route is cached under start, radius and mode. The caller gets this same list
				// object, while the cache keeps its own copy.
				pGrid.CachePathfinderPath(mClose, start, radius, useListOfTargetsOnly);
				return mClose;
            }

            // Returns null when the open set ran out or the search was stopped without reaching a
            // target.
            return null;
        }
    }
}
