/*
 * Holds a master crafting bonus amount parsed from field 1 of a split record, and writes it back
 * as the bonus type number and amount joined by a semicolon. It is the free hero item craft token
 * (and the base of the other craft token bonuses); its gem value is the price of that many master
 * crafts for the player's highest hero.
 */
using static SOLNOZO.Model.HeroStats;
namespace SOLNOZO.Model {
	public class MasterCraftingBonus : Bonus {
		public MasterCraftingBonus(string[] separatedString) {
			this.Amount = int.Parse (separatedString[1]);
		}

		public int Amount { get; private set; }

		public override string ToString() {
			return (int)Type.HeroItemCrafting + ";" + Amount;
		}

		public override int GetGemValue(Player player) {
			int heroLevel = 1;
			foreach (Hero hero in player.heroes)
				if (hero != null && hero.GetLevel() > heroLevel)
					heroLevel = hero.GetLevel();
			WorldStats stats = WorldStats.GetInstance();
			return Amount * stats.GetItemPriceStatsByHeroLevel(heroLevel).GetPriceInGems(null, stats.IsItemSetFeatured(stats.ChosenSetOfferId));
		}
	}
}
