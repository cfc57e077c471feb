/*
 * A bonus of one artifact, read from "type;hash;craftingType;version;artifactType" (the last two may be
 * left out: version 1 and the type from the hash). GetArtifact builds the artifact from the hash the
 * way a crafted one is read, checked against the storage it goes to; its gem value is the price of
 * crafting an artifact of that kind.
 */
namespace SOLNOZO.Model
{
	public class ArtifactBonus : Bonus
	{
		private string m_hash;
		private Craft.CraftingType m_craftingType;
		private int m_version;
		private Artifact.Type? m_artifactType;

		public ArtifactBonus(string[] separatedString)
		{
			m_hash = separatedString[1];
			m_craftingType = (Craft.CraftingType)int.Parse(separatedString[2]);
			m_version = (separatedString.Length > 3 && separatedString[3] != string.Empty) ? int.Parse(separatedString[3]) : 1;
			if (separatedString.Length > 4 && separatedString[4] != string.Empty)
			{
				m_artifactType = (Artifact.Type)int.Parse(separatedString[4]);
			}
		}

		public Artifact GetArtifact(ArtifactStorage storage)
		{
			return new Artifact(m_hash, m_craftingType, storage, m_version, m_artifactType).GetCopy();
		}

		public bool IsSpecial()
		{
			return new Artifact(m_hash, m_craftingType, null, m_version, m_artifactType).IsSpecial();
		}

		public override int GetGemValue(Player player)
		{
			return WorldStats.GetInstance().GetArtifactPriceStats(m_version).GetPriceInGems(null);
		}
	}
}
