/*
 * Troop type ids grouped by the class the upgrade tree shows them in: the melee troop opens the
 * ordinary tree, and the two hero-tree entries mark where the nectar (hero) troops start. Values are
 * troop type ids of TroopStats.
 */
using SOLNOZO.Model;

public static class TroopClassType
{
	public const int T_MELEE = TroopStats.TROOP_TYPE_WARRIOR;
	public const int T_HERO_1 = TroopStats.TROOP_TYPE_THOR;
	public const int T_HERO_2 = TroopStats.TROOP_TYPE_FENRIR;
}
