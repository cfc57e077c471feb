/*
 * Fills one popup with one of two layouts: resource offers in slots 0–2 (normal amount, fill-up
 * bundle, ask friends) or the builder layout in slots 3–4 (buy builder, accelerate). Each Display
 * overload wires the buttons and the close button, hides the other layout's frames, fills its
 * slots through the Set* helpers and sets the title, then shows the panel. Buttons, ItemLabel,
 * ButtonLabel, Images and Frames are indexed by the same slot number, so a helper given one slot
 * writes the matching entry of each array.
 */
using UnityEngine;
using SOLNOZO.Model;

public class BuyMoreResourcesPopupBehaviour : GenericPopupBehaviour
{
	public SpriteText Title;
	public SpriteText[] ItemLabel;
	public SpriteText[] ButtonLabel;
	public UIButton[] Buttons;
	public PackedSprite[] Images;
	public GameObject[] Frames;

	public GameObject GoldRequestImages;
	public GameObject BeerRequestImages;

	public void Display( ShopStats.Currency currency, int amount, int cost, int bundlePercent, int bundlePrice, int bundleAmount,
		EZValueChangedDelegate click1Delegate, EZValueChangedDelegate click2Delegate, EZValueChangedDelegate cancelDelegate)
	{
		Buttons[0].SetValueChangedDelegate( click1Delegate);
		Buttons[1].SetValueChangedDelegate( click2Delegate);
		Buttons[2].SetValueChangedDelegate( click2Delegate);
		
		CloseButton.GetComponent<UIButton>().SetValueChangedDelegate( cancelDelegate);

		// A slot of -1 means the offer is not shown; any non-positive value hides it. The bundle
		// takes slot 1 when the normal offer exists and slot 0 otherwise. For example, amount 0,
		// cost 10 and a valid bundle give frame -1, bundleFrame 0 and askFriends true.
		int frame = amount <= 0 || cost <= 0 ? -1 : 0;
		int bundleFrame = bundlePercent <= 0 || bundlePrice <= 0 || bundleAmount <= 0 ? -1 : frame != -1 ? 1 : 0;
		bool askFriends = frame == -1 || bundleFrame == -1;
		EventData ed = GameManager.Instance.CachedDiscountEventData;
		string discount = string.Empty;
		int? normalCost = null;
		int? bundleCost = null;
		// A discount applies only when the cached event type matches the currency bought;
		// otherwise discount stays empty and both costs stay null, so the buttons get the plain
		// layout.
		if(ed!=null)
		{
			if((currency == SOLNOZO.Model.ShopStats.Currency.Gold && ed.type == EventData.Type.Discount_Gold) ||
				(currency == SOLNOZO.Model.ShopStats.Currency.Beer && ed.type == EventData.Type.Discount_Beer)||
				(currency == SOLNOZO.Model.ShopStats.Currency.Nectar && ed.type == EventData.Type.Discount_Nectar))
			{
				discount = ed.GetDiscountProcent();
				normalCost = SOLNOZO.Model.WorldStats.GetPriceForCurrencyQuantity(currency, amount, GameManager.GetPlayerData().AbGroup );
				bundleCost = SOLNOZO.Model.WorldStats.GetPriceForCurrencyQuantity(currency, bundleAmount, GameManager.GetPlayerData().AbGroup );
			}
		}
		

		// Frames[0] is row 0, which holds the normal offer or, failing that, the bundle, so it
		// shows if either offer exists.
		Frames[3].SetActive( false);
		Frames[4].SetActive( false);
		Frames[0].SetActive( frame != -1 || bundleFrame != -1);

		SetNormalAmountFrame( frame, amount, cost, currency, normalCost, discount);
		SetBundleAmountFrame( bundleFrame, bundlePercent, bundlePrice, bundleAmount, currency, bundleCost, discount);
		SetAskFriends( askFriends, currency);

		if(currency == ShopStats.Currency.Beer)
			Title.Text = "{buymore_beer}";
		else if(currency == ShopStats.Currency.Gold)
			Title.Text = "{buymore_gold}";
		else if(currency == ShopStats.Currency.Nectar)
			Title.Text = "{buymore_nectar}";
		
		// While the panel is still transitioning, showing waits for OnTransitionEnd, which calls
		// the parameterless Display.
		if (panel.IsTransitioning)
				GetComponent<UIPanel>().AddTempTransitionDelegate( OnTransitionEnd);
		else
			Display();
	}

	/// <summary>
	/// Builder layout: click1Delegate goes to slot 3 and click2Delegate to slot 4, and the resource
	/// frames 0–2 are hidden.
	/// </summary>
	public void Display( int priceForBuilder, int priceFroAccelerate, string buildingToAccelerate, EZValueChangedDelegate click1Delegate, EZValueChangedDelegate click2Delegate, EZValueChangedDelegate cancelDelegate)
	{
		Buttons[3].SetValueChangedDelegate( click1Delegate);
		Buttons[4].SetValueChangedDelegate( click2Delegate);

		CloseButton.GetComponent<UIButton>().SetValueChangedDelegate( cancelDelegate);

		Frames[0].SetActive( false);
		Frames[1].SetActive( false);
		Frames[2].SetActive( false);

		SetBuyBuilderFrame( priceForBuilder);
		SetAccelerateFrame( priceFroAccelerate, buildingToAccelerate);

		Title.Text = "{buymore_no_builder}";

		if (panel.IsTransitioning)
			GetComponent<UIPanel>().AddTempTransitionDelegate( OnTransitionEnd);
		else
			Display();
	}

	public void OnTransitionEnd( UIPanelBase panel, EZTransition transition)
	{
		Display();
	}

	/// <summary>
	/// Returns at once for slot -1. A positive originalCost lays the button out with the discount
	/// text and that cost; null or zero gives the plain layout. Beer and Gold each pick their own
	/// sprite frame, and every other currency picks a third.
	/// </summary>
	private void SetNormalAmountFrame( int frame, int amount, int cost, ShopStats.Currency currency, int? originalCost, string discount)
	{
		if(frame==-1) return;

		if(originalCost!=null && originalCost.Value>0)
		{
			EditUIManager.AlignDiscountedPriceButton(Buttons[frame].gameObject, true, discount, originalCost.Value);
		}
		else
		{
			EditUIManager.AlignDiscountedPriceButton(Buttons[frame].gameObject, false, string.Empty, 0);
		}

		if(currency == ShopStats.Currency.Beer)
			Images[frame].SetFrame( 0, 3);
		else if(currency == ShopStats.Currency.Gold)
			Images[frame].SetFrame( 0, 0);
		else
			Images[frame].SetFrame( 0, 14);
				
		ItemLabel[frame].SetText( "{buymore_currency}", "$q", amount + " " + WorldStats.GetCurrencyCharacter( currency));
		ButtonLabel[frame].SetText( "{buymore_gem_cost}", "$cost", cost.ToString());
	}

	/// <summary>
	/// A missing bundle hides Frames[1], and so does a bundle in slot 0, since it is then drawn in
	/// row 0. For example, 50 percent of 1000 reads "50% (1000" plus the currency character and
	/// ")".
	/// </summary>
	private void SetBundleAmountFrame( int frame, int bundlePercent, int bundlePrice, int bundleAmount, ShopStats.Currency currency, int? originalCost, string discount)
	{
		if(frame==-1)
		{
			Frames[1].SetActive( false);
			return;
		}

		if(originalCost!=null && originalCost.Value>0)
		{
			EditUIManager.AlignDiscountedPriceButton(Buttons[frame].gameObject, true, discount, originalCost.Value);
		}
		else
		{
			EditUIManager.AlignDiscountedPriceButton(Buttons[frame].gameObject, false, string.Empty, 0);
		}

		if(frame == 0) Frames[1].SetActive( false);
		else Frames[1].SetActive( true);
		if(currency == ShopStats.Currency.Beer)
			Images[frame].SetFrame( 0, 4);
		else if(currency == ShopStats.Currency.Gold)
			Images[frame].SetFrame( 0, 1);
		else
			Images[frame].SetFrame( 0, 15);

		ItemLabel[frame].SetText( "{buymore_fill_up}", "$q", bundlePercent + "% (" + bundleAmount + WorldStats.GetCurrencyCharacter( currency) + ")");		
		ButtonLabel[frame].SetText( "{buymore_gem_cost}", "$cost", bundlePrice.ToString());
	}

	/// <summary>
	/// Only Beer gets the beer text and images; Gold, Nectar and any other currency get the gold
	/// ones.
	/// </summary>
	private void SetAskFriends( bool askFriends, ShopStats.Currency currency)
	{
		Frames[2].SetActive( askFriends);
		if(currency == ShopStats.Currency.Beer)
		{
			ItemLabel[2].Text = "{buymore_ask_for_beer}";
			BeerRequestImages.SetActive(true);
			GoldRequestImages.SetActive(false);
		}
		else
		{
			ItemLabel[2].Text = "{buymore_ask_for_gold}";
			BeerRequestImages.SetActive(false);
			GoldRequestImages.SetActive(true);
		}
	}

	private void SetBuyBuilderFrame( int price)
	{
		Frames[3].SetActive( true);

		// A price of zero shows the free text instead of a gem price.
		if( price == 0)
			ButtonLabel[3].Text = "{FREE}!";
		else
			ButtonLabel[3].Text = price + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter( SOLNOZO.Model.ShopStats.Currency.Gems);
	}

	private void SetAccelerateFrame( int price, string buildingName)
	{
		Frames[4].SetActive( true);
		ItemLabel[4].SetText( "{buymore_accelerate}:\n{" + buildingName + "}");
		ButtonLabel[4].Text = price + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter( SOLNOZO.Model.ShopStats.Currency.Gems);
	}

	/// <summary>
	/// Does nothing when the popup is not visible, so a repeated close is ignored.
	/// </summary>
	public override void Close()
	{
		if(isVisible)
			base.Close();
	}
}
