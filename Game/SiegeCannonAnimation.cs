/*
 * Animation indices of the siege cannon's scaffold sprite: the build animation, played forward
 * when the cannon is set up and in reverse when it is taken down.
 */
public enum SiegeCannonAnimation
{
	BUILD = 0
}
