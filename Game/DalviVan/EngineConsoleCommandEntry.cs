/*
 * Pairs a console command's delegate with its description; PrintInfo prints that description to
 * the console.
 */
using UnityEngine;

namespace DalviVan
{
	internal class EngineConsoleCommandEntry
	{
		public EngineConsoleCommandDelegate Delegate;
		public string Description;

		public EngineConsoleCommandEntry()
		{
		}

		public void PrintInfo()
		{
			EngineConsole.Print(Description);
		}
	}
}
