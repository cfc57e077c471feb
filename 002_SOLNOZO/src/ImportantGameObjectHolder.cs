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
		get
		{
			if (cachedEditUIManager == null)
			{
				cachedEditUIManager = Object.FindObjectOfType(typeof(EditUIManager)) as EditUIManager;
			}
			return cachedEditUIManager;
		}
		set
		{
			cachedEditUIManager = value;
		}
	}

	public static EditMapManager editMapManager
	{
		get
		{
			if (cachedEditMapManager == null)
			{
				cachedEditMapManager = Object.FindObjectOfType(typeof(EditMapManager)) as EditMapManager;
			}
			return cachedEditMapManager;
		}
		set
		{
			cachedEditMapManager = value;
		}
	}

	public static AttackUIManager attackUIManager
	{
		get
		{
			if (cachedAttackUIManager == null)
			{
				cachedAttackUIManager = Object.FindObjectOfType(typeof(AttackUIManager)) as AttackUIManager;
			}
			return cachedAttackUIManager;
		}
		set
		{
			cachedAttackUIManager = value;
		}
	}

	public static AttackMapManager attackMapManager
	{
		get
		{
			if (cachedAttackMapManager == null)
			{
				cachedAttackMapManager = Object.FindObjectOfType(typeof(AttackMapManager)) as AttackMapManager;
			}
			return cachedAttackMapManager;
		}
		set
		{
			cachedAttackMapManager = value;
		}
	}

	public static NotificationPanel notificationPanel
	{
		get
		{
			if (cachedNotificationPanel == null)
			{
				cachedNotificationPanel = Object.FindObjectOfType(typeof(NotificationPanel)) as NotificationPanel;
			}
			return cachedNotificationPanel;
		}
		set
		{
			cachedNotificationPanel = value;
		}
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
