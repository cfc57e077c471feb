/*
 * The game's levels by name, for the checks that must know which one is loaded. The world map is
 * the level after the pause scene (GameManager.PAUSE_SCENE); this build has no world map level, so
 * Application.loadedLevel never equals it.
 */
public static class ApplicationManager
{
	public enum LevelIndex
	{
		WORLD_MAP = GameManager.PAUSE_SCENE + 1
	}
}
