/*
 * Tests the pathfinder on 64 by 64 grids built in memory, with cells set to blocked or target
 * bytes. A search runs from a start point, and AssertWalkable then checks the returned node list
 * step by step. FindPathToPosition is tested toward a fixed goal, and PathfindNew toward the
 * targets registered on the grid. One test reuses a single Pathfinder for 140 searches. The last
 * test builds a grid from a stored village and compares it across two target types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLNOZO.Model;
using SOLNOZO.Pathfinder;
using Xunit;

namespace Game.Tests
{
	public class PathfinderTests
	{
		const byte Blocked = (byte)CellContent.Blocked;

		/// <summary>
		/// Walks the list from the start point, checking that no node lies on a blocked cell and
		/// that each node is one cell from the one before it.
		/// </summary>
		static void AssertWalkable(PathfindGrid grid, List<Pathfinder.PathFinderNode> path, Point from, Point to)
		{
			// the route runs from the cell after the start to the goal
			Assert.NotNull(path);
			// On an empty list, path[Count - 1] throws ArgumentOutOfRangeException, which also
			// fails the test.
			Assert.Equal((to.X, to.Y), (path[path.Count - 1].X, path[path.Count - 1].Y));
			int x = from.X, y = from.Y;
			foreach (Pathfinder.PathFinderNode n in path)
			{
				Assert.NotEqual(Blocked, grid.grid[n.X][n.Y]);
				// This allows diagonal steps: (5,5) to (6,6) passes, but (5,5) to (7,5) fails.
				Assert.True(Math.Abs(n.X - x) <= 1 && Math.Abs(n.Y - y) <= 1, "steps are to neighbouring cells");
				x = n.X;
				y = n.Y;
			}
		}

		[Fact]
		public void FindsAPathAroundBlockedCells()
		{
			var grid = new PathfindGrid(64, 64);
			for (int y = 0; y <= 20; y++)
				grid.grid[10][y] = Blocked;
			Point start = new Point(5, 5), end = new Point(15, 5);

			List<Pathfinder.PathFinderNode> path = new Pathfinder().FindPathToPosition(grid, start, end);

			AssertWalkable(grid, path, start, end);
			Assert.Contains(path, n => n.Y > 20);
		}

		[Fact]
		public void FindsNoPathToAWalledInCell()
		{
			var grid = new PathfindGrid(64, 64);
			// Blocks all eight neighbours of (20,20), including the diagonals, since diagonal
			// steps are allowed.
			for (int x = 19; x <= 21; x++)
				for (int y = 19; y <= 21; y++)
					if (x != 20 || y != 20)
						grid.grid[x][y] = Blocked;

			List<Pathfinder.PathFinderNode> path = new Pathfinder().FindPathToPosition(grid, new Point(2, 2), new Point(20, 20));

			Assert.True(path == null || path.Count == 0);
			Assert.Null(new Pathfinder().FindPathToPosition(grid, new Point(2, 2), new Point(50, 50)));
		}

		[Fact]
		public void WalksToTheNearestTarget()
		{
			var grid = new PathfindGrid(64, 64);
			// Each target is both written into its cell and registered with AddTarget.
			foreach (Point target in new[] { new Point(30, 30), new Point(8, 4) })
			{
				grid.grid[target.X][target.Y] = (byte)CellContent.Target;
				grid.AddTarget(target);
			}
			Point start = new Point(4, 4);

			List<Pathfinder.PathFinderNode> path = new Pathfinder().PathfindNew(grid, start, 1);

			// (8,4) is four cells from the start and (30,30) is far beyond it, so the path must
			// end at the nearer target.
			AssertWalkable(grid, path, start, new Point(8, 4));
			Assert.DoesNotContain(path, n => n.X == 30 && n.Y == 30);
		}

		[Fact]
		public void ASearchEndingAtAnotherTargetLeavesTheTargetListAsItWas()
		{
			var grid = new PathfindGrid(64, 64);
			foreach (Point target in new[] { new Point(8, 4), new Point(4, 12) })
			{
				grid.grid[target.X][target.Y] = (byte)CellContent.Target;
				grid.AddTarget(target);
			}
			// (8,4) is nearer as the crow flies, but a wall keeps the search from it
			for (int y = 0; y <= 30; y++)
				grid.grid[6][y] = Blocked;
			Point start = new Point(4, 4);

			List<Pathfinder.PathFinderNode> path = new Pathfinder().PathfindNew(grid, start, 1);

			AssertWalkable(grid, path, start, new Point(4, 12));
			// The registered targets must keep their order of addition after a search that ends at
			// the second one.
			Assert.Equal(new[] { (8, 4), (4, 12) }, grid.InternalListOfTargets.Select(p => (p.X, p.Y)));
		}

		[Fact]
		public void OnePathfinderKeepsFindingPathsOverManySearches()
		{
			var grid = new PathfindGrid(64, 64);
			for (int y = 0; y <= 20; y++)
				grid.grid[10][y] = Blocked;
			var pathfinder = new Pathfinder();
			// the cells' markers are bytes that a new search steps on; a fresh corner of the map is
			// searched after more than a hundred searches elsewhere
			for (int i = 0; i < 140; i++)
			{
				// The first 126 searches repeat one route; after that the start is (30,30) and the
				// end row is 30 + i % 5, so i = 126 gives (38,31) and i = 139 gives (38,34).
				Point start = i < 126 ? new Point(5, 5) : new Point(30, 30), end = i < 126 ? new Point(15, 5) : new Point(38, 30 + i % 5);
				AssertWalkable(grid, pathfinder.FindPathToPosition(grid, start, end), start, end);
			}
		}

		/// <summary>Troops that take any building (target type All, the default) had a grid without targets and stood idle.</summary>
		[Fact]
		public void AnyBuildingGridTargetsTheVillagesBuildingsButNotItsWalls()
		{
			Player village = Player.FromStringV01(System.IO.File.ReadAllText(System.IO.Path.Combine(UnityEngine.Resources.Root, "NewPlayer.txt")), false);

			PathfindGrid grid = village.GetPathfindGrid(TroopStats.TargetType.All, false);

			Assert.True(grid.TargetsCount > 0);
			// Target type All must mark as many targets as type Random does on the same village.
			Assert.Equal(village.GetPathfindGrid(TroopStats.TargetType.Random, false).TargetsCount, grid.TargetsCount);
			foreach (Building wall in village.map.Cast<Building>().Where(b => b != null && b.IsWall()))
				Assert.NotEqual((byte)CellContent.Target, grid.grid[wall.GetMapPosition().X][wall.GetMapPosition().Y]);
		}
	}
}
