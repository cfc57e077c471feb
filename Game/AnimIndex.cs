/*
 * Animation indices of Hel's tower sprite: the walking frames and the summoning (invoke) animation
 * played when it raises a zombie.
 */
public enum AnimIndex
{
	WALK = 0,
	INVOKE = 16
}
