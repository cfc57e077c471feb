/*
 * Offers five real-money gem packs. SetPaymentPricepoints parses a JSON price list, picks five
 * entries spread across it and fills the five rows, shrinking price text until it fits; a loading
 * text shows until then, and an error text on failure. The parallel arrays of ids, prices, amounts
 * and labels are indexed by slot 0–4, and each buy button carries its slot as Data. BuyGems asks
 * the browser communicator for the payment, waits, and on completion credits the gems. Display
 * hides the Shop Details panel; Close reopens it on the currencies category.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

using System.Collections;
using MiniJSON;

public class MobilePaymentsPopupBehaviour : GenericPopupBehaviour {
    public GameObject loadingText;
    
    public GameObject[] paymentItems = new GameObject[5];
    
    private SpriteText[] itemsPriceLabels = new SpriteText[5];
    private SpriteText[] itemsAmountLabels = new SpriteText[5];
    private SpriteText[] itemsCurrencyLabels = new SpriteText[5];
    
    private int [] itemsAmounts =  new int[5];
    private float[] itemsPrices = new float[5]; //real money prices
    private string[] itemsFacebookIds = new string[5];
    
    /// <summary>
    /// ClearList restores these sizes because fitting shrinks labels in place, and the shrinking
    /// would otherwise build up across displays.
    /// </summary>
    private const float PRICE_DEFAULT_SIZE = 65.0f; //non-localized, fix size
    private const float CURRENCY_DEFAULT_SIZE = 40.0f; //non-localized, fix size
    private const float CURRENCY_LEFT_MARGIN = 10.0f;
    
    private const float PRICE_RESIZE_STEP = 0.9f;
    private const float PRICE_POSITION_LIMIT = 750.0f;
    
    private string currencyName;
    private float exchangeRate;
    
    public void Start() {
        
        // Assumes exactly five rows, each with children named Price, Amount, Currency and
        // ButtonBack; ClearList and FillPricepointInfo use those labels without null checks.
        for(int i = 0; i < 5; i++) {
            foreach(Transform t in paymentItems[i].transform) {
                if(t.name == "Price") {
                    itemsPriceLabels[i] = t.GetComponent<SpriteText>();
                }
                else if(t.name == "Amount") {
                    itemsAmountLabels[i] = t.GetComponent<SpriteText>();
                }
                else if(t.name == "Currency") {
                    itemsCurrencyLabels[i] = t.GetComponent<SpriteText>();
                }
                else if(t.name == "ButtonBack") {
                    t.GetComponent<UIButton>().AddValueChangedDelegate(BuyCallback);
                    t.GetComponent<UIButton>().Data = i;
                }
            }
        }
        
        base.Start();
    }
    
    /// <summary>
    /// Resets every row to the loading state first, so no prices from an earlier opening stay on
    /// screen.
    /// </summary>
    public void Display() {
        ClearList();
        
        GameObject shopDetailPanel = GenericPopupBehaviour.GetPopup("Shop Details Panel");
            
        ShopDetailPopupBehaviour shopDetails = shopDetailPanel.GetComponent<ShopDetailPopupBehaviour>();
        
        shopDetails.CloseWithoutFading();
        
        DisplayWithoutAppearing();
        
        StopCoroutine("GetPaymentPricepoints");
					
        this.StartSecureCoroutine( GetPaymentPricepoints());
    }
    
    public override void Close()
    {
        StopCoroutine("GetPaymentPricepoints");
        StopCoroutine("BuyGems");
        
        CloseWithoutFading();
        
        GameObject shopDetailPanel = GenericPopupBehaviour.GetPopup("Shop Details Panel");
            
        ShopDetailPopupBehaviour shopDetails = shopDetailPanel.GetComponent<ShopDetailPopupBehaviour>();    
            
        shopDetails.DisplayCategory( SOLNOZO.Model.ShopStats.Category.Currencies, false, true);      
    }
    
    private void ClearList() {
        
        foreach(SpriteText t in itemsPriceLabels) {
                t.SetCharacterSize(PRICE_DEFAULT_SIZE); 
        }
        
        foreach(SpriteText t in itemsCurrencyLabels) {
                t.SetCharacterSize(CURRENCY_DEFAULT_SIZE); 
                // Only rows priced in a currency without a symbol set this label, so it is emptied
                // for all rows.
                t.Text = string.Empty;
        }
        
        foreach(GameObject g in paymentItems) {
            g.SetActive(false);
        }
        
        loadingText.SetActive(true);
        
        currencyName = null;
        exchangeRate = 0.0f;
        
        for(int i = 0; i < 5; i++) {
            itemsFacebookIds[i] = null;
            itemsPrices[i] = 0.0f;
            itemsAmounts[i] = 0;
        }
        
        loadingText.GetComponent<SpriteText>().Text = "{loading}...";
    }
    
    private IEnumerator GetPaymentPricepoints() {
        return null;
    }
    
    /// <summary>
    /// Expects "currency" with "usd_exchange" (a number) and "user_currency", and
    /// "payment_mobile_pricepoints" with a "pricepoints" list. A missing key, a wrong type or an
    /// empty list throws, and the catch leads to the error text; only the path that fills the rows
    /// returns early, so every other outcome ends on the error text.
    /// </summary>
    public void SetPaymentPricepoints(string fbResponse) {
        try {
            Dictionary<string,object> responseObject = Json.Deserialize(fbResponse) as Dictionary<string,object>;
            if (responseObject != null)
            {
                exchangeRate = (float)(double)((Dictionary<string,object>)responseObject["currency"])["usd_exchange"];
                
                currencyName = (string)((Dictionary<string,object>)responseObject["currency"])["user_currency"];
            
                // GBP and EUR get a rate of 1, so their gem amounts are the payout amount times
                // 100.
                if(currencyName == "GBP" || currencyName == "EUR") exchangeRate = 1.0f;
                
                Debug.Log("Currency: " + currencyName + " with exchange rate " + exchangeRate);
                
                List<object> debugPaymentOptions = (List<object>)((Dictionary<string,object>)responseObject["payment_mobile_pricepoints"])["pricepoints"];
            
                if(exchangeRate != 0.0f && currencyName != null && debugPaymentOptions != null) {
                
                    Debug.Log("Payment options: " + debugPaymentOptions.Count);
                
                    // The range starts at entry 0 and ends before the first entry whose currency
                    // differs from the user's or whose country differs from entry 0's; if entry 0
                    // itself has another currency, lastValidIndex is -1 and the error text shows.
                    int firstValidIndex = 0;
                    int lastValidIndex = debugPaymentOptions.Count - 1;
                
                    string validCountry = (string)((Dictionary<string,object>)debugPaymentOptions[0])["country"];
                
                    for(int i = 0; i <= lastValidIndex; i++) {
                        if((string)((Dictionary<string,object>)debugPaymentOptions[i])["currency"] != currencyName 
                            || (string)((Dictionary<string,object>)debugPaymentOptions[i])["country"] != validCountry) {
                            lastValidIndex = i - 1;
                            break;
                        }
                    }
                
                    if(firstValidIndex <= lastValidIndex) {
                        
                        // Takes first, quarter, middle, three-quarter and last. With 10 entries
                        // (lastValidIndex 9), middleIndex is 5 and the slots use entries 0, 2, 5,
                        // 7 and 9; with one entry all five slots show entry 0.
                        int middleIndex = (lastValidIndex + 1) / 2;
                        
                        FillPricepointInfo (0, (Dictionary<string,object>) debugPaymentOptions[firstValidIndex] );
                        FillPricepointInfo (1, (Dictionary<string,object>) debugPaymentOptions[(firstValidIndex + middleIndex)/2] );
                        FillPricepointInfo (2, (Dictionary<string,object>) debugPaymentOptions[middleIndex] );
                        FillPricepointInfo (3, (Dictionary<string,object>) debugPaymentOptions[(middleIndex + lastValidIndex)/2] );
                        FillPricepointInfo (4, (Dictionary<string,object>) debugPaymentOptions[lastValidIndex] );
                    
                        loadingText.SetActive(false);
                    
                        foreach(GameObject g in paymentItems) {
                            g.SetActive(true);
                        }
                    
                        return;
                    }
                }
            }
        } 
        catch (Exception e) {
            Debug.Log("Mobile pricepoints parsing error: " + e.Message + "\n" + e.StackTrace);
        }
        
        loadingText.GetComponent<SpriteText>().Text = "{mobilepay_error}";
    }
    
    private void FillPricepointInfo(int id, Dictionary<string,object> pricepointInfo) {
        itemsFacebookIds[id] = (string)pricepointInfo["pricepoint_id"];
        // Parsed with the invariant culture, so a dot decimal reads the same under any device
        // locale.
        itemsPrices[id] = float.Parse((string)pricepointInfo["payout_base_amount"], CultureInfo.InvariantCulture);
        
        // Floored: a payout of "2.00" at rate 0.5 gives 2 × 0.5 × 100 = 100 gems.
        itemsAmounts[id] = Mathf.FloorToInt(itemsPrices[id] * exchangeRate * 100.0f);
        
        itemsAmountLabels[id].Text = itemsAmounts[id].ToString();
        
        bool resizeWithCurrencyName = false;
        
        // The shown price is payer_amount, while the gem count comes from payout_base_amount. USD,
        // EUR and GBP get a leading symbol; any other currency shows its code in the Currency
        // label, which then must be placed and fitted too.
        if((string)pricepointInfo["currency"] == "USD") {
            itemsPriceLabels[id].Text = '$' + (string)pricepointInfo["payer_amount"];
        } else if((string)pricepointInfo["currency"] == "EUR") {
            itemsPriceLabels[id].Text = '€' + (string)pricepointInfo["payer_amount"];
        } else if((string)pricepointInfo["currency"] == "GBP") {
            itemsPriceLabels[id].Text = '£' + (string)pricepointInfo["payer_amount"];
        } else {
            itemsPriceLabels[id].Text = (string)pricepointInfo["payer_amount"];
            itemsCurrencyLabels[id].Text = (string)pricepointInfo["currency"];
            
            resizeWithCurrencyName = true;
        }
        
        PositionAndResizePriceText(id, resizeWithCurrencyName);
    }

    /// <summary>
    /// With a currency code, the code label goes 10 units right of the price's right edge at its
    /// top; if its right edge passes 750, both labels shrink by 0.9 and placement repeats. Without
    /// one, only the price is checked. From 65 the price goes 65, 58.5, 52.65 and so on until it
    /// fits.
    /// </summary>
    private void PositionAndResizePriceText(int id, bool resizeWithCurrencyName) {
        if(resizeWithCurrencyName) {
            //position currency name after price
            itemsCurrencyLabels[id].transform.localPosition = new Vector3(
                itemsPriceLabels[id].transform.localPosition.x + itemsPriceLabels[id].BottomRight.x + CURRENCY_LEFT_MARGIN, 
                itemsPriceLabels[id].transform.localPosition.y + itemsPriceLabels[id].TopLeft.y,
                itemsCurrencyLabels[id].transform.localPosition.z);
                
            if(itemsCurrencyLabels[id].transform.localPosition.x + itemsCurrencyLabels[id].BottomRight.x > PRICE_POSITION_LIMIT) {
                //still doesn't fit, resize and position again until it does.
                itemsPriceLabels[id].SetCharacterSize(itemsPriceLabels[id].characterSize * PRICE_RESIZE_STEP);
                itemsCurrencyLabels[id].SetCharacterSize(itemsCurrencyLabels[id].characterSize * PRICE_RESIZE_STEP);
                
                PositionAndResizePriceText(id, true);
            }
        }
        else {
            if(itemsPriceLabels[id].transform.localPosition.x + itemsPriceLabels[id].BottomRight.x > PRICE_POSITION_LIMIT) {
                //too big, resize and position again until it fits.
                itemsPriceLabels[id].SetCharacterSize(itemsPriceLabels[id].characterSize * PRICE_RESIZE_STEP);
                
                PositionAndResizePriceText(id, false);
            }
        }
    }

    /// <summary>
    /// During the tutorial a message refuses the purchase; otherwise BuyGems runs for the slot held
    /// in the button's Data.
    /// </summary>
    private void BuyCallback(object obj) {
        
        UIButton button = (UIButton)obj;
        int itemId = (int)button.Data;
        
        if(!GameManager.GetPlayerData().IsInTutorial()) {
            StopCoroutine("BuyGems");
            
            this.StartSecureCoroutine( BuyGems(itemId));
        }
        else {
            MessagePopupBehaviour.DisplayMessageAndDismiss("{Special_Offers_Not_Available}", "{Special_Offers_Not_Available_Tutotial}", "{OK}", button.gameObject.layer, null);
        }
    }
    
    /// <summary>
    /// Sends the slot's id and gem amount through callFromUnity and polls isDone once per frame.
    /// Only "completed" counts as paid: the buy counter rises, the thank-you shows, gems are
    /// credited, the player display refreshes and the purchase is logged to both event sinks; any
    /// other result is only logged.
    /// </summary>
    private IEnumerator BuyGems(int itemId) {
        BrowserCommunicator bc = GameManager.Instance.browserCommunicator;
        bc.callFromUnity("displayMobilePayment", itemsFacebookIds[itemId], itemsAmounts[itemId]);

        while (!bc.isDone) {
            yield return null;
        }

		if (bc.returnedData == "completed") {
			bool fadeOutBackground = true;
			GameManager.Instance.totalBuys++;
			
			DisplayThankYouMessage(itemId, fadeOutBackground);
			
			GameManager.GetPlayerData().StoreHardCurrency(itemsAmounts[itemId]);
			
			ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
			
			EventsManager.Instance.LogBuyGems("Mobile Payements", itemsAmounts[itemId], itemsPrices[itemId]);
			EventsManager.Instance.LogBuyGemsToDeltaDNA(itemId.ToString(), "MOBILE", itemsPrices[itemId], itemsAmounts[itemId]);
		}

		Debug.Log(bc.returnedData);
	}
    
    /// <summary>
    /// Uses the base Close and Display, not this class's overrides, so the popup hides and later
    /// reappears with its current rows without reopening Shop Details or refetching. Both handlers
    /// bring it back; the button also dismisses the message, whose $amount becomes the gem count.
    /// </summary>
    private void DisplayThankYouMessage(int itemId, bool fadeOutBackground) {
        base.Close();
        
        string title = "{mobilepay_congrats_title}";
        string body = "{mobilepay_congrats_message}";
        string buttonText = "{mobilepay_congrats_button}";
        
        EZValueChangedDelegate clickDelegate = delegate(IUIObject obj) {
            MessagePopupBehaviour.Dismiss();
            base.Display();
        };
        
        EZValueChangedDelegate closeDelegate = delegate(IUIObject obj) {
            base.Display();
        };
        
        bool forceTextScaling = false;
        
        Dictionary<string,string> textReplacement = new Dictionary<string,string>();
        textReplacement.Add("$amount", itemsAmounts[itemId].ToString());
                
        MessagePopupBehaviour.DisplayMessage(title, body, buttonText, clickDelegate, closeDelegate, forceTextScaling,  textReplacement, fadeOutBackground);
    }
}
