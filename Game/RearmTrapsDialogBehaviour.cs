/*
 * Runs a popup that offers to rearm the player's traps, either by paying the gold and nectar costs
 * or by paying gems for an automatic rearm. Start checks the player's trap state and queues
 * DisplayIfNecessary to run once the screen is empty; that method fills in the prices and trap
 * images before showing the dialog. Each button handler spends currency, or starts a purchase
 * transaction when the player is short, then rearms the traps and refreshes the edit map and edit
 * UI if they exist. A static flag limits the automatic display to the first instance that reaches
 * it.
 */
using UnityEngine;
using System.Collections.Generic;
using SOLNOZO.Model;
using static SOLNOZO.Model.BuildingStats;

public class RearmTrapsDialogBehaviour : GenericPopupBehaviour
{
	public UIButton InstantRearmAllButton;
	public UIButton AutoRearmAllButton;
	
	public SpriteText CostLabel;
	
	public PackedSprite TrapCowImage;
	public PackedSprite TrapHammerImage;
	public PackedSprite TrapIceImage;
	public PackedSprite TrapThunderImage;
	public PackedSprite TrapChickenImage;
	public PackedSprite TrapHeroImage;
	public PackedSprite TrapMoleImage;
	
	/// <summary>
	/// Static, so it is shared by every instance of the dialog. Once any instance has displayed,
	/// later instances skip the automatic queueing in Start.
	/// </summary>
	private static bool wasAlreadyShown = false;
	
	void Start()
	{
		desactivateOnClose = false;
		base.Start();
		
		if(GameManager.GetPlayerData() != null)
		{
			// Refreshes the rearm information, including isThereLockedTrap, before the condition
			// below reads it.
			GameManager.GetPlayerData().ObtainTrapsRearmInformation();
			
			// The popup is queued only when every one of these holds: a trap needs rearming, the
			// tutorial is over, the game is not running in the admin tool, and no earlier display
			// has happened.
			if(CanShowPopup() && GameManager.GetPlayerData().isThereLockedTrap && !GameManager.GetPlayerData().IsInTutorial() && !GameManager.Instance.isPlayedInAdminTool && !wasAlreadyShown)
			{
				GameManager.Instance.notificationManager.RegisterInQueue(new OnSceenIsEmpty(DisplayIfNecessary));
			}
		}
	}

    /// <summary>
    /// Binds both buttons to this script, refreshes the prices and images, then shows the dialog.
    /// It is also called again after a successful gem purchase, so the player sees updated prices.
    /// </summary>
    public void DisplayIfNecessary()
	{
		if (InstantRearmAllButton != null)
			InstantRearmAllButton.scriptWithMethodToInvoke = this;
		
		if (AutoRearmAllButton != null)
			AutoRearmAllButton.scriptWithMethodToInvoke = this;
		
		UpdateCostFields();
		UpdateTrapsImages();
		Display();
		
		wasAlreadyShown = true;
	}
	
	/// <summary>
	/// Handles the completion of one gold or nectar transaction. helper.Data is the two-element
	/// array built in OnInstantRearmAll, holding the currency type and then the price. Nothing
	/// happens on failure.
	/// </summary>
	private void OnRearmAllHelperHandler(TransactionsHelper helper)
	{
		if(helper.Success)
		{
			Player playerData = GameManager.GetPlayerData();
			
			object[] objects = (object[])helper.Data;
			
			BuildingProductionType type = (BuildingProductionType)objects[0];
			int price = (int)objects[1];
			
			bool spent = playerData.SpendCurrency(type, price);
			
			if(spent)
			{
				// Traps are rearmed only if the currency was actually deducted. The visuals below
				// are refreshed in either case.
				playerData.RearmAllTraps(0, type);
			}

			EditMapManager editMapManager = GetEditMapManager();
			if (editMapManager != null) {
				editMapManager.ReinitVisualsAllTraps();
				
				EditUIManager manager = ImportantGameObjectHolder.editUIManager;
				if(manager != null)
				{
					manager.UpdatePlayerData();
					manager.RefreshCurrentButtons();
				}
			}
		}
	}
	
	/// <summary>
	/// The dialog closes first, and up to two independent transactions follow, one for gold and one
	/// for nectar. Each transaction rearms through OnRearmAllHelperHandler when it succeeds. A
	/// currency whose cost is zero starts no transaction. The event log records both prices,
	/// including zeros, whether or not any transaction runs.
	/// </summary>
	private void OnInstantRearmAll()
	{
		Close();
		Player playerData = GameManager.GetPlayerData();
		
		if(playerData == null)
		{
			return;
		}

		
		BuildingProductionType productionCurrency = BuildingProductionType.Gold;
		int totalPrice = playerData.GetTrapsRearmCostInCurrency(0, productionCurrency);
		if(totalPrice > 0)
			TransactionsHelper.StartTransaction(ShopStats.Currency.Gold, totalPrice, OnRearmAllHelperHandler, new object[]{productionCurrency, totalPrice}, TransactionsHelper.TransactionType.Currencies);
		
		productionCurrency = BuildingProductionType.Nectar;
		int nectarPrice = playerData.GetTrapsRearmCostInCurrency(0, productionCurrency);
		if(nectarPrice > 0)
			TransactionsHelper.StartTransaction(ShopStats.Currency.Nectar, nectarPrice, OnRearmAllHelperHandler, new object[]{productionCurrency, nectarPrice}, TransactionsHelper.TransactionType.Currencies);
		
		EventsManager.Instance.LogRearmTraps(totalPrice, nectarPrice);
	}
	
	/// <summary>
	/// Pays gems for an automatic rearm capped at Building.TRAPS_AUTO_REARM_MAX. If the gems can be
	/// spent right away, the traps are rearmed, the purchase is sent to the network manager and
	/// autosave resumes. Otherwise a gem purchase transaction is started.
	/// </summary>
	private void OnAutoRearmAll()
	{
		Player playerData = GameManager.GetPlayerData();
		
		if(playerData == null)
		{
			return;
		}
		
		int price = playerData.GetTrapsRearmCostInGems(Building.TRAPS_AUTO_REARM_MAX);

		if(playerData.SpendHardCurrency(price))
		{
		
			playerData.RearmAllTraps(Building.TRAPS_AUTO_REARM_MAX, BuildingProductionType.Nothing);
			
			GameManager.Instance.GetNetworkManager().BuyTrapRearm(GameManager.GetPlayerData(), price);
			
			GameManager.Instance.ResumePlayerDataAutosave();
			
			EventsManager.Instance.LogRearmTrapsForGems(price);

			EditMapManager editMapManager = GetEditMapManager();
			if (editMapManager != null) {
				editMapManager.ReinitVisualsAllTraps();
				
				EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
				if(editUIManager != null)
				{
					editUIManager.UpdatePlayerData();
					editUIManager.RefreshCurrentButtons();
				}
			}
		}
		else
		{
			// After a successful purchase, OnTransactionEnded reopens the dialog, so the player
			// presses the button again to spend the new gems.
			TransactionsHelper.StartTransaction(ShopStats.Currency.Gems, price, OnTransactionEnded, null, TransactionsHelper.TransactionType.Currencies);
		}
		
		Close();
	}
	
	public void OnTransactionEnded(TransactionsHelper transaction)
	{
		if (transaction.Success) {
			DisplayIfNecessary();
		}
	}
	
	/// <summary>
	/// Returns null and logs an error when no edit map manager is registered. Both callers then
	/// skip all visual refreshes.
	/// </summary>
	private static EditMapManager GetEditMapManager() {
		if (ImportantGameObjectHolder.editMapManager == null)
		{
			Debug.LogError("This command works only in edit scene");
			return null;
		}
		
		return ImportantGameObjectHolder.editMapManager;
	}
	
	private void UpdateCostFields()
	{
		Player player = GameManager.GetPlayerData();
		if(player == null)
		{
			return;
		}
		
		int goldPrice, nectarPrice;
		if(CostLabel != null)
		{
			goldPrice = player.GetTrapsRearmCostInCurrency(0, BuildingProductionType.Gold);
			nectarPrice = player.GetTrapsRearmCostInCurrency(0, BuildingProductionType.Nectar);

			// Each price appears only when it is above zero, prefixed with red when the player
			// can't afford it and reset to white before the currency glyph. For example, a gold
			// cost of 120 with 100 gold in hand yields red "120 ", then white, then the gold
			// glyph. A three-space gap separates the two prices when both are shown.
			CostLabel.Text = ((goldPrice <= 0) ? string.Empty : (((goldPrice <= player.GetGold()) ? string.Empty : Color.red.ToString()) + goldPrice.ToString() + " " + Color.white + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gold)))
				+ ((goldPrice > 0 && nectarPrice > 0) ? "   " : string.Empty)
					+ ((nectarPrice <= 0) ? string.Empty : (((nectarPrice <= player.GetNectar()) ? string.Empty : Color.red.ToString()) + nectarPrice.ToString() + " " + Color.white + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Nectar)));
			
			// The instant button is greyed and disabled only when both prices exceed the player's
			// funds, and only when CostLabel exists. If one currency is affordable, the button
			// stays usable.
			if (goldPrice > player.GetGold() && nectarPrice > player.GetNectar() && InstantRearmAllButton != null) {
				Color colorInactive = new Color(0.43137254902f, 0.43137254902f, 0.43137254902f, 1);
				InstantRearmAllButton.SetColor(colorInactive);
				InstantRearmAllButton.enabled = false;
				
				InstantRearmAllButton.transform.GetChild(0).GetComponent<SpriteText>().SetColor(colorInactive);
				
				if (InstantRearmAllButton.GetComponent<BoxCollider>() != null)
					InstantRearmAllButton.GetComponent<BoxCollider>().enabled = false;
			}
		}
		
		if(AutoRearmAllButton != null)
		{
			Transform labelTransform = AutoRearmAllButton.transform.FindChild("Label");
			if(labelTransform != null)
			{
				SpriteText autoRearmLabel = labelTransform.GetComponent<SpriteText>();
				if(autoRearmLabel != null)
				{
					int priceInHardCurrency = player.GetTrapsRearmCostInGems(Building.TRAPS_AUTO_REARM_MAX);
					autoRearmLabel.Text = priceInHardCurrency.ToString() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);
					
					EventData eventData = GameManager.Instance.CachedDiscountEventData;
					// With an active auto-rearm discount, the label shows the discount percentage
					// beside the price that this overload returns. Otherwise any discount layout
					// is cleared.
					if (eventData != null && eventData.type == global::EventData.Type.Discount_Auto_Rearm) {
						EditUIManager.AlignDiscountedPriceButton(autoRearmLabel.gameObject, true, eventData.GetDiscountProcent(), player.GetTrapsRearmCostInGems(Building.TRAPS_AUTO_REARM_MAX, null, true));
					} else {
						EditUIManager.AlignDiscountedPriceButton(autoRearmLabel.gameObject, false, string.Empty, 0);
					}
				}
			}
		}
	}
	
	private void UpdateTrapsImages()
	{
		
		Player player = GameManager.GetPlayerData();
		if(player == null)
		{
			return;
		}
		
		Dictionary<int, bool> status = player.QueryTrapsLockStatus();
		/*
		 * - Cow (27)
		 * - Hammer (20)
		 * - Ice (21)
		 * - Thunder (26)
		 * - Superchicken (28)
		 * - Hero (36)
		 * - Gold mole (41)
		 */
		UpdateTrapImage(TrapCowImage, 27, status);
		UpdateTrapImage(TrapHammerImage, 20, status);
		UpdateTrapImage(TrapIceImage, 21, status);
		UpdateTrapImage(TrapThunderImage, 26, status);
		UpdateTrapImage(TrapChickenImage, 28, status);
		UpdateTrapImage(TrapHeroImage, 36, status);
		UpdateTrapImage(TrapMoleImage, 41, status);
	}
	
	private void UpdateTrapImage(PackedSprite image, int trapType, Dictionary<int, bool> status)
	{
		if(image == null)
			return;
		
		// A trap type that is missing from the status map is treated the same as a false entry,
		// which dims the image to half-transparent grey. Only a true entry shows the image in full
		// white.
		if(!status.ContainsKey(trapType) || !status[trapType])
		{
			image.Color = new Color(.5f, .5f, .5f, .5f);
		}
		else
		{
			image.Color = Color.white;
		}
	}
}
