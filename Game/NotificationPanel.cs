/*
 * Shows up to three short text notifications stacked in one SpriteText, each fading out after a
 * fixed time. AddText queues a coloured Notification, and Update rebuilds the combined text every
 * frame. Update ages each entry, fades its alpha, and removes expired entries. It also sizes a
 * background sprite to the line count whenever another panel is on screen or an entry forces it.
 * OnEnable registers the panel in a static holder, and OnDestroy clears it.
 */
using UnityEngine;
using System.Collections.Generic;

public class NotificationPanel : MonoBehaviour
{
	public PackedSprite background;
	
	public enum NotificationType
	{
		Information,
		Error
	}
	
	private class Notification
	{
		public float timer;
		public string text;
		public Color color;
		public bool forceBackground;
		public Dictionary<string, string> keys;
		public bool processed;
		
		public Notification(string text) : this(text, Color.white)
		{
		}
		
		public Notification(string text, Color color, Dictionary<string, string> keys = null)
		{
			timer = 0.0f;
			this.color = color;
			this.text = text;
			this.keys = keys;
		}
	}
	
	/// <summary>
	/// Holds no more than three entries; AddText drops the oldest once a fourth is added.
	/// </summary>
	private List<Notification> notifications = new List<Notification>();
	
	private float notificationTime = 3.0f;
	
	private Color backgroundColor = new Color(1, 1, 1, 0);
	
	private void OnEnable()
	{
		ImportantGameObjectHolder.notificationPanel = this;
	}
	
	public void Start()
	{
		// Scene index 2 gets a two-second lifetime; every other scene gets three seconds.
		if(Application.loadedLevel == 2)
		{
			notificationTime = 2.0f;
		}
		else
		{
			notificationTime = 3.0f;
		}
	}
	
	void OnDestroy()
	{
		ImportantGameObjectHolder.notificationPanel = null;
	}

	public void AddText(string text, Dictionary<string, string> keys = null)
	{
		AddText(text, false, keys);
	}
	
	public void AddText(string text, bool forceBackground, Dictionary<string, string> keys = null)
	{
		AddText(text, NotificationType.Information, forceBackground, keys);
	}
	
	public void AddText(string text, NotificationType type, bool forceBackground = false, Dictionary<string, string> keys = null)
	{
		Notification notification = new Notification(text, GetColorForType(type), keys);
		notification.forceBackground = forceBackground;
		notifications.Add(notification);
		if(notifications.Count > 3)
		{
			notifications.RemoveAt(0);
		}
	}
	
	private Color GetColorForType(NotificationType type)
	{
		switch(type)
		{
			case NotificationType.Information: return new Color(241/255f, 161/255f, 16/255f);
			case NotificationType.Error: return Color.red;
		}
		return Color.white;
	}
	
	void Update()
	{
		if(notifications.Count == 0)
		{
			return;
		}
		
		bool forceBackground = false;
		
		// Reset each frame, then raised to the highest alpha among the current entries.
		backgroundColor.a = 0;
		string text = string.Empty;
		List<Notification> destroy = new List<Notification>();
		for(int i = 0; i < notifications.Count; ++i)
		{
			if(text.Length > 0)
			{
				text += "\n";
			}
			
			notifications[i].timer += Time.deltaTime;

			// Key substitution runs once per entry, and the processed flag stops the converted
			// text from being converted again on later frames.
			if(!notifications[i].processed)
			{
				if(notifications[i].keys != null)
				{
					notifications[i].text = SOLNOZO.Model.LanguageDictionary.Instance.ConvertText(notifications[i].text, notifications[i].keys, false);
				}
				notifications[i].processed = true;
			}

			if(notifications[i].timer >= notificationTime)
			{
				destroy.Add(notifications[i]);
				notifications[i].color.a = 0;
			}
			else
			{
				// Alpha drops linearly over the last second. With a lifetime of 3 and a timer of
				// 2.5, alpha is 0.5; with any timer under 2, alpha stays at 1.
				notifications[i].color.a = notifications[i].timer > notificationTime - 1 ? notificationTime - notifications[i].timer : 1;
			}
			
			text += notifications[i].color + notifications[i].text;
			
			if(notifications[i].forceBackground)
			{
				forceBackground = true;
			}
			
			backgroundColor.a = Mathf.Max(backgroundColor.a, notifications[i].color.a);
		}
		
		GetComponent<SpriteText>().Text = text;
		
		// Expired entries are removed after the loop so that the list is not changed while it is
		// being indexed.
		foreach(Notification notify in destroy)
		{
			notifications.Remove(notify);
		}
		
		int lineCount = GetComponent<SpriteText>().GetDisplayLineCount();
		
		if((!GameManager.Instance.notificationManager.IsScreenEmpty()) || forceBackground)
		{
			background.gameObject.SetActive(true);
			// The background is 40% as opaque as the brightest entry.
			backgroundColor.a *= 0.4f;
			background.SetColor(backgroundColor);
			background.transform.localScale = new Vector3(1, 1 * lineCount, 1);
			// Each line adds 18 units of height. For 2 lines, the y scale is 2 and the y position
			// is 15 + 18 = 33.
			background.transform.localPosition = new Vector3(0, 15f + 18 * (lineCount - 1), 0.1f);
		}
		else
		{
			background.gameObject.SetActive(false);
		}
	}
}
