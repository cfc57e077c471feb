/*
 * Pairs a troop's stats with a count, both as public, mutable fields.
 */
using UnityEngine;

namespace SOLNOZO.Model
{
	public class TroopBonusElement
	{
		public TroopStats stats;
		public int amount;

		public TroopBonusElement(TroopStats stats, int amount)
		{
			this.stats = stats;
			this.amount = amount;
		}
	}
}
