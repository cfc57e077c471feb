// Stand-in for the Unity engine: the seeded random numbers and the layer names (real values).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A xorshift generator: the same seed gives the same numbers.</summary>
	public static class Random
	{
		static int s_seed;
		static uint s_x, s_y, s_z, s_w;

		static Random() { seed = Environment.TickCount; }

		public static int seed
		{
			get { return s_seed; }
			set
			{
				s_seed = value;
				// spread the seed over the four words of state (never all zero)
				uint v = (uint)value;
				s_x = v;
				s_y = s_x * 1812433253u + 1u;
				s_z = s_y * 1812433253u + 1u;
				s_w = s_z * 1812433253u + 1u;
				if ((s_x | s_y | s_z | s_w) == 0)
					s_w = 1u;
			}
		}

		static uint Next()
		{
			uint t = s_x ^ (s_x << 11);
			s_x = s_y;
			s_y = s_z;
			s_z = s_w;
			s_w = s_w ^ (s_w >> 19) ^ t ^ (t >> 8);
			return s_w;
		}

		/// <summary>A number from 0 to 1, both included.</summary>
		public static float value { get { return (Next() & 0x7FFFFF) / (float)0x7FFFFF; } }

		/// <summary>A number from min to max, both included.</summary>
		public static float Range(float min, float max) { return min + (max - min) * value; }

		/// <summary>A whole number from min (included) to max (excluded); min when they are equal.</summary>
		public static int Range(int min, int max)
		{
			if (min == max)
				return min;
			if (min < max)
				return (int)(min + Next() % (uint)((long)max - min));
			return (int)(min - Next() % (uint)((long)min - max));
		}
	}

	public struct LayerMask
	{
		// Unity's built-in layers, then the game's own, in a fixed order.
		static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>
		{
			{ "Default", 0 },
			{ "TransparentFX", 1 },
			{ "Ignore Raycast", 2 },
			{ "Water", 4 },
			{ "UI", 5 },
			{ "GUI", 8 },
			{ "GUI InGame", 9 },
			{ "GUI Chat", 10 },
			{ "Top", 11 },
			{ "Message", 12 },
			{ "ChatInput", 13 },
			{ "ChatOutput", 14 }
		};

		/// <summary>The number of a named layer, -1 for a name that is not a layer.</summary>
		public static int NameToLayer(string layerName)
		{
			return layerName != null && s_layers.TryGetValue(layerName, out int layer) ? layer : -1;
		}
	}
}
