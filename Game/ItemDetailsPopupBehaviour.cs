/*
 * Shows a popup with one item's icon, frame, name, rarity, level, sell price and bonus stats, and
 * handles selling and equipping it for a hero. Display stores the hero, the item and the Situation
 * the popup was opened from. That Situation later decides which buttons appear, how equipping
 * behaves, which popup reopens on close and what gets logged. Selling runs through OnSellItem,
 * which may ask for confirmation first, then ConfirmSellItem and FinalizeSell; equipping runs from
 * the equip buttons into FinalizeEquip. Both paths close this popup and reopen either the hero
 * info panel or the item craft menu.
 */
using UnityEngine;
using System;
using SOLNOZO.Model;

public class ItemDetailsPopupBehaviour : GenericPopupBehaviour
{
	//	========================================	
	//	Variables

	public const string orangeColor = "[#ffdd08]";
	
	/// <summary>
	/// Where the popup was opened from. Bonus hides the sell, equip and slot buttons. FromCraft
	/// adds the shining background and logs the item as stored when the popup closes through
	/// Close(false).
	/// </summary>
	public enum Situation { FromInventory,
							FromCraft,
							Bonus };

	public GameObject ItemStatPrefab;
	public GameObject StatHolder;
	
    public HeroItemIcon ItemIcon;
	public GameObject ItemIconHolder;
    /// <summary>
    /// Created on the first Display and reused afterwards; itemOriginalScale is the instance's
    /// scale recorded at that moment.
    /// </summary>
    private HeroItemIcon itemIconInstance;
    private Vector3 itemOriginalScale;
	
	public ItemFrameBehaviour itemFrame;
	
	public SpriteText ItemName;
	public SpriteText ItemRarity;
    public SpriteText ItemLevel;
	public SpriteText equipButtonLabel;
	public GameObject equipedItemLabel;
    public SpriteText SellPrice;
	
	public UIButton sellButton;
	public UIButton equipButton;
	
	public UIButton[] equipOnSlotsButtons;
	public SpriteText[] equipOnSlotsLabels;
    public GameObject backgroundShining;

    private Item currentItem;
    private Hero currentHero;
    /// <summary>
    /// Set on each Display: true when the player has any nectar capacity. It picks the currency for
    /// the price label, the full-container check and the amount credited on sale.
    /// </summary>
    private bool IsNectarAvailable;
	private Situation situation;

	/// <summary>
	/// Equip button tints for the available and the already-equipped states, applied in
	/// UpdateDisplayInfoDependingIfItIsEquiped.
	/// </summary>
	private Color m_buttonGreen = new Color(0.631f, 0.792f, 0.286f);
	private Color m_buttonDisabled = new Color(0.437f, 0.357f, 0.275f, 1.0f);


    //	========================================	
    //	MEMBER FUNCTIONS

    public void Display(Hero hero, Item item) {
		Display (hero, item, Situation.FromInventory); //keep old behavior by default (for items from inventory).
	}

    public void Display(Hero hero, Item item, Situation situation)
    {
        // While the notification manager still has something on screen, the call is dropped, not
        // queued.
        if (!GameManager.Instance.notificationManager.IsScreenEmpty())
        {
            return;
        }

        //Dont display for the padlock item
        if (item.hash == "<N3w173M<")
        {
            return;
        }

		this.situation = situation;
        if (situation == Situation.FromCraft)
        {
            backgroundShining.SetActive(true);
        }
        else
        {
            backgroundShining.SetActive(false);
        }
		currentItem = item;
		currentHero = hero;

        IsNectarAvailable = GameManager.GetPlayerData().GetNectarCapacity() > 0;

        if (itemIconInstance == null)
        {
            itemIconInstance = Instantiate(ItemIcon) as HeroItemIcon;
            itemIconInstance.transform.parent = ItemIconHolder.transform;
            itemIconInstance.transform.localPosition = new Vector3(0.0f, 0.0f, -0.1f);
            itemOriginalScale = itemIconInstance.transform.localScale;
        }

        // The label reads store only when the hero has no free slot for the item's type and the
        // popup did not come from the inventory; otherwise it reads equip.
        equipButtonLabel.Text = !currentHero.IsEquipSlotFree(item.Type) && situation != Situation.FromInventory ? "{item_store}" : "{item_equip}";

        // The icon is reset to its recorded scale before showItem runs, then forced to unit scale
        // afterwards.
        itemIconInstance.transform.localScale = itemOriginalScale;
		itemIconInstance.showItem(item);
		itemIconInstance.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        itemFrame.setFrameType(currentItem.ItemRarity);

		sellButton.SetValueChangedDelegate(OnSellItem);
        equipButton.SetValueChangedDelegate(OnEquipItem);

		//Check who has needs to see "sell button" "equip button" and "slot buttons"
		sellButton.gameObject.SetActive(situation != Situation.Bonus);
		equipButton.gameObject.SetActive(situation != Situation.Bonus);
		
        UpdateDisplayInfoDependingIfItIsEquiped();

		//fill info for itemdetail side and center frame:
		ItemName.SetText(item.Name, false);
		//Part ItemLevel
		ItemLevel.Text = "{level} " + item.Level;

        //Part ItemRarity
        if (item.ItemRarity != Item.Rarity.Special && item.ItemRarity != Item.Rarity.BonusSpecial)
        {
		    // The tag is built from the enum name, so a rarity named X gives "{item_rarity_X}".
		    ItemRarity.Text = "{item_rarity_" + item.ItemRarity + "}";
        }
        else
        {
            // Special and BonusSpecial items show the name tag of their item set, looked up by
            // SpecialSetID.
            ItemRarity.Text = WorldStats.GetInstance().GetItemSetStats(item.SpecialSetID).GetNameTag();
        }

		// TEXT_COLOR is indexed by the rarity's integer value.
		ItemRarity.Color = Item.TEXT_COLOR[ (int) item.ItemRarity ]; //color
		// Legendary items hide the level line, and their rarity label sits at y 0 instead of 10.
		ItemRarity.transform.localPosition = new Vector3( ItemRarity.transform.localPosition.x, item.ItemRarity == Item.Rarity.Legendary ? 0 : 10, ItemRarity.transform.localPosition.z);
		
		ItemLevel.gameObject.SetActive(item.ItemRarity != Item.Rarity.Legendary);
		
		// The shown price is capped by the chosen currency's container capacity: with capacity 500
		// and a sell price of 800 the label shows 500. ConfirmSellItem still credits the uncapped
		// sell price.
		SellPrice.Text = Mathf.Min(IsNectarAvailable ? GameManager.GetPlayerData().GetNectarCapacity() : GameManager.GetPlayerData().GetBeerCapacity(), item.GetSellPrice(IsNectarAvailable)) + " " + (IsNectarAvailable ? WorldStats.GetCurrencyCharacter(ShopStats.Currency.Nectar) : WorldStats.GetCurrencyCharacter(ShopStats.Currency.Beer));
		//now Bonuses
		
		float horizontalSize = 100.0f;
		float verticalSize = 100.0f;
		
		ShowStats( horizontalSize, verticalSize, ItemStatPrefab, StatHolder);
		
		//	========================================	

        Display();
    }
	
	//Helper function to show bonus, should be on Item class I would say
	public void ShowStats(float horizontalSize, float verticalSize, GameObject statPrefab, GameObject statsHolder){
		// Rebuilds the bonus row by removing every child of statsHolder and then instantiating one
		// statPrefab per bonus, laid out left to right and centered on the holder.
		int numOfBonuses = currentItem.getAmountOfBonuses();
		
		// Centers the row: with a width of 100 and 3 bonuses, startX = -150 + 50 = -100, so the
		// stats sit at -100, 0 and 100.
		float startX = horizontalSize*numOfBonuses*-0.5f + horizontalSize*0.5f;
				
		float startY = 0.0f;
		
		//Destroy first
		if( statsHolder.transform.childCount != 0 )
		{
			for( int i = 0; i < statsHolder.transform.childCount; ++i )
			{
				// Unity's Destroy takes effect at the end of the frame, so childCount does not
				// shrink during this loop and every old child is reached.
				Destroy( statsHolder.transform.GetChild( i ).gameObject );
			}
		}
		
		Item.Bonus[] itemBonuses = currentItem.GetBonuses();
		
		for (int i = 0; i < numOfBonuses; i++){
			GameObject newStat = Instantiate( statPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			newStat.transform.parent = statsHolder.transform;
			newStat.transform.localPosition = new Vector3(startX + (horizontalSize*i), startY, -0.1f);
			newStat.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			
			// The thumb's frame index is the bonus type's integer value. The prefab must contain
			// children named Thumb, Title Label and Value Label.
			var packedSprite = newStat.transform.FindChild("Thumb").GetComponent<PackedSprite>();
			packedSprite.SetFrame(0, (int)itemBonuses[i].type);
			
			newStat.transform.FindChild("Title Label").GetComponent<SpriteText>().Text = GetStatName( itemBonuses[ i ].type );
			newStat.transform.FindChild("Value Label").GetComponent<SpriteText>().Text = GetStatItemBonusValueString( itemBonuses[ i ].type );
		}
	}
	
	public string GetStatName( HeroStats.BonusType type )
	{
		// Looks up the bonus type's id in HeroStats.BonusTypesIds by its integer value and wraps
		// it in braces as a text tag.
		return "{" + HeroStats.BonusTypesIds[ ( int )type ] + "}";
	}
	
	public string GetStatItemBonusValueString( HeroStats.BonusType StatType )
	{
		// AttackSpeed is multiplied by -2 and rounded to 2 decimals (-0.15 gives "+ 0.3"). Roar is
		// rounded to 2 decimals, Health and Damage are truncated to whole numbers, and every other
		// type is shown as a percentage with one decimal (0.125 gives "+ 12.5%").
		string beginString = orangeColor + "+ ";
		
		if( StatType == HeroStats.BonusType.AttackSpeed )
		{
			beginString += Math.Round( (double)( currentItem.GetStatBonus( StatType ) * -2 ), 2 ).ToString();
		}
		else if( StatType == HeroStats.BonusType.Roar )
		{
			beginString += Math.Round( currentItem.GetStatBonus( StatType ), 2 ).ToString();
		}
		else if( StatType == HeroStats.BonusType.Health || StatType == HeroStats.BonusType.Damage )
		{
			beginString += ( ( int )currentItem.GetStatBonus( StatType ) ).ToString();
		}
		else
		{
			beginString += Math.Round( currentItem.GetStatBonus( StatType ) * 100, 1 ).ToString() + "%";
		}
		
		return beginString;
	}
	
	public void ConfirmSellItem(object obj) {
        // Removes the item from the hero, logs the sale and credits the uncapped sell price in
        // nectar or beer. OnSellItem passes null when no confirmation was shown, so the message is
        // dismissed only for a non-null obj.
        currentHero.RemoveItem(currentItem);
        EventsManager.Instance.LogItemSold(currentItem);
        GameManager.GetPlayerData().StoreCurrency(IsNectarAvailable ? BuildingStats.BuildingProductionType.Nectar : BuildingStats.BuildingProductionType.Beer, currentItem.GetSellPrice(IsNectarAvailable));
        if (obj != null)
        {
            MessagePopupBehaviour.Dismiss();
        }
        // Special items finish through GameManager.SellItem, which is given FinalizeSell as its
        // callback. Meanwhile the popup closes without fading and a black fade with the selling
        // text covers the wait.
        if (currentItem.ItemRarity == Item.Rarity.Special)
        {
            GameManager.Instance.SellItem(FinalizeSell);
            CloseWithoutFading(); //this "close" should not be visible to the user, because then we fade to black in this method from FinalizeSell

            //Ensure the panel is back on screen after every purchase request
            if (GameManager.Instance.notificationManager != null)
            {
                GameManager.Instance.notificationManager.SetPanelOnScreen(gameObject);
            }
			
            MapManager.FadeBlackBackground(0, 0.6f, 0.2f, -1, -1, 1, true, "{item_selling}");
        }
        else
        {
            // Other items finish immediately.
            ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
            FinalizeSell(null);
        }
    }

    private void FinalizeSell(BuyRequest request)
    {
        // Closes with justSold true, so a sold craft item is not also logged as stored.
        ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
        Close(true);
    }
	
	public void CancelSellItem(object obj){
		MessagePopupBehaviour.Dismiss();
	}
	
	public void OnSellItem(IUIObject obj) {
        // Asks for confirmation when the sell currency's container is already full, meaning
        // capacity minus the current amount is zero; otherwise it sells at once.
        Player player = GameManager.GetPlayerData();
        if ((IsNectarAvailable && ((player.GetNectarCapacity() - player.GetNectar()) == 0)) ||
           ((!IsNectarAvailable && ((player.GetBeerCapacity()) - player.GetBeer()) == 0)))
        {
            MessagePopupBehaviour.DisplayMessage("{message_containersfull_title}",
                IsNectarAvailable ? "{message_nectarfull_text}" : "{message_beerfull_text}",
                "{yes}", ConfirmSellItem, false);
        }
        else
            ConfirmSellItem(null);
	}
	
	private void FinalizeEquip(int slotId)
	{
		// both from Inventory or from Craft (selecting a victim), the same will happen, equip the item.
		if( currentHero.IsEquipSlotFree( currentItem.Type, slotId ) || situation == Situation.FromInventory )
        {
			currentHero.EquipItem( currentItem, slotId );
			EventsManager.Instance.LogItemEquipped(currentItem);
        }
        // from Craft where we have to decide which item we want to replace with the new one
        else if (situation == Situation.FromCraft)
		{
			EventsManager.Instance.LogItemStored(currentItem);
		}
		
		GameManager.Instance.GetNetworkManager().UseItem( GameManager.GetPlayerData(), currentHero, currentItem );

        UpdateDisplayInfoDependingIfItIsEquiped();

        CloseWithoutFading(); //Will decticate the popup in the case of Craft and comeback to previous state because we wont do a pingpong if always going back to previous
        HeroInfoPopupBehaviour hipopup = (HeroInfoPopupBehaviour)GenericPopupBehaviour.GetPopup("Hero Info Panel").GetComponent<HeroInfoPopupBehaviour>();
        hipopup.Display(currentHero);
        if (hipopup.isVisible)
        {
            hipopup.ShowPage(1);
        }
    }
	
	public void UpdateDisplayInfoDependingIfItIsEquiped() {
		// When the item is already equipped, the equip button is disabled and greyed and the
		// equipped label is shown; slot button visibility is then recomputed.
		bool isItemEquiped = currentHero.IsItemEquiped(currentItem);

        equipButton.controlIsEnabled = !isItemEquiped;
        equipButtonLabel.Color = !isItemEquiped ? Color.white : Color.gray;
		equipButton.Color = !isItemEquiped ? m_buttonGreen : m_buttonDisabled;

        equipedItemLabel.SetActive(currentHero.IsItemEquiped(currentItem));
        UpdateDisplayInfoSlotsNumber(isItemEquiped);
    }

    public void UpdateDisplayInfoSlotsNumber(bool isItemEquiped) {
		// An unequipped item whose type has two or more slots, outside Bonus, hides the equip
		// button and shows one button per slot instead. With a single slot, or when the item is
		// already equipped, only the equip button shows. In Bonus, neither appears.
		bool hasMoreThanOneSlot = currentHero.CountEquipSlots(currentItem.Type) > 1;
		
		bool canBePutDirectly = (!hasMoreThanOneSlot || isItemEquiped) && situation != Situation.Bonus;
		bool showSlotButtons = !canBePutDirectly && situation != Situation.Bonus;
		
		equipButton.gameObject.SetActive( canBePutDirectly );
		
		// equipOnSlotsLabels is indexed in step with equipOnSlotsButtons, and i is the slot number
		// passed to the hero.
		for( int i = 0; i < equipOnSlotsButtons.Length; ++i)
		{
			equipOnSlotsButtons[ i ].gameObject.SetActive( showSlotButtons );
			
			if( showSlotButtons )
			{
				if( currentHero.IsEquipSlotFree(currentItem.Type, i) )
				{
					equipOnSlotsLabels[ i ].SetText( "{item_detail_equip_button}" );
				}
				else
				{
                    // A taken slot shows the replace text, with $item replaced by the full name of
                    // the item already equipped there.
                    equipOnSlotsLabels[i].SetText("{item_detail_replace_button}", "$item", currentHero.GetEquippedItem(currentItem.Type, i).FullName);
				}
			}
		}
	}

	/// <summary>
	/// The single equip button and the first slot button both target slot 0.
	/// </summary>
	public void OnEquipItem(IUIObject button) { FinalizeEquip(0); }
	public void OnEquipItemOnSlot1() { FinalizeEquip(0); }
	public void OnEquipItemOnSlot2() { FinalizeEquip(1); }
	
	public override void Close()
	{
        // A plain Close counts as not sold.
        Close(false);
	}

    public void Close(bool justSold)
    {
        CloseWithoutFading(); //Will dedicate the popup in the case of Craft and comeback to previous state because we wont do a pingpong if always going back to previous

        // Craft and Bonus both return to the item craft menu; the inventory returns to the hero
        // info panel on page 1.
        if (situation != Situation.FromInventory)
        {
            ItemCraftMenuPopupBehaviour temp = (ItemCraftMenuPopupBehaviour)GenericPopupBehaviour.GetPopup("Item Craft Menu Panel").GetComponent<ItemCraftMenuPopupBehaviour>();
            temp.Display(currentHero);
        }
        else
        {
            var hero = GenericPopupBehaviour.GetPopup("Hero Info Panel").GetComponent<HeroInfoPopupBehaviour>();
            hero.Display(currentHero);

            if (hero.isVisible)
            {
                hero.ShowPage(1);
            }
        }

        if (situation == Situation.FromCraft && !justSold)
        {
            EventsManager.Instance.LogItemStored(currentItem);
        }
    }
	
    //	========================================	
}
