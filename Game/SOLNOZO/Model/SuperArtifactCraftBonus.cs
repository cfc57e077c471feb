/*
 * A bonus of super crafting tokens for artifacts, read from "type;amount"; each is worth a master
 * artifact craft.
 */
namespace SOLNOZO.Model
{
	public class SuperArtifactCraftBonus : MasterCraftingBonus
	{
		public SuperArtifactCraftBonus(string[] separatedString)
			: base(separatedString)
		{
		}

		public override string ToString()
		{
			return (int)Type.SuperArtifactCrafting + ";" + Amount;
		}

		public override int GetGemValue(Player player)
		{
			return Amount * WorldStats.GetInstance().GetArtifactPriceStats(Artifact.CurrentVersion).GetPriceInGems(null);
		}
	}
}
