using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class ShopMenuPopupBehaviour : GenericPopupBehaviour
{
	// Token: 0x060000F6 RID: 246 RVA: 0x0000404F File Offset: 0x0000244F
	public void Display(bool showBackground)
	{
		// If screen is not empty
		if (!GameManager.Instance.notificationManager.IsScreenEmpty())
			return;
		
		// Display window
		if (showBackground)
			this.Display();
		
		// Otherwise, without appearing
		else
			this.DisplayWithoutAppearing();
		
		// Get shop stats
		ShopExtraStats extra_Shop_Stats = WorldStats.GetInstance().ShopExtraStatsInst;
		
		bool available = extra_Shop_Stats != null;
			
		// Set color
		Color color = (!available) ? Color.grey : Color.white;
		
		// Set option colur
		this.option6.Color = color;
		
		// Disable
		this.option6.controlIsEnabled = available;
		this.option6.transform.Find("control_text").GetComponent<SpriteText>().SetColor(color);
		
		// If not available, don't
		if (!available)
			return;
		
		// Set text
		var optText = extra_Shop_Stats.ButtonText;
		
		if (optText != null)
			this.option6.Text = optText;
	}
	
	// Token: 0x060000F4 RID: 244 RVA: 0x00003FC4 File Offset: 0x000023C4
	private void Start()
	{
		// If the shop extra stat is not loaded
		if (WorldStats.GetInstance().ShopExtraStatsInst == null)
			ImportantGameObjectHolder.editUIManager.StartSecureCoroutine(this.LoadStats(), null);
		
		// Set triggers
		this.option1.scriptWithMethodToInvoke = this;
		this.option2.scriptWithMethodToInvoke = this;
		this.option3.scriptWithMethodToInvoke = this;
		this.option4.scriptWithMethodToInvoke = this;
		this.option5.scriptWithMethodToInvoke = this;
		this.option6.scriptWithMethodToInvoke = this;
		
		// Set text
		this.option1.Text = "{Shop_Option1}";
		this.option2.Text = "{Shop_Option2}";
		this.option3.Text = "{Shop_Option3}";
		this.option4.Text = "{Shop_Option4}";
		this.option5.Text = "{Shop_Option5}";
		
		// Call overrite
		base.Start();
	}

	public void ShowAvaiableBuildings (Dictionary<int, int> buildingToBuy)
	{
		bool isActive = gameObject.activeSelf;
		
		if (isActive == false)
			gameObject.SetActive(true);
		
		// Loop
		for (int i = 0; i < 5; i++)
		{
			// If not containing
			if (!buildingToBuy.ContainsKey(i))
				continue;
			
			stamps[i].gameObject.SetActive(buildingToBuy[i] > 0);
			stamps[i].transform.Find("Label").GetComponent<SpriteText>().Text = buildingToBuy[i].ToString();
		}
		
		if (isActive == false)
			gameObject.SetActive(false);
	}
	
	// Token: 0x06000101 RID: 257 RVA: 0x0000597C File Offset: 0x00003D7C
	private void OpenResources()
	{
		// Close
		this.CloseWithoutFading();
		
		// Call detail popup
		this.detailPopup.DisplayCategory(ShopStats.Category.Resources, false, true);
	}

	// Token: 0x06000102 RID: 258 RVA: 0x00005992 File Offset: 0x00003D92
	private void OpenDefenses()
	{
		// Close
		this.CloseWithoutFading();
		
		// Call detail popup
		this.detailPopup.DisplayCategory(ShopStats.Category.Defenses, false, true);
	}

	// Token: 0x06000103 RID: 259 RVA: 0x000059A8 File Offset: 0x00003DA8
	private void OpenArmy()
	{
		// Close
		this.CloseWithoutFading();
		
		// Call detail popup
		this.detailPopup.DisplayCategory(ShopStats.Category.Army, false, true);
	}

	// Token: 0x06000104 RID: 260 RVA: 0x000059BE File Offset: 0x00003DBE
	private void OpenCurrencies()
	{
		// Close
		this.CloseWithoutFading();
		
		// Call detail popup
		this.detailPopup.DisplayCategory(ShopStats.Category.Currencies, false, true);
	}

	// Token: 0x06000105 RID: 261 RVA: 0x000059D4 File Offset: 0x00003DD4
	private void OpenShields()
	{
		// Close
		this.CloseWithoutFading();
		
		// Call detail popup
		this.detailPopup.DisplayCategory(ShopStats.Category.Shields, false, true);
	}
	
	// Token: 0x06000107 RID: 263 RVA: 0x000059F8 File Offset: 0x00003DF8
	private void OpenShopExtra()
	{
		// Get shop stats
		var extra_Shop_Stats = WorldStats.GetInstance().ShopExtraStatsInst;
		
		// If the stat is empty, don't
		if (extra_Shop_Stats == null)
			return;
		
		// Close window without fading
		CloseWithoutFading();
		
		// If the page is set, open changelogs there
		if (extra_Shop_Stats.ChangelogPage >= 0)
			ImportantGameObjectHolder.editUIManager.DisplayChangelogPopup(extra_Shop_Stats.ChangelogPage);
		
		// Otherwise, open up link
		else
			Device.OpenUrl (extra_Shop_Stats.Link);
	}
	
	// Token: 0x06000106 RID: 262 RVA: 0x00005334 File Offset: 0x00003734
	public void BringBack()
	{
		// Call internal
		Display(false);
	}

	// Token: 0x06000108 RID: 264 RVA: 0x00004702 File Offset: 0x00002B02
	private IEnumerator LoadStats()
	{
		// Is downloading
		this.m_statsDownloading = true;
		
		// Check for file
		WWW www = new WWW (GameManager.BaseUrl + "static/shopextra/shopextra_android.txt?cb=" + GameManager.GetTimeNowInMiliseconds().ToString());
		
		// Wait
		yield return www;
		
		// If an error was given
		if (!string.IsNullOrEmpty(www.error))
		{
			// Warning
			UnityEngine.Debug.LogWarning("Failed to download shopextra stats");
			this.m_statsDownloading = false;
			www.Dispose();
		}
		else
		{
			// Get raw string
			string rawString = www.text;
			
			// Assign stats
			WorldStats.GetInstance().ShopExtraStatsInst = ShopExtraStats.Load(rawString);
			
			// Finish
			this.m_statsDownloading = false;
			
			// Dispose
			www.Dispose();
		}
		
		// Return
		yield break;
	}

	// Token: 0x04000091 RID: 145
	public UIButton option1;

	// Token: 0x04000092 RID: 146
	public UIButton option2;

	// Token: 0x04000093 RID: 147
	public UIButton option3;

	// Token: 0x04000094 RID: 148
	public UIButton option4;

	// Token: 0x04000095 RID: 149
	public UIButton option5;

	// Token: 0x04000096 RID: 150
	public UIButton option6;

	// Token: 0x04000097 RID: 151
	public GameObject[] stamps;
	
	// Token: 0x04000099 RID: 153
	private bool m_statsDownloading;
	
	// Token: 0x0400009A RID: 154
	public ShopDetailPopupBehaviour detailPopup;
}
