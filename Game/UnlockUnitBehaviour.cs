/*
 * Shows unlock popups for troop types one at a time through the notification manager's queue.
 * DisplayQueue appends a type and registers DisplayUnit, and DisplayUnit shows the head of the
 * list and then removes it. Close and ViewUpgrade register again while types remain, so closing
 * one popup leads to the next.
 */
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class UnlockUnitBehaviour : GenericPopupBehaviour
{
	public GameObject Frame1;
	public PackedSprite Image;
	public SpriteText BuildingDescription;
	public SpriteText Title;
	public SpriteText AttackType;
	
	private int troopType;
	
	List<int> troopTypeList = new List<int>();
	BuildingEditBehaviour forge;
	
	private GameObject troop;
	
	/// <summary>
	/// Keeps at most one pending DisplayUnit in the notification queue; DisplayUnit clears it when
	/// it runs.
	/// </summary>
	private bool displayRegistered;
	
	public void DisplayQueue(int troopTypeTMP, BuildingEditBehaviour forge)
	{
		troopTypeList.Add(troopTypeTMP);
		// Each call overwrites the forge, so ViewUpgrade uses the most recent one.
		this.forge = forge;
		
		RegisterDisplay();
	}

	/// <summary>Queues one DisplayUnit, unless one is already waiting.</summary>
	private void RegisterDisplay()
	{
		if(!displayRegistered)
		{
			displayRegistered = true;
			GameManager.Instance.notificationManager.RegisterInQueue(DisplayUnit);
		}
	}
	
	public void DisplayUnit()
	{
		displayRegistered = false;
		transform.localPosition = new Vector3(transform.localPosition.x, 610, transform.localPosition.z);
		// Needs a non-empty list. The head is removed only after Display.
		troopType = troopTypeList[0];
		SetDescriptions();
		SetTroopImage();
		
		Display();
		troopTypeList.RemoveAt(0);
	}
	
	private void SetDescriptions()
	{
		Title.Text = "{Troop_Name_"+troopType+"}";
		BuildingDescription.Text = "{Unit_"+troopType+"}";
		AttackType.Text = "{TroopSpecialInfo_"+troopType+"}";
	}
	
	private void SetTroopImage()
	{
		// The frame index is troopType minus 1, for example type 3 uses frame 2.
		Image.SetFrame(0, troopType-1);
	}
	
	private void Close()
	{
		base.Close();
		transform.localPosition = new Vector3(transform.localPosition.x, 610, transform.localPosition.z);
		if(troopTypeList.Count > 0)
		{
			RegisterDisplay();
		}
	}
	
	private void ViewUpgrade()
	{
		// With no forges, shop item 4 in the Army category opens instead, and no further display
		// is registered.
		if(ImportantGameObjectHolder.editMapManager.forgeBuildings.Count == 0)
		{
			base.Close();
			ImportantGameObjectHolder.editUIManager.ShowItemInShop(4, ShopStats.Category.Army);
			return;
		}

		ImprovePopupBehaviour popupBeh = GenericPopupBehaviour.GetPopup("Improve Panel").GetComponent<ImprovePopupBehaviour>();
		popupBeh.Display(forge, troopType);
		base.Close();
		transform.localPosition = new Vector3(transform.localPosition.x, 610, transform.localPosition.z);
		if(troopTypeList.Count > 0)
		{
			RegisterDisplay();
		}
	}
	private void Start()
	{
		base.Start();
	}
}
