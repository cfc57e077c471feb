using UnityEngine;

public class ArmyTemplateButton : MonoBehaviour
{
	// Token: 0x170000E4 RID: 228
	// (get) Token: 0x06000377 RID: 887 RVA: 0x0000E5A6 File Offset: 0x0000C9A6
	public UIButton Button
	{
		get
		{
			return this.m_button;
		}
	}
	
	// Token: 0x170000E5 RID: 229
	// (set) Token: 0x06000376 RID: 886 RVA: 0x0000E59D File Offset: 0x0000C99D
	public string Text
	{
		set
		{
			this.m_text.Text = value;
		}
	}

	// Token: 0x06000378 RID: 888 RVA: 0x0000E5B8 File Offset: 0x0000C9B8
	public void Init(SOLNOZO.Model.ArmyTemplate template)
	{
		this.Init(TROOP_ICONS[template.ImageId]);
	}

	// Token: 0x06000379 RID: 889 RVA: 0x0000E5C7 File Offset: 0x0000C9C7
	public void Init(int troopId)
	{
		this.m_troopSprite.SetFrame(0, troopId - 1);
	}

	// Token: 0x0600037A RID: 890 RVA: 0x0000E5D8 File Offset: 0x0000C9D8
	public void SetState(ArmyTemplateButton.State state)
	{
		// Get alpha value
		var alpha = (state != State.Active) ? GRAYED_AMOUNT : 1f;
		
		// Set overall color
		Button.SetColor(new Color(alpha, alpha, alpha, alpha));
		
		// If state is not inactive
		m_troopSprite.gameObject.SetActive(state != State.Inactive);
		
		// If state is not inactive
		if (state != State.Inactive)
			m_troopSprite.SetColor(new Color(alpha, alpha, alpha, alpha));
		
		// Is enabled
		m_button.controlIsEnabled = state != State.Inactive;
		
		// Has no space
		m_noSpaceIcon.SetActive(state == State.NoSpace);
		
		// Has space
		m_text.gameObject.SetActive(state == State.Active);
	}

	// Token: 0x04000275 RID: 629
	private const float GRAYED_AMOUNT = 0.5f;

	// Token: 0x04000276 RID: 630
	[SerializeField]
	private PackedSprite m_troopSprite;

	// Token: 0x04000277 RID: 631
	[SerializeField]
	private GameObject m_noSpaceIcon;

	// Token: 0x04000278 RID: 632
	[SerializeField]
	private UIButton m_button;

	// Token: 0x04000279 RID: 633
	[SerializeField]
	private SpriteText m_text;

	// Token: 0x0400027A RID: 634
	public static readonly int[] TROOP_ICONS = new int[]
	{
		1,
		2,
		3,
		4,
		5,
		6,
		10,
		11,
		12,
		13,
		21,
		22,
		23,
		24,
		27,
		29
	};

	// Token: 0x0200005F RID: 95
	public enum State
	{
		// Token: 0x0400027C RID: 636
		Inactive,
		// Token: 0x0400027D RID: 637
		Active,
		// Token: 0x0400027E RID: 638
		NoSpace
	}
}
