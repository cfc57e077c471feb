/*
 * Sound ids of the interface and of the heroes' skills that have no constant in SoundManager: the
 * egg melting of instant training and level up, the rewards of a guild war's end, the tavern's
 * reward display, a hero's league rise, a skull artifact switched on, the honor award popup, the
 * healing explosion and the 0B skill of the heroes, the fire blast, and the troops' death cries.
 * Like SoundManager's constants they are keys into the SoundStats table, which gives each its file and volume; they take the ids after
 * SoundManager's own (157 on for the death cries, 200 on for the rest), and SoundManager plays
 * nothing for an id the table has no row for.
 */
public static class SoundList
{
	public const int Eggmelt = 200;
	public const int Rewards = 201;
	public const int SfxTavernRewardDisplay = 202;
	public const int SFX_Hero_LeagueUp = 203;
	public const int sfx_skuller_artifact_on = 204;
	public const int popupAward = 205;
	public const int SID_HERO_HEALING_EXPLOSION = 206;
	public const int SID_SKILL_0B = 207;
	public const int FIREBLAST = 208;
	public const int Dragon_Death = 157;
	public const int Soldier_Death_1 = 158;
	public const int Soldier_Death_2 = 159;
	public const int Soldier_Death_3 = 160;
	public const int Soldier_Death_4 = 161;
	public const int Soldier_Death_5 = 162;
	public const int Soldier_Death_6 = 163;
	public const int Soldier_Death_7 = 164;
	public const int Soldier_Death_8 = 165;
	public const int Soldier_Death_9 = 166;
	public const int Soldier_Death_10 = 167;
	public const int Soldier_Death_11 = 168;
	public const int Soldier_Death_12 = 169;
	public const int Soldier_Death_13 = 170;
}
