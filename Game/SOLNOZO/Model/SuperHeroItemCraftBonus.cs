/*
 * A bonus of super crafting tokens for hero items, read from "type;amount"; a super token is spent
 * before a master one and is worth the same master craft.
 */
namespace SOLNOZO.Model
{
	public class SuperHeroItemCraftBonus : MasterCraftingBonus
	{
		public SuperHeroItemCraftBonus(string[] separatedString)
			: base(separatedString)
		{
		}

		public override string ToString()
		{
			return (int)Type.SuperHeroItemCrafting + ";" + Amount;
		}
	}
}
