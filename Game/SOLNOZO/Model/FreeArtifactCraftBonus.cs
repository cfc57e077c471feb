/*
 * A bonus of free master artifact crafts (master artifact crafting tokens), read from "type;amount";
 * its gem value is the price of that many master artifact crafts.
 */
namespace SOLNOZO.Model
{
	public class FreeArtifactCraftBonus : MasterCraftingBonus
	{
		public FreeArtifactCraftBonus(string[] separatedString)
			: base(separatedString)
		{
		}

		public override string ToString()
		{
			return (int)Type.ArtifactCrafting + ";" + Amount;
		}

		public override int GetGemValue(Player player)
		{
			return Amount * WorldStats.GetInstance().GetArtifactPriceStats(Artifact.CurrentVersion).GetPriceInGems(null);
		}
	}
}
