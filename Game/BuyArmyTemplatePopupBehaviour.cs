using System;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;
public class BuyArmyTemplatePopupBehaviour : MonoBehaviour
{
	// Token: 0x06000693 RID: 1683 RVA: 0x0001F278 File Offset: 0x0001D678
	public void Init(Player player, int tavernId)
	{
		// Get normal price
		int singlePrice = WorldStats.GetInstance().GetPriceForArmyTemplate(player.ArmyTemplates[tavernId], false);
		int packPrice = WorldStats.GetInstance().GetPriceForArmyTemplate(player.ArmyTemplates, false);
		int fullPriceForArmyTemplate = WorldStats.GetInstance().GetFullPriceForArmyTemplate(player.ArmyTemplates, false);
		
		// Set single price
		this.m_buySingle.Text = singlePrice + " $ge";
		int tavernsWithFreeSlots = 0;
		
		// Loop
		foreach (List<ArmyTemplate> tavernTemplates in player.ArmyTemplates.Values)
		{
			// If it has less than 5 templates
			if (tavernTemplates.Count < 5)
			{
				tavernsWithFreeSlots++;
			}
		}
		
		// If its more than 1
		if (tavernsWithFreeSlots > 1)
		{
			this.m_singleIcon.transform.localPosition = new Vector3(-393.78f, this.m_singleIcon.transform.localPosition.y, this.m_singleIcon.transform.localPosition.z);
			this.m_packIcon.SetActive(true);
			this.m_buyPack.Text = packPrice + " $ge";
			this.m_oldPrice.Text = fullPriceForArmyTemplate + " $ge";
			this.m_packDescription.SetText("{tavern_buytemplate_multi}", "$qt", tavernsWithFreeSlots.ToString(), false);
			
			return;
		}
		
		// Center the image
		this.m_singleIcon.transform.localPosition = new Vector3(0f, this.m_singleIcon.transform.localPosition.y, this.m_singleIcon.transform.localPosition.z);
		this.m_packIcon.SetActive(false);
	}

	// Token: 0x04000457 RID: 1111
	[SerializeField]
	private GameObject m_singleIcon;

	// Token: 0x04000458 RID: 1112
	[SerializeField]
	private GameObject m_packIcon;

	// Token: 0x04000459 RID: 1113
	[SerializeField]
	private UIButton m_buySingle;

	// Token: 0x0400045A RID: 1114
	[SerializeField]
	private UIButton m_buyPack;

	// Token: 0x0400045B RID: 1115
	[SerializeField]
	private SpriteText m_oldPrice;

	// Token: 0x0400045C RID: 1116
	[SerializeField]
	private SpriteText m_packDescription;
}
