using System;
using System.Collections.Generic;
using UnityEngine;

public class SocialPlatformPopupBehaviour : GenericPopupBehaviour
{
	// Token: 0x17000225 RID: 549
	// (get) Token: 0x06000634 RID: 1588 RVA: 0x0001DCD8 File Offset: 0x0001C0D8
	public static SocialPlatformPopupBehaviour.Platform DevicePlatform
	{
		get
		{
			return SocialPlatformPopupBehaviour.Platform.Google;
		}
	}
	
	// Token: 0x06000630 RID: 1584 RVA: 0x0001D77D File Offset: 0x0001BB7D
	public void Start()
	{
		// Call base
		base.Start();
		
		// Set triggers
		this.Confirm.scriptWithMethodToInvoke = this;
		this.Cancel.scriptWithMethodToInvoke = this;
	}
	
	// Token: 0x06000631 RID: 1585 RVA: 0x0001D7F4 File Offset: 0x0001BBF4
	public void Display(bool forGA, SocialPlatformPopupBehaviour.State state, string name, int thLvl, Action<bool> onDecisionHandler)
	{
		// Get platform
		SocialPlatformPopupBehaviour.Platform platform = SocialPlatformPopupBehaviour.Platform.Facebook;
		
		// Get platform
		if (forGA)
			platform = DevicePlatform;
		
		// String text
		if (state == SocialPlatformPopupBehaviour.State.LoadWarning)
			this.ConfirmText.Text = "{social_platform_state_load}";
		else
			this.ConfirmText.Text = "{social_platform_state_" + state.ToString().ToLower() + "}";
		
		// Get handler
		this.onDecision = onDecisionHandler;
		
		// Empty name
		if (string.IsNullOrEmpty(name))
			name = string.Empty;
		
		// Content parameters
		Dictionary<string, string> contentArgs = new Dictionary<string, string>
		{
			{"$name", name},
			{"$townhall", thLvl.ToString()}
		};
		
		// Set content
		this.Content.SetText("{Social_Platform_Confirmation_"+ state +"}", contentArgs, false);
		
		// Set image and text
		this.spIcon.SetFrame(0, (int)platform);
		this.title.SetText("{social_platform_title}", "$platform", ""+platform, false);
		this.titleBanner.SetColor(this.PlatformColors[(int)platform]);
		
		// Display window
		this.Display();
	}
	
	// Token: 0x06000632 RID: 1586 RVA: 0x0001D8DB File Offset: 0x0001BCDB
	public void OnButtonOK()
	{
		// Call
		this.onDecision(true);
		
		// Close window
		base.Close();
	}
	
	// Token: 0x06000633 RID: 1587 RVA: 0x0001D8F0 File Offset: 0x0001BCF0
	public void OnButtonCancel()
	{
		// Call
		this.onDecision(false);
		
		// Close window
		this.CloseWithoutFading();
	}

	// Token: 0x0600063D RID: 1597 RVA: 0x0001DA1F File Offset: 0x0001BE1F
	public virtual void Close()
	{
		this.OnButtonCancel();
	}
	
	// Token: 0x04000422 RID: 1058
	public UIButton Confirm;
	
	// Token: 0x04000423 RID: 1059
	public SpriteText ConfirmText;
	
	// Token: 0x04000424 RID: 1060
	public UIButton Cancel;
	
	// Token: 0x04000425 RID: 1061
	public SpriteText CancelText;
	
	// Token: 0x04000426 RID: 1062
	public SpriteText Content;
	
	// Token: 0x04000427 RID: 1063
	public PackedSprite spIcon;
	
	// Token: 0x04000428 RID: 1064
	public SpriteText title;
	
	// Token: 0x04000429 RID: 1065
	public PackedSprite titleBanner;
	
	// Token: 0x0400042A RID: 1066
	public Color[] PlatformColors;
	
	// Token: 0x0400042B RID: 1067
	private Action<bool> onDecision;
	
	// Token: 0x02000009 RID: 9
	public enum Platform
	{
		// Token: 0x04000431 RID: 1073
		Facebook,
		Google,
		GameCenter,
		Amazon
	}
	
	// Token: 0x02000009 RID: 10
	public enum State
	{
		// Token: 0x04000435 RID: 1077
		Link,
		Create,
		Load,
		LoadWarning
	}
}
