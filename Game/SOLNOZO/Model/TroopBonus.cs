/*
 * A bonus of troops: a troop type and how many of it. FixedTroopBonus names the troop, RandomTroopBonus
 * draws it from a list. Its gem value is what recruiting those troops at once would cost the player.
 */
using System.Collections.Generic;

namespace SOLNOZO.Model
{
	public abstract class TroopBonus : Bonus
	{
		protected TroopBonus()
		{
		}

		/// <summary>
		/// The troop type id, as WorldStats.GetTroopStats takes it.
		/// </summary>
		public int Troop
		{
			get;
			protected set;
		}

		public int Amount
		{
			get;
			protected set;
		}

		public override int GetGemValue(Player player)
		{
			int beerValue = 0;
			int nectarValue = 0;
			Dictionary<int, int> troops = new Dictionary<int, int>();
			troops[Troop] = Amount;
			return player.GetInstantBattleCostInGems(troops, ref beerValue, ref nectarValue);
		}
	}
}
