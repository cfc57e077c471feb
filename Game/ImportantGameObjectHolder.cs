/*
 * Hands out the objects every scene has one of: the village's UI and map managers, the battle's UI
 * and map managers and the notification panel. Each manager registers itself here when it is
 * enabled and clears its entry when it is destroyed; a caller that asks before that, or after the
 * cached object was destroyed (a destroyed object equals null), gets the scene's live instance of
 * that type, which is then kept for the next calls. Clear forgets every entry before a level is
 * loaded, so the next scene's objects are looked up afresh. The black background sprite is not
 * searched for here: MapManager.FadeBlackBackground finds it by name and stores it.
 */
using UnityEngine;

public static class ImportantGameObjectHolder
{
	private static EditUIManager cachedEditUIManager;
	private static EditMapManager cachedEditMapManager;
	private static AttackUIManager cachedAttackUIManager;
	private static AttackMapManager cachedAttackMapManager;
	private static NotificationPanel cachedNotificationPanel;

	public static FadingSprite blackBackground;

	public static EditUIManager editUIManager
	{
		get { return Live(ref cachedEditUIManager); }
		set { cachedEditUIManager = value; }
	}

	public static EditMapManager editMapManager
	{
		get { return Live(ref cachedEditMapManager); }
		set { cachedEditMapManager = value; }
	}

	public static AttackUIManager attackUIManager
	{
		get { return Live(ref cachedAttackUIManager); }
		set { cachedAttackUIManager = value; }
	}

	public static AttackMapManager attackMapManager
	{
		get { return Live(ref cachedAttackMapManager); }
		set { cachedAttackMapManager = value; }
	}

	public static NotificationPanel notificationPanel
	{
		get { return Live(ref cachedNotificationPanel); }
		set { cachedNotificationPanel = value; }
	}

	/// <summary>
	/// The cached object, or the scene's live instance of its type when none is cached or the
	/// cached one was destroyed; the instance found is kept for the next calls.
	/// </summary>
	private static T Live<T>(ref T cached) where T : Object
	{
		if (cached == null)
		{
			cached = Object.FindObjectOfType(typeof(T)) as T;
		}
		return cached;
	}

	public static void Clear()
	{
		cachedEditUIManager = null;
		cachedEditMapManager = null;
		cachedAttackUIManager = null;
		cachedAttackMapManager = null;
		cachedNotificationPanel = null;
		blackBackground = null;
	}
}
