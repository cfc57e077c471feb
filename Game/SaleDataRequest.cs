/*
 * Fetches the current sale offer from the server and turns its text into offer data. The
 * constructor sets the method to "sld" and subscribes the caller's handler. On download, a reply
 * starting with '1' counts as success and the rest is kept in ServerResponse; any other reply goes
 * to HandleError. The handler fires in both cases. saleDataFromString turns such text into a
 * SaleData holding a list of SaleItems.
 */
using System;
using System.Collections.Generic;
using SOLNOZO.Model;
using SOLNOZO.Network;

public delegate void OnSaleDataRequestCompleteHandler(SaleDataRequest req);

public class SaleDataRequest : Request
{	
	public class SaleItem
	{
		public string title;
		public float price;
		public float resourceAmount;
		public int oldAmount;
		public int newAmount;
		
		public string inAppProductID;
	}
	
	public class SaleData
	{
        public DateTime endTimestamp;
        public SaleDataRequest.SaleData.Type type;
		public string title;
		public string iconTitle;
		public int characterImage;
		public int currencyImage;
		public int currencyFactor;
		public List<SaleItem> saleItems;
		public int offerId;
		
		public enum Type
		{
			Gems,
			Gold,
			Beer,
			Nectar
		}
		
		/// <summary>
		/// Top-level fields are split on '#' in this order: end time, type number, title, icon
		/// title, character image, currency image, item list, offer id. Items are split on '|' and
		/// each item's fields on ';' as title, price, resource amount, old amount, new amount.
		/// Empty entries are dropped, so an empty field shifts every later index. Null or empty
		/// text returns a SaleData with default fields and a null saleItems.
		/// </summary>
		public static SaleDataRequest.SaleData saleDataFromString(string text)
		{
			SaleData saleData = new SaleData();
			if(text != string.Empty && text != null)
			{
				saleData.saleItems = new List<SaleItem>();			

				string[] t0 = text.Split(new char[]{'#'},StringSplitOptions.RemoveEmptyEntries);
                saleData.endTimestamp = WorldStats.ParseDateTime(t0[0]);
				saleData.type = (Type)(int.Parse(t0[1]));
				saleData.title = t0[2];
				saleData.iconTitle = t0[3];
				saleData.characterImage = int.Parse(t0[4]);
				saleData.currencyImage = int.Parse(t0[5]);
				string[] t1 = t0[6].Split(new char[]{'|'},StringSplitOptions.RemoveEmptyEntries);
				foreach(string item in t1)
				{
					string[] t2 = item.Split(new char[]{';'},StringSplitOptions.RemoveEmptyEntries);
					SaleItem sold = new SaleItem();
					sold.title = t2[0];
					sold.price = (float.Parse(t2[1]));
                    // The raw price text, not the parsed float, selects the in-app product ID.
                    sold.inAppProductID = InAppPurchaseManager.SpecialOfferIDFromPrice(t2[1]);
					sold.resourceAmount = float.Parse(t2[2]);
					sold.oldAmount = int.Parse(t2[3]);
					sold.newAmount = int.Parse(t2[4]);
					saleData.saleItems.Add(sold);
				}
				saleData.offerId = int.Parse(t0[7]);
			}
			return saleData;
		}
	}
	
    public event OnSaleDataRequestCompleteHandler RequestCompletedEvent;
    public const string GET_SALE_DATA_METHOD_SIGNATURE = "sld";
	
	#region Response Data
	public string ServerResponse;
	#endregion
	public SaleDataRequest(OnSaleDataRequestCompleteHandler handler)
		:base()
	{
		Method = GET_SALE_DATA_METHOD_SIGNATURE;
		this.RequestCompletedEvent += handler;
	}
	public override void OnDownloadCompleteHandler(HTTPProtocol req)
    {
		string responseData = req.GetStringResponse();
		if (!string.IsNullOrEmpty(responseData) && responseData[0] == '1') {
			this.Result = ResultType.Success;
			ServerResponse = responseData.Substring(1);
		} else {
			HandleError(responseData);
		}
		
		if (RequestCompletedEvent != null) {
			RequestCompletedEvent(this);
		}

    }
	
	public override string GetRequestGETParams()
	{
		return "m="+Method;
	}
	public override string GetRequestPOSTData()
	{
		return null;
	}
}
