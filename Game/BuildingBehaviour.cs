/*
 * What a building's object has in common in the village and in battle: the Building data it shows,
 * the instance of its prefab kept as a child named like the building, the main sprite and the
 * sprites of its turret animations. It turns the data into looks: the frame of each level, how full
 * a container looks, which way a wall joins its neighbours and which side of the map an edge
 * building faces. BuildingEditBehaviour and BuildingAttackBehaviour build on it.
 */
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class BuildingBehaviour : MonoBehaviour
{
	public Building building;
	public PackedSprite packedSprite;
	public List<PackedSprite> animationPackedSprites = new List<PackedSprite>();
	public string prefabName;
	public bool isPlaceholder;
	public bool isShowingScaffold;
	public bool hasMultiDirectionSprite;

	private GameObject buildingPrefabObject;

	public Building GetBuildingData()
	{
		return building;
	}

	/// <summary>
	/// The instance of the building's prefab, the child named like this object.
	/// </summary>
	public GameObject GetBuildingPrefabObject()
	{
		if (buildingPrefabObject == null)
		{
			Transform child = transform.FindChild(gameObject.name);
			if (child != null)
			{
				buildingPrefabObject = child.gameObject;
			}
		}
		return buildingPrefabObject;
	}

	public Coroutine StartSecureCoroutine(IEnumerator coroutine)
	{
		return MonoBehaviorExt.StartSecureCoroutine(this, coroutine, null);
	}

	/// <summary>
	/// Called when the real prefab replaced the placeholder: the sprites are looked up again.
	/// </summary>
	public void ReinitVisuals()
	{
		buildingPrefabObject = null;
		isPlaceholder = false;

		GameObject prefabObject = GetBuildingPrefabObject();
		if (prefabObject != null)
		{
			packedSprite = prefabObject.GetComponent<PackedSprite>();
		}
		ReinitEffects();
	}

	/// <summary>
	/// Forgets the turret animation sprites, so they are collected again from the current prefab.
	/// </summary>
	public void ReinitEffects()
	{
		animationPackedSprites.Clear();
	}

	public void AdaptVisualBasedOnLevelAndQuantity()
	{
		if (building != null)
		{
			AdaptVisualBasedOnLevelAndQuantity(packedSprite, building, building.GetLevel());
		}
	}

	/// <summary>
	/// Each level is one animation of the sprite. Its last frame is the normal look; a resource
	/// container shows its filling instead, from the first frame when empty to the last when full.
	/// </summary>
	public static void AdaptVisualBasedOnLevelAndQuantity(PackedSprite sprite, Building building, int level, bool showQuantity = true)
	{
		if (sprite == null || building == null || sprite.animations == null || sprite.animations.Length == 0)
		{
			return;
		}

		int anim = Mathf.Clamp(level - 1, 0, sprite.animations.Length - 1);
		int frameCount = sprite.animations[anim].GetFrameCount();
		int frame = frameCount - 1;

		if (showQuantity && building.IsResourceContainer() && !building.IsTownhall() && building.GetCapacity() > 0)
		{
			float ratio = Mathf.Clamp01((float)building.GetQuantity() / building.GetCapacity());
			frame = Mathf.RoundToInt(ratio * (frameCount - 1));
		}

		sprite.SetFrame(anim, Mathf.Max(frame, 0));
	}

	/// <summary>
	/// A wall's frame tells which neighbours it joins: 1 for a wall on the next column, 2 for a wall
	/// on the next row, 3 for both, 0 for none. The level picks the animation.
	/// </summary>
	public void AdaptWallDirection(Building[,] map, Point position)
	{
		if (packedSprite == null || building == null || position == null || map == null || packedSprite.animations.Length == 0)
		{
			return;
		}

		int frame = 0;
		if (IsWallOnSameLevelAt(map, position.X + 1, position.Y))
		{
			frame += 1;
		}
		if (IsWallOnSameLevelAt(map, position.X, position.Y + 1))
		{
			frame += 2;
		}

		int anim = Mathf.Clamp(building.GetLevel() - 1, 0, packedSprite.animations.Length - 1);
		packedSprite.SetFrame(anim, Mathf.Min(frame, packedSprite.animations[anim].GetFrameCount() - 1));
	}

	private bool IsWallOnSameLevelAt(Building[,] map, int x, int y)
	{
		if (x < 0 || y < 0 || x >= map.GetLength(0) || y >= map.GetLength(1))
		{
			return false;
		}
		Building other = map[x, y];
		return other != null && other != building && other.IsWall();
	}

	/// <summary>
	/// A building placed on the map edge has one child per side it can face, named 0 (left edge),
	/// 1 (bottom edge), 2 (right edge) and 3 (top edge). The child of the nearest edge is shown and
	/// returned, the others hidden; a prefab without such children is returned as it is.
	/// </summary>
	public GameObject AdaptSpriteDirection(GameObject prefabObject, Point position)
	{
		if (prefabObject == null || position == null)
		{
			return prefabObject;
		}

		int last = WorldStats.MAP_WIDTH - 1;
		int[] distances = { position.X, position.Y, last - position.X, last - position.Y };
		int side = 0;
		for (int i = 1; i < distances.Length; ++i)
		{
			if (distances[i] < distances[side])
			{
				side = i;
			}
		}

		GameObject chosen = null;
		for (int i = 0; i < distances.Length; ++i)
		{
			Transform child = prefabObject.transform.FindChild(i.ToString());
			if (child != null)
			{
				child.gameObject.SetActive(i == side);
				if (i == side)
				{
					chosen = child.gameObject;
				}
			}
		}

		return chosen != null ? chosen : prefabObject;
	}
}
