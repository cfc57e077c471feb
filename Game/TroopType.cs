/*
 * Troop type ids under the names the battle behaviours, the troop model and the upgrade popups use
 * for them. Every value is a troop type id of TroopStats, so a troop's GetType() compares with them
 * directly. Several names can stand for the same troop (the shaman, the dragon, the siege cannon).
 */
using SOLNOZO.Model;

public static class TroopType
{
	public const int BERSERKER = TroopStats.TROOP_TYPE_WARRIOR;
	public const int ARCHER = TroopStats.TROOP_TYPE_ARCHER;
	public const int NINJA = TroopStats.TROOP_TYPE_ASSASSIN;
	public const int HIGH_EXPLOSIVE_SCOUT = TroopStats.TROOP_TYPE_FLYING_GOBLIN;
	public const int Airship = TroopStats.TROOP_TYPE_FLYING_GOBLIN;
	public const int YetiKamikaze = TroopStats.TROOP_TYPE_FLYING_GOBLIN;
	public const int WALL_BREAKER = TroopStats.TROOP_TYPE_WALL_BREAKER;
	public const int BerserkerSuicide = TroopStats.TROOP_TYPE_WALL_BREAKER;
	public const int Wildfire = TroopStats.TROOP_TYPE_FAIRIES;
	public const int MUMMY = TroopStats.TROOP_TYPE_UNDEAD;
	public const int Rogue = TroopStats.TROOP_TYPE_UNDEAD;
	public const int WAR_TRUMPETER = TroopStats.TROOP_TYPE_TRUMPETER;
	public const int Courage = TroopStats.TROOP_TYPE_TRUMPETER;
	public const int PALADIN = TroopStats.TROOP_TYPE_THOR;
	public const int ATTACKING_HORSE = TroopStats.TROOP_TYPE_FENRIR;
	public const int SHIELD_MAIDEN = TroopStats.TROOP_TYPE_VALKYRIE;
	public const int SHAMAN = TroopStats.TROOP_TYPE_SHAMAN;
	public const int Shaman = TroopStats.TROOP_TYPE_SHAMAN;
	public const int Enforce = TroopStats.TROOP_TYPE_SHAMAN;
	public const int JOTNAR_BARRICADE = TroopStats.TROOP_TYPE_RANGERS_POD;
	public const int SUBUNIT = TroopStats.TROOP_TYPE_RANGER;
	public const int VHackemOfferballe = TroopStats.TROOP_TYPE_RANGER;
	public const int RAGNAR = TroopStats.TROOP_TYPE_RAGNAR;
	public const int DRAGON = TroopStats.TROOP_TYPE_DRAGON;
	public const int WHISPERING_DRAGON = TroopStats.TROOP_TYPE_DRAGON;
	public const int SPECIAL_DRAGON = TroopStats.TROOP_TYPE_DRAGONEGG;
	public const int MORTAR = TroopStats.TROOP_TYPE_MORTAR;
	public const int ALVISS = TroopStats.TROOP_TYPE_ALVISS;
	public const int DVERGAR_BEER_BRAWLER = TroopStats.TROOP_TYPE_DVERGAR;
	public const int ARTILERY_CANNON = TroopStats.TROOP_TYPE_SIEGECANNON;
	public const int CelticSiegeCannon = TroopStats.TROOP_TYPE_SIEGECANNON;
	public const int GRENDEL = TroopStats.TROOP_TYPE_GRENDEL;
	public const int FREYA = TroopStats.TROOP_TYPE_FREYA;
	public const int JOTNAR_TOWER = TroopStats.TROOP_TYPE_LOKI_CLONE;
	public const int GHOST = TroopStats.TROOP_TYPE_HEL_ZOMBIE;
	public const int ZOMBIE = TroopStats.TROOP_TYPE_HEL_ZOMBIE;
	public const int HREIDMAR = TroopStats.TROOP_TYPE_NIDHOGG;
	public const int QtyTroopTypes = TroopStats.MAX_TROUPS_TYPE;
}
