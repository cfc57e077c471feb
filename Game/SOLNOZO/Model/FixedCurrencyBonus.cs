/*
 * A bonus of a fixed amount of one currency, read from "type;currency;amount" or made from a currency
 * and an amount (troops turned into beer or nectar, for example).
 */
namespace SOLNOZO.Model
{
	public class FixedCurrencyBonus : CurrencyBonus
	{
		public FixedCurrencyBonus(string[] separatedString)
		{
			this.Currency = (ShopStats.Currency)int.Parse(separatedString[1]);
			this.Amount = int.Parse(separatedString[2]);
		}

		public FixedCurrencyBonus(ShopStats.Currency currency, int amount)
		{
			this.Currency = currency;
			this.Amount = amount;
		}

		public int Amount
		{
			get;
			private set;
		}
	}
}
