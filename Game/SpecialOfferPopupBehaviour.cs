/*
 * The base of the special offer popups (the sale popup and the bonus offer popup). The first one
 * enabled asks the server for the current offer; the answer is kept in CachedSaleData and given to
 * the popup that shows that kind of offer (CachedSaleDataPopup), which fills itself and asks the store
 * for the offer's products. A one-time offer opens by itself after its display delay, another shows
 * its side button. While shown, the popup counts down to the offer's end. Buying goes through
 * InAppPurchaseManager; declining a one-time offer ends the sale. The subclasses lay the offer out
 * through the virtual members.
 */
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class SpecialOfferPopupBehaviour : GenericPopupBehaviour
{
	public static SpecialOffer CachedSaleData;
	public static SpecialOfferPopupBehaviour CachedSaleDataPopup;

	private static List<SpecialOfferPopupBehaviour> s_popups = new List<SpecialOfferPopupBehaviour>();
	private static bool s_saleDataRequested;

	[SerializeField]
	protected GuildmateBonusFrameBehaviour[] m_guildmateBonus;

	protected bool[] availableOffer;
	protected bool shouldDownloadInAppProductsData;

	private bool m_initialized;
	private bool m_isRequestCompleted;
	private bool m_displayWhenProductsReceived;
	private bool m_displayPending;

	public bool IsRequestCompleted
	{
		get { return m_isRequestCompleted; }
	}

	/// <summary>
	/// An offer is on while it is cached and, unless it is a one-time offer, not past its end.
	/// </summary>
	public bool IsSaleOngoing
	{
		get { return CachedSaleData != null && (CachedSaleData.IsOneTimeOffer() || EndOfOfferInMillis > GameManager.GetTimeNowInMiliseconds()); }
	}

	public long EndOfOfferInMillis
	{
		get { return (CachedSaleData == null || CachedSaleData.EndTimestamp == null) ? 0L : CachedSaleData.EndTimestamp.Value.GetTotalMiliseconds(); }
	}

	protected virtual void InitPopup()
	{
	}

	protected virtual void PopulatePopup(bool displayWhenFinished)
	{
	}

	protected virtual void UpdateInAppProductData(int optionId)
	{
	}

	protected virtual void TransactionCompletedSuccessfully(int optionId)
	{
		GameManager.Instance.totalBuys++;
	}

	protected virtual void UpdatePopup(int secondsDiff)
	{
	}

	protected virtual void UpdateBonuses()
	{
	}

	void OnEnable()
	{
		if (!s_popups.Contains(this))
		{
			s_popups.Add(this);
		}
		if (!s_saleDataRequested && GameManager.GetPlayerData() != null)
		{
			s_saleDataRequested = true;
			GameManager.Instance.GetNetworkManager().GetSaleData(OnSaleDataRequestCompleteHandler, -1);
		}
	}

	void OnDestroy()
	{
		s_popups.Remove(this);
		if (CachedSaleDataPopup == this)
		{
			CachedSaleDataPopup = null;
		}
	}

	public new void Update()
	{
		base.Update();
		if (isVisible && CachedSaleData != null && !CachedSaleData.IsOneTimeOffer())
		{
			UpdatePopup((int)((EndOfOfferInMillis - GameManager.GetTimeNowInMiliseconds()) / 1000));
		}
	}

	public void OnSaleDataRequestCompleteHandler(SaleDataRequest req)
	{
		s_saleDataRequested = true;
		m_isRequestCompleted = true;
		if (req.Result != Request.ResultType.Success || string.IsNullOrEmpty(req.ServerResponse))
		{
			return;
		}

		SpecialOffer offer = SpecialOffer.FromString(req.ServerResponse);
		if (offer == null)
		{
			return;
		}

		CachedSaleData = offer;
		CachedSaleDataPopup = PopupFor(offer.Type);
		CachedSaleDataPopup.m_isRequestCompleted = true;
		CachedSaleDataPopup.EnsureInit();
		CachedSaleDataPopup.PopulatePopup(false);
		if (offer.IsOneTimeOffer())
		{
			GameManager.Instance.StartCoroutine(CachedSaleDataPopup.DisplayAfterDelay(offer.DisplayDelay));
		}
		else if (ImportantGameObjectHolder.editUIManager != null)
		{
			// a running sale shows its side button, which opens it
			ImportantGameObjectHolder.editUIManager.DisplayCurrentOffer();
		}
	}

	/// <summary>
	/// Fills the popup with the cached offer and shows it once the store's product data is there.
	/// </summary>
	public override void Display()
	{
		m_displayPending = false;
		if (CachedSaleData == null)
		{
			return;
		}
		EnsureInit();
		PopulatePopup(true);
	}

	/// <summary>
	/// Takes each option's product from the store (the bonus offer's popup fills its options without
	/// it) and asks the store for those still missing; otherwise shows the bonuses and, when asked
	/// to, the popup.
	/// </summary>
	protected void FinalizePopulatePopup(bool displayWhenFinished)
	{
		for (int i = 0; i < CachedSaleData.Options.Length && i < availableOffer.Length; i++)
		{
			UpdateInAppProductData(i);
		}
		if (shouldDownloadInAppProductsData)
		{
			shouldDownloadInAppProductsData = false;
			m_displayWhenProductsReceived = m_displayWhenProductsReceived || displayWhenFinished;
			InAppPurchaseManager.Instance.productsDataReceived += OnInAppProductsDataReceived;
			InAppPurchaseManager.Instance.RequestProductData();
			return;
		}

		UpdateBonuses();
		if (displayWhenFinished && IsAnyOfferAvailable())
		{
			base.Display();
		}
	}

	private void OnInAppProductsDataReceived()
	{
		InAppPurchaseManager.Instance.productsDataReceived -= OnInAppProductsDataReceived;
		if (CachedSaleData == null || CachedSaleData.Options == null)
		{
			return;
		}

		for (int i = 0; i < CachedSaleData.Options.Length && i < availableOffer.Length; i++)
		{
			UpdateInAppProductData(i);
		}
		shouldDownloadInAppProductsData = false;
		UpdateBonuses();
		if (m_displayWhenProductsReceived && IsAnyOfferAvailable())
		{
			base.Display();
		}
		m_displayWhenProductsReceived = false;
	}

	protected void BuyCallback(IUIObject obj)
	{
		if (CachedSaleData == null)
		{
			return;
		}

		int optionId = (int)obj.Data;
		bool guildBonusClaimed = CachedSaleData.Options[optionId].GuildBonuses != null
			&& m_guildmateBonus != null && optionId < m_guildmateBonus.Length
			&& m_guildmateBonus[optionId].IsGuildmateBonusSelected();
		InAppPurchaseManager.Instance.PurchaseSpecialOffer(CachedSaleData, optionId, guildBonusClaimed, delegate(bool didSucceed)
		{
			if (didSucceed)
			{
				TransactionCompletedSuccessfully(optionId);
			}
		});
	}

	protected void DontBuyCallback(IUIObject obj)
	{
		EndSale();
		Close();
	}

	/// <summary>
	/// Tells the server the offer is closed and forgets it.
	/// </summary>
	protected void EndSale()
	{
		if (CachedSaleData != null)
		{
			GameManager.Instance.CloseSpecialOfferPopup(CachedSaleData.Id);
		}
		CachedSaleData = null;
		CachedSaleDataPopup = null;
	}

	private void EnsureInit()
	{
		if (!m_initialized)
		{
			m_initialized = true;
			InitPopup();
		}
	}

	private bool IsAnyOfferAvailable()
	{
		if (availableOffer == null)
		{
			return false;
		}
		for (int i = 0; i < availableOffer.Length; i++)
		{
			if (availableOffer[i])
			{
				return true;
			}
		}
		return false;
	}

	private IEnumerator DisplayAfterDelay(int delayInSeconds)
	{
		m_displayPending = true;
		yield return new WaitForSeconds(delayInSeconds);
		if (m_displayPending && CachedSaleDataPopup == this)
		{
			Display();
		}
	}

	/// <summary>
	/// The bonus offer popup shows bonus offers; the other special offer popup shows the rest.
	/// </summary>
	private SpecialOfferPopupBehaviour PopupFor(SpecialOffer.OfferType type)
	{
		foreach (SpecialOfferPopupBehaviour popup in s_popups)
		{
			if ((popup is BonusOfferPopupBehaviour) == (type == SpecialOffer.OfferType.BonusOffer))
			{
				return popup;
			}
		}
		return this;
	}
}
