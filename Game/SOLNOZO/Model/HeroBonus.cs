/*
 * A bonus that unlocks a hero, read from "type;hero". Its gem value is the hero's buy price, turned
 * into gems when the hero is bought with another currency.
 */
namespace SOLNOZO.Model
{
	public class HeroBonus : Bonus
	{
		public HeroBonus(string[] separatedString)
		{
			this.Hero = (HeroStats.Type)int.Parse(separatedString[1]);
		}

		public HeroStats.Type Hero
		{
			get;
			private set;
		}

		public override int GetGemValue(Player player)
		{
			HeroStats stats = WorldStats.GetInstance().GetHeroStats(Hero);
			int price = HeroStats.GetPriceForHero(Hero, null, true);
			if (stats.GetCurrType() == ShopStats.Currency.Gems)
			{
				return price;
			}
			return WorldStats.GetPriceForCurrencyQuantity(stats.GetCurrType(), price, player.AbGroup, null, false);
		}
	}
}
