/*
 * Lists the textures in memory in the console, largest first, with the total they use; the console
 * command r_dumpTextures calls it.
 */
using System.Linq;
using UnityEngine;

namespace DalviVan
{
	public static class ResourceDebugger
	{
		private const float BYTES_IN_MB = 1024f * 1024f;

		/// <summary>Prints each texture using at least the given number of megabytes (0 prints all).</summary>
		public static void DumpTextures(float minMemoryUsageInMB)
		{
			var textures = Resources.FindObjectsOfTypeAll(typeof(Texture))
				.Select(t => new { texture = (Texture)t, size = Profiler.GetRuntimeMemorySize(t) / BYTES_IN_MB })
				.OrderByDescending(t => t.size)
				.ToList();

			EngineConsole.Print("<b><color=#ffa500ff>Textures:</color></b>");
			foreach (var t in textures.Where(t => t.size >= minMemoryUsageInMB))
				EngineConsole.Print(string.Format("\t{0} {1}x{2} {3:F2} MB", t.texture.name, t.texture.width, t.texture.height, t.size));
			EngineConsole.Print(string.Format("Total: {0} textures, {1:F2} MB", textures.Count, textures.Sum(t => t.size)));
		}
	}
}
