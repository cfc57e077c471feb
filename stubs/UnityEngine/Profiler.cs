// Stand-in for the Unity engine: memory figures, read from the .NET runtime.
using System;

namespace UnityEngine
{
	public static class Profiler
	{
		public static bool enabled { get; set; }

		public static uint GetTotalAllocatedMemory() { return (uint)Math.Min(uint.MaxValue, Environment.WorkingSet); }
		public static uint GetMonoHeapSize() { return (uint)Math.Min(uint.MaxValue, GC.GetGCMemoryInfo().HeapSizeBytes); }
		public static uint GetMonoUsedSize() { return (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false)); }

		/// <summary>Bytes an object uses: four a pixel for a texture, text bytes for a text asset.</summary>
		public static int GetRuntimeMemorySize(Object o)
		{
			if (o is Texture t)
				return t.width * t.height * 4;
			if (o is TextAsset a)
				return a.bytes.Length;
			return 0;
		}
	}
}
