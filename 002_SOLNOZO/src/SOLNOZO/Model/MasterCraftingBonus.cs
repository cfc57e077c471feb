/*
 * Holds a master crafting bonus amount parsed from field 1 of a split record, and writes it back
 * as the bonus type number and amount joined by a semicolon.
 */
using static SOLNOZO.Model.HeroStats;
namespace SOLNOZO.Model {
	public class MasterCraftingBonus : Bonus {
		public MasterCraftingBonus(string[] separatedString) {
			this.Amount = int.Parse (separatedString[1]);
		}

		public int Amount { get; private set; }

		public override string ToString() {
			return (int)BonusType.MasterCrafting + ";" + Amount;
		}
	}
}
