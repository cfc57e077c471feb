/*
 * Fills and lays out a special sale popup with three purchasable options, using the sale data
 * cached by the SpecialOfferPopupBehaviour base class. InitPopup tags each buy button with its
 * option index. PopulatePopup sets titles, images and per-option texts, while
 * UpdateInAppProductData prices each option, disables any option whose store product is not loaded
 * and queues that product's id. The availableOffer flags it sets drive
 * UpdateSingleOffersPositions, which spreads the visible options across the panel. UpdatePopup
 * shows the countdown and closes at expiry, and UpdateBonuses shows or hides each option's
 * guildmate bonus frame.
 */
using UnityEngine;
using System;
using System.Globalization;

public class SaleOfferPopupBehaviour : SpecialOfferPopupBehaviour
{
	[SerializeField] private SpriteText m_popupTitle;
	[SerializeField] private SpriteText m_offerTitle;
	[SerializeField] private SpriteText m_offerDescription1;
	[SerializeField] private SpriteText m_offerDescription2;
	[SerializeField] private SpriteText m_timestampText;
	[SerializeField] private Transform m_exclamationPoint;
	
	[SerializeField] private PackedSprite m_characterImage;
	[SerializeField] private PackedSprite m_currencyImage;
	[SerializeField] private PackedSprite m_titleBanner;
	
	[SerializeField] private Transform[] m_items;
	[SerializeField] private UIButton[] m_buyButtons;
	
	public GameObject[] singleOffer;
	
	/// <summary>
	/// Character image placements indexed by PrimaryImageId modulo 5. A negative x in m_imageScales
	/// mirrors the image.
	/// </summary>
	private Vector3[] m_imagePositions = new Vector3[] 
	{
		new Vector3(480f, 364f, -0.19f), 
		new Vector3(480f, 374f, -0.19f), 
		new Vector3(480f, 374f, -0.19f),
		new Vector3(500f, 300f, -0.19f),
		new Vector3(470f, 335f, -0.7f)
	};
	
	private Vector3[] m_imageScales = new Vector3[]
	{
		new Vector3(1.2f, 1.2f, 1f), 
		new Vector3(-1f, 1f, 1f), 
		new Vector3(-1.1f, 1.1f, 1f),
		new Vector3(1.2f, 1.2f, 1f),
		new Vector3(1.8f, 1.68f, 1f)
	};

	// Single offers positions. First index = how many offers avalable, second index = what offer
	private int[][] singleOfferXPosition = new int[][] { new int[] {0}, new int[] {-232, 232}, new int[] {-465, 0, 465} };

	protected override void InitPopup()
	{
		// One flag per option, filled by UpdateInAppProductData.
		availableOffer = new bool[3];
		// register event
		for (int i = 0; i < 3; i++)
		{
			// Each button carries its option index in Data and shares the one BuyCallback.
			m_buyButtons[i].Data = i;
			m_buyButtons[i].AddValueChangedDelegate(BuyCallback);
		}
	}

	protected override void PopulatePopup(bool displayWhenFinished)
	{
		if (CachedSaleData != null && this != null)
		{
			if (CachedSaleData.HasGuildmateBonus())
			{
				// Only the y coordinate changes: the countdown moves to 280 when a guildmate bonus
				// is present and to -450 when none is.
				m_timestampText.transform.localPosition = new Vector3(m_timestampText.transform.localPosition.x, 280.0f, m_timestampText.transform.localPosition.z);
				m_offerDescription2.multiline = false;	// 1 line of text when there is guildmate bonus present
			}
			else
			{
				m_timestampText.transform.localPosition = new Vector3(m_timestampText.transform.localPosition.x, -450.0f, m_timestampText.transform.localPosition.z);
				m_offerDescription2.multiline = true;	// 2 lines of text when there is no bonus
			}
			
			
			m_offerTitle.Text = CachedSaleData.MainTitle();
			m_offerDescription1.Text = CachedSaleData.PrimaryText();
			m_offerDescription2.Text = CachedSaleData.SecondaryText();
			m_popupTitle.SetText("{special_player_offers}", "$player", GameManager.GetPlayerData().pseudo);

			PopulateImages();
			
			if (CachedSaleData.Options != null)
			{
				// Exactly three options are filled, so Options must hold at least three entries
				// whenever it is set.
				for (int i = 0; i < 3; i++)
				{
					PopulateOptions(i);
				}
			}
			
			FinalizePopulatePopup(displayWhenFinished);
		}
	}
	
	private void PopulateOptions(int id)
	{
		UpdateInAppProductData(id);

		// Children are found by path under each item, and the crossed gem amount fills the "Was"
		// label.
		m_items[id].FindChild("AmountBackground/OldAmount").GetComponent<SpriteText>().Text = "{Was(price)} " + CachedSaleData.Options[id].CrossedGems + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter(SOLNOZO.Model.ShopStats.Currency.Gems);
		
		m_items[id].FindChild("OfferTitleBackground/OfferLabel").GetComponent<SpriteText>().SetText("{Gams_Sales!}", "$q", CachedSaleData.Options[id].Title);
		
		// Options with guild bonuses keep their amount and frame for UpdateBonuses to fill.
		if (CachedSaleData.Options[id].GuildBonuses == null)
		{
			m_items[id].FindChild("AmountBackground/Amount").GetComponent<SpriteText>().Text = CachedSaleData.Options[id].OfferedGems + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter(SOLNOZO.Model.ShopStats.Currency.Gems);
			m_guildmateBonus[id].gameObject.SetActive(false);
		}
	}
	
	private void PopulateImages()
	{
		if (SpecialOffer.CheckSpecialSaleEvent())
		{
			// During a special sale event the character uses frame 4 with its own position and the
			// fifth scale entry.
			m_characterImage.SetFrame(0, 4);
			m_characterImage.transform.localPosition = new Vector3(470, 397, -0.39f);
			m_characterImage.transform.localScale = m_imageScales[4];
		}
		else
		{
			m_characterImage.SetFrame(0, CachedSaleData.PrimaryImageId);
			// Modulo 5 keeps the index inside the five-entry tables, so image 7 uses entry 2.
			m_characterImage.transform.localPosition = m_imagePositions[CachedSaleData.PrimaryImageId % 5];
			m_characterImage.transform.localScale = m_imageScales[CachedSaleData.PrimaryImageId % 5];
		}
		
		// A value of -1 means no secondary image. Ids 5 and up scale by 1.2, id 4 is mirrored at
		// 1.4, and lower ids use 1.4.
		if (CachedSaleData.SecondaryImageId == -1)
		{
			m_currencyImage.Hide(true);
		}
		else
		{
			m_currencyImage.Hide(false);
			m_currencyImage.SetFrame(0, CachedSaleData.SecondaryImageId);
			if (CachedSaleData.SecondaryImageId >= 5)
			{
				m_currencyImage.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
			}
			else if (CachedSaleData.SecondaryImageId == 4)
			{
				m_currencyImage.transform.localScale = new Vector3(-1.4f, 1.4f, 1f);
			}
			else
			{
				m_currencyImage.transform.localScale = new Vector3(1.4f, 1.4f, 1f);
			}
		}
	}
	
	public static void ColorizeBanner(PackedSprite banner, SOLNOZO.Model.CurrencyBonus currencyBonus)
	{
		// The first color is the default, kept for gems, a null bonus and any currency other than
		// gold, beer or nectar.
		banner.SetColor(new Color(0.32f, 0.06f, 0.38f));
		
		if (currencyBonus != null && currencyBonus.Currency != SOLNOZO.Model.ShopStats.Currency.Gems)
		{
			if (currencyBonus.Currency == SOLNOZO.Model.ShopStats.Currency.Gold)
			{
				banner.SetColor(new Color(0.4f, 0.32f, 0.064f));
			}
			else if (currencyBonus.Currency == SOLNOZO.Model.ShopStats.Currency.Beer)
			{
				banner.SetColor(new Color(0.38f, 0.2f, 0.04f));
			}
			else if (currencyBonus.Currency == SOLNOZO.Model.ShopStats.Currency.Nectar)
			{
				banner.SetColor(new Color(0.22f, 0.4f, 0.024f));
			}
		}
	}

	void OnGuildmateHelp()
	{
		DetailsPopupBehaviour.DisplayDetails("{guildmate_bonus_description}", false);
	}
	
	private void UpdateSingleOffersPositions()
	{
		// how many offers are available
		int nr = 0;
		
		int i;
		// The first pass counts available options. The second gives the n-th available option the
		// n-th x from the row for that count. With flags {true, false, true}, the count 2 selects
		// {-232, 232}: option 0 goes to -232, option 2 to 232, and option 1 is hidden.
		for (i = 0; i < availableOffer.Length; i++)
		{
			nr += availableOffer[i] ? 1 : 0;
		}
		
		int nriter = 0;
		for (i = 0; i < availableOffer.Length; i++)
		{
			if (availableOffer[i])
			{	
				// special offers sizes
				int nio = nr - 1;
				// Stops laying out if the count or position index runs past the table, leaving
				// later options as they were.
				if (nio >= singleOfferXPosition.Length || nriter >= singleOfferXPosition[nio].Length) return;
				
				int posx = singleOfferXPosition[nio][nriter++];
				Vector3 tmp = singleOffer[i].transform.localPosition;
				singleOffer[i].transform.localPosition = new Vector3(posx, tmp.y, tmp.z);
				
				singleOffer[i].SetActive(true);
			}
			else
			{
				singleOffer[i].SetActive(false);
            }
		}
	}
	
	protected override void UpdateInAppProductData(int optionId)
	{
		if (CachedSaleData == null)
		{
			return;
		}
		
		// The product id is derived from the option's price string. The string is parsed with the
		// invariant culture so that a "." decimal separator reads the same under every device
		// locale.
		string specialOfferId = InAppPurchaseManager.SpecialOfferIDFromPrice(CachedSaleData.Options[optionId].Price);
		// The price passed to this function is in locale, but in the! specified by the inapp api and should not be sent Localized by the server.
		float priceToShow = float.Parse(CachedSaleData.Options[optionId].Price, CultureInfo.InvariantCulture);
		IAPProduct product = InAppPurchaseManager.Instance.GetProduct(specialOfferId);
		// With no loaded product, the option is disabled, faded to 70% alpha and left without a
		// price, and its id is queued with shouldDownloadInAppProductsData set.
		if (product == null)
		{
			m_buyButtons[optionId].controlIsEnabled = false;
			m_buyButtons[optionId].Color = new Color(1f, 1f, 1f, 0.7f);
			m_items[optionId].FindChild("Price").GetComponent<SpriteText>().Text = string.Empty;
			
			// download the slice of inapp products only for the needed ids (a special sale product)
			if (!String.IsNullOrEmpty(specialOfferId))
			{
				InAppPurchaseManager.Instance.AddProductID(specialOfferId);
				shouldDownloadInAppProductsData = true;
			}
		}
		else
		{
			m_buyButtons[optionId].controlIsEnabled = true;
			m_buyButtons[optionId].Color = new Color(1f, 1f, 1f, 1f);
			m_items[optionId].FindChild("Price").GetComponent<SpriteText>().Text = InAppPurchaseManager.FormatPrice(product, priceToShow);
		}

		if (optionId < availableOffer.Length)
		{
			// The layout is re-run on every call, so positions settle after the last of the three
			// options is checked.
			availableOffer[optionId] = (product != null); 
			UpdateSingleOffersPositions();	// before show offers we must re-calculate all positions
		}
	}
	
	protected override void UpdatePopup(int secondsDiff)
	{
		// A negative time left means the sale is over, so the popup closes without touching the
		// text.
		if (secondsDiff < 0)
		{
			Close();
			return;
		}
		
		string timeLeft = "{Time_Left} : [#FF9027FF]" + SOLNOZO.Model.WorldStats.ConvertSecondsToLongString(secondsDiff);
		
		// The text and exclamation mark change only when the string differs, and the mark sits 45
		// units left of the text's top-left corner.
		if (!m_timestampText.Text.Equals(timeLeft))
		{
			m_timestampText.Text = timeLeft;
			
			m_exclamationPoint.localPosition = new Vector3(m_timestampText.TopLeft.x - 45.0f, 0.0f, 0.0f);
		}
	}
	
	protected override void UpdateBonuses()
	{
		if (CachedSaleData != null && GameManager.GetPlayerData() != null)
		{
			for (int i = 0; i < 3; i++)
			{
				// Every option's amount is rewritten here, including those PopulateOptions already
				// set.
				m_items[i].FindChild("AmountBackground/Amount").GetComponent<SpriteText>().Text = CachedSaleData.Options[i].OfferedGems + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter(SOLNOZO.Model.ShopStats.Currency.Gems);

				if (CachedSaleData.Options[i].GuildBonuses != null)
				{
					m_guildmateBonus[i].Display(CachedSaleData.Options[i]);
				}
				else
				{
					// Unselecting before hiding stops a hidden frame from still reporting its
					// default selected state.
					m_guildmateBonus[i].Unselect();
					m_guildmateBonus[i].gameObject.SetActive(false);
				}
			}
		}
	}
}
