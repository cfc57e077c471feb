/*
 * A bonus of free master crafts of a hero item (master crafting tokens), read from "type;amount".
 */
namespace SOLNOZO.Model
{
	public class FreeHeroItemCraftBonus : MasterCraftingBonus
	{
		public FreeHeroItemCraftBonus(string[] separatedString)
			: base(separatedString)
		{
		}
	}
}
