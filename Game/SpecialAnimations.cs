/*
 * Indices of the extra animations a troop sprite carries after its 8 walk, 8 attack, landing and
 * 8 idle animations: death, the victory dance, the special attack pose and Alviss' finishing blow.
 */
public enum SpecialAnimations
{
	DEATH = 17,
	VICTORY_DANCE = 26,
	SPECIAL_ATTACK = 27,
	ALVISS_FINISHER = 28
}
