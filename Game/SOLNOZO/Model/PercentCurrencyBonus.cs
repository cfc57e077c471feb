/*
 * A bonus of a share of the player's storage capacity for one currency, read from
 * "type;currency;value;minAmount;maxAmount": Value is the fraction of the capacity (0.1 for a tenth),
 * kept between MinAmount and MaxAmount (0 for no bound); Player.GetCurrencyPercentageBonus works out
 * the amount. The two bounds may be left out.
 */
using System.Globalization;

namespace SOLNOZO.Model
{
	public class PercentCurrencyBonus : CurrencyBonus
	{
		public PercentCurrencyBonus(string[] separatedString)
		{
			this.Currency = (ShopStats.Currency)int.Parse(separatedString[1]);
			this.Value = float.Parse(separatedString[2], CultureInfo.InvariantCulture);
			this.MinAmount = (separatedString.Length > 3 && separatedString[3] != string.Empty) ? int.Parse(separatedString[3]) : 0;
			this.MaxAmount = (separatedString.Length > 4 && separatedString[4] != string.Empty) ? int.Parse(separatedString[4]) : 0;
		}

		public float Value
		{
			get;
			private set;
		}

		public int MinAmount
		{
			get;
			private set;
		}

		public int MaxAmount
		{
			get;
			private set;
		}
	}
}
