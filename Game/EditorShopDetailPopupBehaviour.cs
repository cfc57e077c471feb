/*
 * Lists one shop category's buildings in a scroll list and passes a chosen one to the edit map
 * manager. DisplayCategory rebuilds the list, then shows the popup; each Buy button carries its
 * ShopStats as Data for BuyCallback. Close brings the Editor Shop Menu popup back, while buying
 * closes through the base class, so the menu stays hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using SOLNOZO.Model;

public class EditorShopDetailPopupBehaviour : GenericPopupBehaviour
{
	public GameObject buildingTemplatePrefab;
	public UIScrollList selectableList;
	Dictionary<string, BuildingStats> buildingNameToStats = new Dictionary<string, BuildingStats>();

	public void DisplayCategory(ShopStats.Category category)
	{
		UpdateSelectableList(category);
		Display();
	}
	
	/// <summary>
	/// The list is rebuilt from scratch on every call. Null items, non-buildings and items without
	/// level-1 BuildingStats are skipped, so the list can be shorter than items or empty; a null
	/// items list leaves it empty.
	/// </summary>
	void UpdateSelectableList(ShopStats.Category category)
	{
		this.gameObject.SetActive(true);	
		selectableList.ClearList(true);
		List<ShopStats> items = WorldStats.GetInstance().GetShopStatsForCategory(category);
		Device.AdjustListCameraToDestinationOnlyWidth(Device.GetCamera(Device.Cameras.List), selectableList);
		if (items != null)
		{
			for (int listIndex = 0; listIndex < items.Count; listIndex++)
			{
				ShopStats shopStats = items[listIndex];
				if (shopStats != null)
				{
					if (shopStats.GetType() != ShopStats.ItemType.Building) continue;
					
					BuildingStats buildingStats = WorldStats.GetInstance().GetBuildingStats(shopStats.GetItemID(), 1);
                    if (buildingStats == null) continue;
					
					
					// Set building
					UIListItemContainer container = (UIListItemContainer)selectableList.CreateItem(buildingTemplatePrefab);
					container.gameObject.SetActive(true);
					
                    #region Building instance
                    // The building picture goes on a new empty child at the item's origin with
                    // unit scale, on the item's layer so the same camera draws it with the rest of
                    // the item.
                    GameObject go = new GameObject();
                    go.transform.parent = container.transform;
                    go.transform.localPosition = new Vector3(0F, 0F, 0F);
                    go.transform.localScale = new Vector3(1F, 1F, 1F);
                    go.layer = container.gameObject.layer;
                    
					go.InstanciateBuildingImage(null, buildingStats, null, true);
 
                    #endregion
					

					Transform buy = container.gameObject.transform.FindChild("ButtonBuy");
					buy.GetComponent<UIButton>().AddValueChangedDelegate(BuyCallback);
					// BuyCallback casts this Data back to ShopStats to know which building was
					// chosen.
					buy.GetComponent<UIButton>().Data = shopStats;
					
					Transform buildingName = container.gameObject.transform.FindChild("Name");
					buildingName.GetComponent<SpriteText>().Text = shopStats.GetName();
					
					Transform price = buy.gameObject.transform.FindChild("Price");
					price.GetComponent<SpriteText>().Text = "{Buy}";
					
					Transform time = container.gameObject.transform.FindChild("Time");
					time.GetComponent<SpriteText>().Text = WorldStats.ConvertSecondsToString(buildingStats.GetBuildTimeInSeconds());
					
					Transform quantity = container.gameObject.transform.FindChild("Quantity");
					// Owned count over the maximum allowed at the level GetRequiredBuildingLevel
					// returns for this type, e.g. 2 owned with a maximum of 4 reads "2/4".
					quantity.GetComponent<SpriteText>().Text = GameManager.GetPlayerData().GetBuildingQuantity(buildingStats.GetType()) + "/" +
												WorldStats.GetInstance().GetBuildingMaxQuantityAtTownhallLevel(buildingStats.GetType(), GameManager.GetPlayerData().GetRequiredBuildingLevel(buildingStats.GetType()));
					
					Transform buildingImage = container.gameObject.transform.FindChild("Image");
					// The template's Image child is hidden; the child made above shows the
					// building.
					buildingImage.gameObject.SetActive(false);
				}
			}
		}
	}
	
	void ReinitVisuals(GameObject obj)
	{		
		// Thumbnail projektil kezelése
		if (buildingNameToStats[obj.name].GetType() == 7)
		{
			Transform projectile = obj.transform.FindChild("Thumbnail");
			projectile.gameObject.layer = obj.transform.parent.gameObject.layer;
			BuildingBehaviour.AdaptVisualBasedOnLevelAndQuantity(projectile.GetComponent<PackedSprite>(), new Building(buildingNameToStats[obj.name].GetType(), buildingNameToStats[obj.name].GetLevel(), 1500, 0, 0, 0, 0, 0, false), buildingNameToStats[obj.name].GetLevel());
		}
		else
		{
			BuildingBehaviour.AdaptVisualBasedOnLevelAndQuantity(obj.GetComponent<PackedSprite>(), new Building(buildingNameToStats[obj.name].GetType(), buildingNameToStats[obj.name].GetLevel(), 1500, 0, 0, 0, 0, 0, false), buildingNameToStats[obj.name].GetLevel());
			
			for (int indexChild = 0; indexChild < obj.transform.childCount; indexChild++) 
				obj.transform.GetChild(indexChild).gameObject.layer = obj.transform.parent.gameObject.layer;	
		}
		
		buildingNameToStats.Remove(obj.name);
	}
	
	/// <summary>
	/// Calls the base Close rather than this class's override, so the shop menu is not brought back
	/// when a purchase starts.
	/// </summary>
	void BuyCallback(object obj)
	{
		UIButton button = (UIButton)obj;
		ShopStats shopStats = (ShopStats)button.Data;
		if (shopStats.GetType() == ShopStats.ItemType.Building)
		{
		    base.Close();
			ImportantGameObjectHolder.editMapManager.TryToBuyNewBuilding(shopStats, 1);
		}
	}
	
	/// <summary>
	/// Brings the shop menu back before dismissing this panel, so backing out of a category returns
	/// to the menu.
	/// </summary>
	public override void Close()
	{
		DisplayShopPopup();
		this.panel.Dismiss();
	}
	
	private void DisplayShopPopup()
	{
		// The menu is looked up by panel name, so a popup named "Editor Shop Menu Panel" with an
		// EditorShopMenuPopupBehaviour must exist.
		EditorShopMenuPopupBehaviour editorShopMenuPopupBehaviour= GenericPopupBehaviour.GetPopup("Editor Shop Menu Panel").GetComponent<EditorShopMenuPopupBehaviour>();
		editorShopMenuPopupBehaviour.BringBack();
	}

}
