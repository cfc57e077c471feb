/*
 * One product the store sells: its store id, its price as the store shows it and its currency.
 */
public class IAPProduct
{
	public IAPProduct(string productId, string formattedPrice, string currencyCode)
	{
		ProductId = productId;
		FormattedPrice = formattedPrice;
		CurrencyCode = currencyCode;
	}

	public string ProductId { get; private set; }

	public string FormattedPrice { get; private set; }

	public string CurrencyCode { get; private set; }
}
