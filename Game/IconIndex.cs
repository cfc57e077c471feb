/*
 * Frames of the icon sprites that show one animation per icon: a guild emblem is the first frame
 * of the animation of its emblem id.
 */
public enum IconIndex
{
	GUILDEMBLEM = 0
}
