/*
 * Drives a time-limited in-app offer popup: either a free-builder gem pack or a gem pack with Loki
 * troops, chosen by offerId. Start works out when the current offer window ends from the player's
 * registration date and a table of start days. It stores the result in the static expirationTime
 * and selectedOffer, which every instance shares, so the first instance that finds an open window
 * claims it. Display queues OnScreenIsEmpty, which fills prices and texts and shows the popup. Buy
 * runs the store purchase, and TransactionCompletedSuccessfully grants gems and troops or a
 * builder token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class OfferPopupBehaviour : GenericPopupBehaviour
{
	// Offer IDs
	private const int FREE_BUILDER_OFFER = 1001;
	private const int FREE_5_LOKI_OFFER = 1002;
	private const int FREE_20_LOKI_OFFER = 1003;

	// Control fields
	public SpriteText TextCountdown;
	public SpriteText Price;			// the price in dollars
	public SpriteText LokiQuantity;
	public SpriteText Text1;			// "you'll get x gems"
	public SpriteText Text2;			// "and a strong free loki will be yours"
	public UIButton BuyButton;

	// Control fields	- set in Inspector editor
	public int offerId = FREE_BUILDER_OFFER;
	public float price = 9.99f;
	public int gems = 1400;
	public int offerLengthInDays = 1;
	public int lokiQuantity = 20;

	// Fields - possible values when the offers should start, in days after register
	private int[] startLokiDays        = {150, 145, 140, 135, 130, 125, 120, 115, 110, 105, 100, 95, 90, 85, 80, 75, 70, 60, 52, 50, 42, 40, 30, 20, 15, 10, 4};
	private int[] startHouseDays       = {65, 55, 45, 35, 25, 13, 7, 1};

	// Misc attributes
	public static DateTime expirationTime;
	public static bool shownAtStart;
	public static int selectedOffer = 0;			// 0 - no offer selected, otherwise the id of the selected offer
	private int dataReceivedErrorCatched;
	
	
	void Awake()
	{
		this.desactivateOnClose = false;
		base.Awake();
	}
	
	void Start()
	{
		if (GameManager.GetPlayerData() != null)
		{	
			BuyButton.scriptWithMethodToInvoke	 = this;
			BuyButton.methodToInvoke = "Buy";
			
			// selectedOffer is static, so once one instance has claimed an open window, instances
			// started later skip the calculation.
			if (selectedOffer == 0)	// all offers are unselected at start
			{
				InitOfferExpiration();
			}

			base.Start();
		}
	}
	
	private void InitOfferExpiration()
	{
		// Both Loki offers use the Loki table; any other id uses the house table.
		int[] startDays = offerId == FREE_5_LOKI_OFFER || offerId == FREE_20_LOKI_OFFER ? startLokiDays : startHouseDays;
		
		for (int i = 0; i < startDays.Length; i++)
		{
			// Milliseconds become ticks by multiplying by 10000, since a tick is 100 ns. Walking
			// the descending table, the first day already passed is the most recent start: a
			// player registered 20 days ago skips house days 65 to 25 and stops at 13.
			if (GameManager.GetPlayerData().creationDateTime.Ticks + WorldStats.DaysToTicks(startDays[i]) < GameManager.GetTimeNowInMiliseconds() * 10000)
			{	
				// For the builder offer the last table entry, day 1 for the house table, always
				// gets a one-day window, overriding the Inspector value.
				if (offerId == FREE_BUILDER_OFFER && i == startDays.Length - 1)
				{
					offerLengthInDays = 1;
				}
				
				// Window end = registration + start day + length. In the example above, 13 + 1
				// gives day 14, already past on day 20, so selectedOffer stays 0 and nothing is
				// offered.
				expirationTime = new DateTime(GameManager.GetPlayerData().creationDateTime.Ticks + WorldStats.DaysToTicks(startDays[i] + offerLengthInDays));
				
				if (expirationTime.Ticks / 10000 > GameManager.GetTimeNowInMiliseconds())
				{
					selectedOffer = offerId;
				}
				
				// Stops at the first reached start day whether or not its window is still open, so
				// older start days are never tried.
				return;
			}
		}
		
		// When no start day has been reached yet, the expiration is the registration time, which
		// is already past, so IsCurrentOfferValid returns false.
		expirationTime = GameManager.GetPlayerData().creationDateTime;
	}
	
	public void Display()
	{
		shownAtStart = true;
		GameManager.Instance.notificationManager.RegisterInQueue(new OnSceenIsEmpty(OnScreenIsEmpty));	// will be called when screen is empty
	}
	
	public IEnumerator DisplayWithDelay()
	{
		shownAtStart = true;
		// Waits three seconds before queueing. DisplayCurrentOffer takes this path only while
		// shownAtStart is still false.
		yield return new WaitForSeconds(3f);
		GameManager.Instance.notificationManager.RegisterInQueue(new OnSceenIsEmpty(OnScreenIsEmpty));	// will be called when screen is empty
	}

	public override void Close()
	{
		// BuyGems is started by name in Buy, which is what lets it be stopped by name here.
		StopCoroutine("BuyGems");
		base.Close();
	}
	
	private void OnScreenIsEmpty()
	{
		if (offerId == FREE_20_LOKI_OFFER)
		{
			// A player with no purchases gets the 20-Loki offer turned into the 5-Loki offer. Id,
			// price, gems and troop count all change, and selectedOffer follows so the static
			// helpers see the new id.
			if (GameManager.Instance.totalBuys == 0)
			{
				offerId = FREE_5_LOKI_OFFER;
				selectedOffer = FREE_5_LOKI_OFFER;
				price = 4.99f;
                gems = 600;
                lokiQuantity = 5;
			
				LokiQuantity.Text = "x" + lokiQuantity;
			}
			
			Text2.SetText("{offer_get_loki}", "$q", lokiQuantity.ToString());	// get the troop(s)
		}
		
		ShopStats si = WorldStats.GetInstance().GetShopStatsByShopId(offerId);
		if (si != null)
		{
			IAPProduct product = InAppPurchaseManager.Instance.GetProduct(si.GetShopId());
			// The price is shown only once the store product is loaded. Until then the buy button
			// stays disabled and product data is requested.
			if (product != null)
			{
				BuyButton.controlIsEnabled = true;
				Price.SetText("{offer_price_only}", "$q", InAppPurchaseManager.FormatPrice(product, si.GetPrice()));
			}
			else
			{
				BuyButton.controlIsEnabled = false;
				RequestInAppProductData();
				
				Price.Text = string.Empty;
			}
		}

		Text1.SetText("{offer_buy_gem_pack}", "$q", gems.ToString());	// buy x gems
		
		base.Display();
	}
	
	private void RequestInAppProductData()
	{
		ShopStats offerItem = WorldStats.GetInstance().GetShopStatsByShopId(offerId);
		
		InAppPurchaseManager.Instance.AddShopID(offerItem.GetShopId());
		// InAppProductsDataReceived unsubscribes itself first, so each request gets a single
		// callback.
		InAppPurchaseManager.Instance.productsDataReceived += InAppProductsDataReceived;
		InAppPurchaseManager.Instance.RequestProductData();
	}
	
	private void InAppProductsDataReceived()
	{
		ShopStats offerItem = WorldStats.GetInstance().GetShopStatsByShopId(offerId);
		
		InAppPurchaseManager.Instance.productsDataReceived -= InAppProductsDataReceived;
		
		if (offerItem != null)
		{
			IAPProduct product = InAppPurchaseManager.Instance.GetProduct(offerItem.GetShopId());
			if (product != null)
			{
				try
				{
					Price.SetText("{offer_price_only}", "$q", InAppPurchaseManager.FormatPrice(product, offerItem.GetPrice()));
					BuyButton.controlIsEnabled = true;
				}
				catch
				{
					// The counter is never reset, so the sixth formatting failure over the popup's
					// lifetime closes it instead of requesting the data again.
					dataReceivedErrorCatched++;
					if (dataReceivedErrorCatched <= 5)
					{
						RequestInAppProductData();
					}
					else
					{
						Close();
					}
				}
			}
		}
		else
		{
			RequestInAppProductData();
		}
	}
	
	void Update()
	{
		if (isVisible && IsCurrentOfferValid())
		{
			// Ticks divided by 10000 give milliseconds, and the gap to now is divided by 1000 for
			// seconds. For example, an expiration 90500 ms ahead shows 90 seconds.
			TextCountdown.Text = WorldStats.ConvertSecondsToLongString((int)(expirationTime.Ticks / 10000 - GameManager.GetTimeNowInMiliseconds()) / 1000);
		}

		base.Update();
	}
	
	private void Buy()
	{
		// Stops a purchase still in progress so that only one BuyGems runs at a time.
		StopCoroutine("BuyGems");
		
		ShopStats offerItem = WorldStats.GetInstance().GetShopStatsByShopId(offerId);
		StartCoroutine("BuyGems", offerItem);
	}
	
	private IEnumerator BuyGems(ShopStats offerItem)
	{
		ApplicationPauseHandler.isBuyingGems = true;

		// hide UI components visible on top of the offer
		CloseWithoutFading();

		// we show the popup with waiting for the confirmation
		MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -1.7f, -1f, 1, true, "{Transaction_Waiting_For_Confirmation}...");

		// The delegate runs when the store reports the result. BuyGems itself ends one frame after
		// starting the purchase, so stopping the coroutine later does not withdraw the delegate
		// already handed over.
		InAppPurchaseManager.Instance.PurchaseConsumableProduct(offerItem,
		                                delegate(bool didSucceed) 
		                                {
											if (didSucceed) 
											{
												OnInAppTransactionSuccess(offerItem);
												
												// the faded background will disappear immediately
												MapManager.FadeBlackBackground(-1f, 0.6f, 0f, -1.7f, -1f, 1, true, string.Empty);
											}
											else
											{
												// restore the background as it was
												MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -1.7f, -1f, 0, false, string.Empty);
											}
										});

		yield return null;
	}
	
	private void OnInAppTransactionSuccess(ShopStats item)
	{
		this.StartSecureCoroutine(TransactionCompletedSuccessfully(item));
	}
	
	private IEnumerator TransactionCompletedSuccessfully(ShopStats offerItem)
	{
		// Counting the purchase also means a later OnScreenIsEmpty no longer turns the 20-Loki
		// offer into the 5-Loki one.
		GameManager.Instance.totalBuys++;	// store the number of total payments
		
		// add hard currency to player
		GameManager.GetPlayerData().StoreHardCurrency(offerItem.GetItemID());
		
		// if loki offer, then get a free loki troop
		if (offerId == FREE_5_LOKI_OFFER || offerId == FREE_20_LOKI_OFFER)
		{
			bool fadeOutBackground = false;
			fadeOutBackground = true;
			
			MessagePopupBehaviour.DisplayMessage("{Transaction_Completed_Title}", "{Transaction_Completed_Acquired}\n{Transaction_Completed_Loki}", "{great}", OnDismissConfirmation, OnDismissConfirmation, fadeOutBackground,
				new Dictionary<string, string>{{"$amount", offerItem.GetItemID().ToString()},
				{"$q", lokiQuantity.ToString()}}, true);
			
			// One troop is stored per frame. A troop is placed on the map only when StoreTroop
			// returns the tavern that received it.
			for (int i = 0; i < lokiQuantity; i++)
			{
				Troop lokiTroop = new Troop(TroopStats.TROOP_TYPE_LOKI);
				Building tavernThatReceives = GameManager.GetPlayerData().StoreTroop(lokiTroop, true);
				
				if (tavernThatReceives != null)
				{
					EditMapManager emm = ImportantGameObjectHolder.editMapManager;
					emm.InstanciateTroop(lokiTroop, tavernThatReceives, emm.tavernBuilding.transform.localPosition);
				}
				
				yield return null;
			}
		}
		else	// seems it's a gems offer (or other in the future)
		{		
			MessagePopupBehaviour.DisplayMessage("{mobilepay_congrats_title}", "{mobilepay_congrats_message} !!\n{message_freebuilder_text}", "Great!", OnDismissConfirmation, OnDismissConfirmation,
				new Dictionary<string, string>{{"$amount", offerItem.GetItemID().ToString()}});

			// Setting the token makes IsCurrentOfferValid false for the builder offer, which
			// requires builderToken to be 0.
			GameManager.GetPlayerData().builderToken = 1;	// add 1 builder token
		}

		ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
		// Re-evaluates the offer display now that the purchase has changed the values the offer
		// checks.
		ImportantGameObjectHolder.editUIManager.DisplayCurrentOffer();
		
		EventsManager.Instance.LogBuyGems(offerItem);
	}
	
	private void OnDismissConfirmationFreeBuilder(IUIObject obj)
	{
		MessagePopupBehaviour.Dismiss();
		ImportantGameObjectHolder.editUIManager.ShowItemInShop(4, ShopStats.Category.Resources);	// resources tab
	}
	
	private void OnDismissConfirmation(IUIObject obj)
	{
		MessagePopupBehaviour.Dismiss();
	}
	
	public static bool IsCurrentOfferValid()
	{
		if (GameManager.Instance.isPlayedInAdminTool)
		{
			return false;
		}
		
		switch (selectedOffer)
		{
			// The builder offer also needs a last mission level of at least 2, a builder maximum
			// of exactly two and no builder token. The Loki offers need only an unexpired window.
			case FREE_BUILDER_OFFER:		return expirationTime.Ticks / 10000 > GameManager.GetTimeNowInMiliseconds() && GameManager.Instance.MissionsData.GetLastLevel() >= 2 && GameManager.GetPlayerData().GetBuildersMaxCount() == 2 && GameManager.GetPlayerData().builderToken == 0;
			case FREE_5_LOKI_OFFER:
			case FREE_20_LOKI_OFFER:		return expirationTime.Ticks / 10000 > GameManager.GetTimeNowInMiliseconds();
			// A selectedOffer of 0, meaning none selected, and any unknown id are invalid.
			default:						return false;
		}
	}
	
	public static bool IsCurrentOfferLoki()
	{
		return selectedOffer == FREE_5_LOKI_OFFER || selectedOffer == FREE_20_LOKI_OFFER;
	}

	public static void DisplayCurrentOffer(EditUIManager uiManager)
	{
		// The panel is looked up by object name, picking the Loki or plain panel to match the
		// selected offer.
		OfferPopupBehaviour builderOfferPopup = GameObject.Find(IsCurrentOfferLoki() ? "Offer Panel Loki" : "Offer Panel").GetComponent<OfferPopupBehaviour>();
		
		// allow only one special sales popup
		if (CanShowSalesPopup())
		{
			if (!shownAtStart)
			{
				builderOfferPopup.StartSecureCoroutine(builderOfferPopup.DisplayWithDelay());
			}
			else
			{
				builderOfferPopup.Display();
			}
		}
	}
}
