/*
 * Packs the textures of pooled objects into shared sheets at run time, so that objects drawn
 * together take their images from few large textures instead of many small ones. Instance is made
 * on first use. IsEnabled is set at every level load from Device.ShouldUseRuntimeAtlas; while it
 * is off nothing is cached. CacheGameObjectInAtlas walks the renderers of the object and of its
 * children, inactive ones included, and places every texture not placed yet on the first sheet
 * with room, as GuillotineRectangleBinPacking finds it (a texture may be placed turned); when no
 * sheet has room a new sheet is started, and a texture larger than a sheet stays out. Clear drops
 * every sheet and placement, as the previous scene's textures are gone after a level load.
 */
using System.Collections.Generic;
using UnityEngine;
using BinPacking;

public class RuntimeAtlas
{
	/// <summary>
	/// Width and height of one sheet in pixels.
	/// </summary>
	public const int SHEET_SIZE = 2048;

	public static bool IsEnabled;

	private static RuntimeAtlas instance;

	private class Placement
	{
		public int sheetIndex;
		public BinPackingResult area;
	}

	private readonly List<GuillotineRectangleBinPacking> sheets = new List<GuillotineRectangleBinPacking>();
	private readonly Dictionary<Texture, Placement> placements = new Dictionary<Texture, Placement>();

	public static RuntimeAtlas Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new RuntimeAtlas();
			}
			return instance;
		}
	}

	public void CacheGameObjectInAtlas(GameObject gameObject)
	{
		if (!IsEnabled || gameObject == null)
			return;

		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);
		for (int i = 0; i < renderers.Length; ++i)
		{
			Material[] materials = renderers[i].sharedMaterials;
			for (int j = 0; j < materials.Length; ++j)
			{
				if (materials[j] != null && materials[j].mainTexture != null)
				{
					PlaceTexture(materials[j].mainTexture);
				}
			}
		}
	}

	public void Clear()
	{
		sheets.Clear();
		placements.Clear();
	}

	private void PlaceTexture(Texture texture)
	{
		if (placements.ContainsKey(texture))
			return;

		int width = texture.width;
		int height = texture.height;
		if (width <= 0 || height <= 0 || width > SHEET_SIZE || height > SHEET_SIZE)
			return;

		BinPackingResult area;
		for (int i = 0; i < sheets.Count; ++i)
		{
			if (sheets[i].AddRect(width, height, out area))
			{
				Remember(texture, i, area);
				return;
			}
		}

		GuillotineRectangleBinPacking sheet = new GuillotineRectangleBinPacking(SHEET_SIZE, SHEET_SIZE, true);
		sheets.Add(sheet);
		if (sheet.AddRect(width, height, out area))
		{
			Remember(texture, sheets.Count - 1, area);
		}
	}

	private void Remember(Texture texture, int sheetIndex, BinPackingResult area)
	{
		Placement placement = new Placement();
		placement.sheetIndex = sheetIndex;
		placement.area = area;
		placements.Add(texture, placement);
	}
}
