/*
 * Extensions of GameObject used by the popups and lists of the village.
 *
 * SetLayerRecursively puts an object and all its descendants on one layer, so that the camera
 * drawing that layer (a list camera, the GUI camera) draws the whole object.
 *
 * InstanciateBuildingImage shows the picture of a building inside a frame: the building's prefab,
 * named as the village map manager names the prefab of each building type, becomes a child of the
 * frame, placed at its origin and on its layer. clearFrame first removes what the frame showed
 * before, and previousImage, when given, is removed too. The picture shows the level of the given
 * stats, on its Thumbnail child when it has one, as the building itself or an unfilled building of
 * that type and level would look. While the prefab is still downloading, its placeholder is shown
 * and the frame is registered with the resource manager, which swaps in the real picture when it
 * arrives; the new picture is then sent as ReinitVisuals to the frame and its parents, so that the
 * popup or list owning the frame can dress it.
 */
using SOLNOZO.Model;
using UnityEngine;

public static class GameObjectExt
{
	public static void InstanciateBuildingImage(this GameObject frame, GameObject previousImage, BuildingStats stats, Building building, bool clearFrame)
	{
		if (frame == null || stats == null)
			return;

		EditMapManager mapManager = ImportantGameObjectHolder.editMapManager;
		if (mapManager == null || mapManager.BuildingsSpritesPrefabNames == null)
			return;

		int type = stats.GetType();
		if (type < 0 || type >= mapManager.BuildingsSpritesPrefabNames.Length)
			return;
		string prefabName = mapManager.BuildingsSpritesPrefabNames[type];

		if (previousImage != null)
		{
			previousImage.transform.parent = null;
			Object.Destroy(previousImage);
		}

		if (clearFrame)
		{
			for (int i = frame.transform.childCount - 1; i >= 0; --i)
			{
				GameObject child = frame.transform.GetChild(i).gameObject;
				child.transform.parent = null;
				Object.Destroy(child);
			}
		}

		GameObject prefab = null;
		bool isPlaceholder = false;
		GameManager.Instance.resourceManager.GetBuildingPrefab(prefabName, ref prefab, ref isPlaceholder);
		if (prefab == null)
			return;

		GameObject image = Object.Instantiate(prefab) as GameObject;
		image.name = prefabName;
		image.transform.parent = frame.transform;
		image.transform.localPosition = Vector3.zero;
		image.SetLayerRecursively(frame.layer);

		if (isPlaceholder)
		{
			GameManager.Instance.resourceManager.RegisterBuildingToUpdate(frame, prefabName, delegate(GameObject newImage, Building data)
			{
				for (Transform holder = (frame != null) ? frame.transform : null; holder != null; holder = holder.parent)
				{
					holder.gameObject.SendMessage("ReinitVisuals", newImage, SendMessageOptions.DontRequireReceiver);
				}
			}, building);
			return;
		}

		Building shown = building;
		if (shown == null)
		{
			shown = new Building(type, stats.GetLevel(), 0, 0, 0, 0, 0, 0, false);
		}

		Transform thumbnail = image.transform.FindChild("Thumbnail");
		PackedSprite sprite = (thumbnail != null) ? thumbnail.GetComponent<PackedSprite>() : image.GetComponent<PackedSprite>();
		BuildingBehaviour.AdaptVisualBasedOnLevelAndQuantity(sprite, shown, stats.GetLevel(), false);
	}

	public static void SetLayerRecursively(this GameObject target, int layer)
	{
		target.layer = layer;
		Transform holder = target.transform;
		for (int i = 0; i < holder.childCount; ++i)
		{
			holder.GetChild(i).gameObject.SetLayerRecursively(layer);
		}
	}
}
