using System;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class ArmyTemplateListItemBehaviour : MonoBehaviour
{
	// Token: 0x170000E8 RID: 232
	// (get) Token: 0x06000380 RID: 896 RVA: 0x0000E763 File Offset: 0x0000CB63
	public UIButton DetailsButton
	{
		get
		{
			return this.m_detailsButton;
		}
	}

	// Token: 0x170000E9 RID: 233
	// (get) Token: 0x06000381 RID: 897 RVA: 0x0000E76B File Offset: 0x0000CB6B
	public UIButton UnlockButton
	{
		get
		{
			return this.m_unlockButton;
		}
	}

	// Token: 0x170000EA RID: 234
	// (get) Token: 0x06000382 RID: 898 RVA: 0x0000E773 File Offset: 0x0000CB73
	public UIButton IconButton
	{
		get
		{
			return this.m_iconButton;
		}
	}

	// Token: 0x170000EB RID: 235
	// (get) Token: 0x06000383 RID: 899 RVA: 0x0000E77B File Offset: 0x0000CB7B
	public UIButton NameButton
	{
		get
		{
			return this.m_nameButton;
		}
	}

	// Token: 0x06000384 RID: 900 RVA: 0x0000E784 File Offset: 0x0000CB84
	public void Init(ArmyTemplate template, int id)
	{
		// Set which page
		this.m_activePage.SetActive(template != null);
		this.m_lockedPage.SetActive(template == null);
		
		// Set data parameters
		this.m_detailsButton.Data = id;
		this.m_unlockButton.Data = id;
		this.m_iconButton.Data = id;
		this.m_nameButton.Data = id;
		
		// If not given
		if (template == null)
		{
			this.m_lockedText.Text = ((id != 0) ? "{tavern_template_unlocknew}" : "{tavern_template_unlockfirst}");
			this.m_discountStamp.SetActive(id == 0);
			
			// If first time
			if (id == 0)
			{
				this.m_discountStamp.transform.Find("Text").GetComponent<SpriteText>().Text = "-" + (int)(ArmyTemplate.FIRST_TEMPLATE_DISCOUNT * 100f) + "%";
			}
			
			return;
		}
		
		this.m_name.Text = template.Name;
		this.m_icon.Init(template);
		this.m_icon.Text = (id + 1).ToString();
		int beerCost = 0;
		int nectarCost = 0;
		template.GetCost(GameManager.GetPlayerData(), ref beerCost, ref nectarCost);
		bool costsNectar = nectarCost > 0;
		
		// If empty
		if (!costsNectar && beerCost == 0)
		{
			this.m_costLabel.Text = "None";
		}
		else
		{
			this.m_costLabel.Text = SOLNOZO.Model.WorldStats.AddSpacesForBigNumbers((!costsNectar) ? beerCost : nectarCost) + ((!costsNectar) ? " $be" : " $ne");
		}
		
		// Loop
		for (int i = 0; i < template.Troops.Count && i < MAX_TROOPS_DISPLAYED; i++)
		{
			// If not enough
			if (troopList.Count <= i)
			{
				// Get troop
				var troopIcon = (GameObject)Instantiate(m_troopIconPrefab);
				
				// Set parent
				troopIcon.transform.parent = m_listHolder.transform;
				
				// Get width
				troopIcon.transform.localPosition = new Vector3((TROOP_ICON_WIDTH + 0f) * (i + 0.5f), 0f, -0.1f);
				troopIcon.transform.localScale = new Vector3(1.5f, 1.5f, 0.1f);
				
				// Set layers
				troopIcon.SetLayerRecursively(m_listHolder.layer);
				
				// Add buttom
				troopList.Add(troopIcon.GetComponent<ArmyTemplateButton>());
			}
			
			// Set active
			troopList[i].gameObject.SetActive(true);
			
			// Set initial
			troopList[i].Init(template.Troops[i].Troop);
			
			// Set text
			troopList[i].Text = "x" + template.Troops[i].Amount;
		}
		
		// Loop
		for (int i = template.Troops.Count; i < troopList.Count && i < MAX_TROOPS_DISPLAYED; i++)
		{
			troopList[i].gameObject.SetActive(false);
		}
	}

	// Token: 0x04000280 RID: 640
	private const float TROOP_ICON_WIDTH = 170f;

	// Token: 0x04000281 RID: 641
	private const int MAX_TROOPS_DISPLAYED = 6;

	// Token: 0x04000282 RID: 642
	[SerializeField]
	private SpriteText m_name;

	// Token: 0x04000283 RID: 643
	[SerializeField]
	private ArmyTemplateButton m_icon;

	// Token: 0x04000284 RID: 644
	[SerializeField]
	private SpriteText m_costLabel;

	// Token: 0x04000285 RID: 645
	[SerializeField]
	private GameObject m_troopIconPrefab;

	// Token: 0x04000286 RID: 646
	[SerializeField]
	private GameObject m_listHolder;

	// Token: 0x04000287 RID: 647
	[SerializeField]
	private UIButton m_iconButton;

	// Token: 0x04000288 RID: 648
	[SerializeField]
	private UIButton m_nameButton;

	// Token: 0x04000289 RID: 649
	[SerializeField]
	private UIButton m_detailsButton;

	// Token: 0x0400028A RID: 650
	[SerializeField]
	private UIButton m_unlockButton;

	// Token: 0x0400028B RID: 651
	[SerializeField]
	private GameObject m_activePage;

	// Token: 0x0400028C RID: 652
	[SerializeField]
	private GameObject m_lockedPage;

	// Token: 0x0400028D RID: 653
	[SerializeField]
	private SpriteText m_lockedText;

	// Token: 0x0400028E RID: 654
	[SerializeField]
	private GameObject m_discountStamp;

	// Token: 0x0400028F RID: 655
	private List<ArmyTemplateButton> troopList = new List<ArmyTemplateButton>();
}
