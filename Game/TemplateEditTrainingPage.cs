using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TemplateEditTrainingPage : TrainingPage
{
	[SerializeField]
	private GameObject m_troopSelectableListTemplatePrefab;
	[SerializeField]
	private GameObject m_troopQueuedListTemplatePrefab;
	[SerializeField]
	private GameObject m_troopIconsHolder;
	[SerializeField]
	private GameObject m_nectarTroopIconsHolder;
	[SerializeField]
	private UIScrollList m_queuedList;
	[SerializeField]
	private SpriteText m_tutorialLabel;
	[SerializeField]
	private SpriteText m_boatSpaceLabel;
	[SerializeField]
	private SpriteText m_beerLeftLabel;
	private SOLNOZO.Model.TroopStats m_troopMouseOver;
	private float m_timerToBuyTroops;
	private float m_xListPos;
	private bool m_ignoreOneBuyClick;
	private List<UIListItemContainer> m_listOfTroops = new List<UIListItemContainer>();
	private List<UIListItemContainer> m_listOfNectarTroops = new List<UIListItemContainer>();
	private object m_normalStatus = new UnityEngine.Object();
	private object m_needTownhallStatus = new UnityEngine.Object();
	private object m_lockedStatus = new UnityEngine.Object();
	[SerializeField]
	private Color m_lockedColor = new Color(1f, 1f, 1f, 0.8f);
	[SerializeField]
	private Color m_neutralColor = new Color(1f, 1f, 1f, 1f);
	[SerializeField]
	private Color m_fullColor = new Color(0.5f, 0.5f, 0.5f, 0.8f);
	private bool m_isNectarTavern;
	private int m_removeTroopIdMouseOver = -1;
	private UIListItemContainer m_wallBreakerIcon;
	private SOLNOZO.Model.ArmyTemplate m_currentTemplate;
	private List<SOLNOZO.Model.TroopBulk> m_troopListBacked;
	public override void DisplayPage()
	{
		m_currentTemplate = GameManager.GetPlayerData().ArmyTemplates[m_parentPanel.CurrentTavernId][m_parentPanel.CurrentTemplateId];
		m_troopListBacked = new List<SOLNOZO.Model.TroopBulk>();
		for (int i = 0; i < m_currentTemplate.Troops.Count; i++)
		{
			m_troopListBacked.Add(new SOLNOZO.Model.TroopBulk(m_currentTemplate.Troops[i].Troop, m_currentTemplate.Troops[i].Amount));
		}
		UpdateTroopsList(false);
		UpdateTroopsList(true);
		ShowProperListOfTroops(m_parentPanel.CurrentBuilding.IsNectarTavern());
		UpdateTrainingQueue();
		UpdateCurrencyLeftLabel();
		AddTempTransitionDelegate(PanelTransitionEnd);
	}

	private void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
	{
		Device.AdjustListCameraToDestinationOnlyWidth(Device.GetCamera(Device.Cameras.List2), m_queuedList);
	}

	public override void ClosePage()
	{
		if (m_troopListBacked != null)
		{
			m_currentTemplate.Troops = m_troopListBacked;
		}
	}

	public override IEnumerator FullScreenChangeEvent(float listRefreshDelay)
	{
		yield return new WaitForSeconds(listRefreshDelay);
		if (((Component)m_queuedList).gameObject.activeSelf)
		{
			Device.AdjustListCameraToDestinationOnlyWidth(Device.GetCamera(Device.Cameras.List2), m_queuedList);
		}
	}

	public void RefreshWallBreakerIcon()
	{
		if (!((UnityEngine.Object)m_wallBreakerIcon == (UnityEngine.Object)null))
		{
			UpdateWallBreakerIcons(m_wallBreakerIcon);
		}
	}

	private void ClearTemplate()
	{
		m_currentTemplate.Troops = new List<SOLNOZO.Model.TroopBulk>();
		UpdateTrainingQueue();
		UpdateCurrencyLeftLabel();
	}

	private void SaveTemplateAndClose()
	{
		m_troopListBacked = null;
		m_parentPanel.Close();
	}

	private void UpdateCurrencyLeftLabel()
	{
		int cost = 0;
		int nectarCost = 0;
		m_currentTemplate.GetCost(GameManager.GetPlayerData(), ref cost, ref nectarCost);
		int rebuyCost = GameManager.GetPlayerData().GetTemplateCost(m_parentPanel.CurrentBuilding, m_parentPanel.CurrentTemplateId);
		m_beerLeftLabel.Text = SOLNOZO.Model.WorldStats.GetCurrencyCharacter((!m_isNectarTavern) ? SOLNOZO.Model.ShopStats.Currency.Beer : SOLNOZO.Model.ShopStats.Currency.Nectar) + " " + SOLNOZO.Model.WorldStats.AddSpacesForBigNumbers(m_isNectarTavern ? nectarCost : cost);
	}

	private void ShowProperListOfTroops(bool isNectarTavern)
	{
		m_isNectarTavern = isNectarTavern;
		m_nectarTroopIconsHolder.SetActive(isNectarTavern);
		m_troopIconsHolder.SetActive(!isNectarTavern);
	}

	private void UpdateTroopsList(bool nectarTroops)
	{
		List<SOLNOZO.Model.TroopStats> uPList = SOLNOZO.Model.WorldStats.GetInstance().GetTroopStatsPerUnlockOrder(nectarTroops);
		float num = 0f;
		int num2 = 0;
		float num3 = 0f;
		float num4 = (!nectarTroops) ? 286 : 325;
		float num5 = 325f;
		int num6 = (!nectarTroops) ? 5 : 3;
		int num7 = (!nectarTroops) ? uPList.Count : 6;
		List<UIListItemContainer> list = (!nectarTroops) ? m_listOfTroops : m_listOfNectarTroops;
		GameObject gameObject = (!nectarTroops) ? m_troopIconsHolder : m_nectarTroopIconsHolder;
		for (int i = 0; i < uPList.Count; i++)
		{
			SOLNOZO.Model.TroopStats data = uPList[i];
			if (data != null && list.Count < uPList.Count)
			{
				if (num2 == 0)
				{
					num = num4 * ((num7 - i <= num6) ? (num7 - i) : num6) * -0.5f + num4 * 0.5f;
				}
				GameObject gameObject2 = UnityEngine.Object.Instantiate(m_troopSelectableListTemplatePrefab) as GameObject;
				UIListItemContainer component = gameObject2.GetComponent<UIListItemContainer>();
				((Component)component).transform.parent = gameObject.transform;
				((Component)component).transform.localPosition = new Vector3(num + num4 * (float)num2, num3, -0.1f);
				list.Add(component);
				Transform child = ((Component)component).gameObject.transform.FindChild("BigThumbTroops");
				((Component)component).gameObject.SetActive(true);
				child.GetComponent<PackedSprite>().SetFrame(0, data.GetType() - 1);
				((Component)component).transform.localScale = new Vector3(0.8f, 0.8f, 1f);
				((ControlBase)component).Data = m_normalStatus;
				Transform child2 = ((Component)component).transform.FindChild("ButtonAddTroop");
				child2.GetComponent<UIActionBtn>().SetValueChangedDelegate(AddTroopCallback);
				child2.GetComponent<UIActionBtn>().Data = data;
				child2.GetComponent<UIActionBtn>().SetInputDelegate(ButtonInputMouseInput);
				Transform child3 = ((Component)component).transform.FindChild("Frame");
				child3.GetComponent<UIButton>().SetValueChangedDelegate(AddTroopCallback);
				child3.GetComponent<UIButton>().Data = data;
				child3.GetComponent<UIButton>().SetInputDelegate(ButtonInputMouseInput);
				UIButton component2 = ((Component)component).transform.FindChild("InfoButtonContainer").FindChild("InfoButton").GetComponent<UIButton>();
				component2.Data = data.GetType();
				component2.SetValueChangedDelegate(OnInfoButton);
				ProcessSpecialTargetIcon(data, component);
				if (Device.IsMobile() && !Device.IsIPad())
				{
					((Component)component2).transform.parent.localScale = new Vector3(1.5f, 1.5f, 1f);
					component2.colliderScale = new Vector2(1.5f, 1.5f);
				}
				((UnityEngine.Object)child2).name = "TrainUnit" + (list.Count - 1);
				((UnityEngine.Object)child3).name = "FrameTrainUnit" + (list.Count - 1);
				int trainingCost = GameManager.GetPlayerData().GetTroopUpgrade(data.GetType()).GetTrainingCost();
				Transform child4 = ((Component)child2).transform.FindChild("Price");
				((Component)child4).GetComponent<SpriteText>().Text = trainingCost + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter((!nectarTroops) ? SOLNOZO.Model.ShopStats.Currency.Beer : SOLNOZO.Model.ShopStats.Currency.Nectar);
				num2++;
				if (num2 >= num6)
				{
					num2 = 0;
					num3 -= num5;
				}
			}
		}
		if (list.Count < num7)
		{
			for (int j = list.Count; j < num7; j++)
			{
				if (num2 == 0)
				{
					num = num4 * ((num7 - j <= num6) ? (num7 - j) : num6) * -0.5f + num4 * 0.5f;
				}
				GameObject gameObject3 = UnityEngine.Object.Instantiate(m_troopSelectableListTemplatePrefab) as GameObject;
				UIListItemContainer component3 = gameObject3.GetComponent<UIListItemContainer>();
				((Component)component3).transform.parent = gameObject.transform;
				((Component)component3).transform.localPosition = new Vector3(num + num4 * (float)num2, num3, -0.1f);
				list.Add(component3);
				((Component)component3).gameObject.SetActive(true);
				((Component)component3).transform.localScale = new Vector3(0.8f, 0.8f, 1f);
				((Component)((Component)component3).transform.FindChild("ButtonAddTroop")).gameObject.SetActive(false);
				((Component)((Component)component3).transform.FindChild("InfoButtonContainer")).gameObject.SetActive(false);
				((Component)((Component)component3).transform.FindChild("SpecialInfoButtonContainer")).gameObject.SetActive(false);
				((Component)((Component)component3).transform.FindChild("QuestionMark")).gameObject.SetActive(true);
				Transform child5 = ((Component)component3).gameObject.transform.FindChild("BigThumbTroops");
				((Component)child5).gameObject.SetActive(false);
				num2++;
				if (num2 >= num6)
				{
					num2 = 0;
					num3 -= num5;
				}
			}
		}
	}

	private void ProcessSpecialTargetIcon(SOLNOZO.Model.TroopStats stats, UIListItemContainer newItem)
	{
		UIButton component = ((Component)newItem.transform.FindChild("SpecialInfoButtonContainer/InfoButton")).GetComponent<UIButton>();
		UIButton component2 = ((Component)newItem.transform.FindChild("SpecialInfoButtonContainer/InfoButtonBlack")).GetComponent<UIButton>();
		if (stats.GetType() != 10)
		{
			((Component)component).gameObject.SetActive(false);
			((Component)component2).gameObject.SetActive(false);
			return;
		}
		m_wallBreakerIcon = newItem;
		component.Data = stats.GetType();
		component.SetValueChangedDelegate(OnInfoButton);
		component2.Data = stats.GetType();
		component2.SetValueChangedDelegate(OnInfoButton);
		UpdateWallBreakerIcons(newItem);
	}

	private void UpdateWallBreakerIcons(UIListItemContainer newItem)
	{
		UIButton component = ((Component)newItem.transform.FindChild("SpecialInfoButtonContainer/InfoButton")).GetComponent<UIButton>();
		UIButton component2 = ((Component)newItem.transform.FindChild("SpecialInfoButtonContainer/InfoButtonBlack")).GetComponent<UIButton>();
		Dictionary<int, SOLNOZO.Model.UpgradeStats> troopUpgradeStats = SOLNOZO.Model.WorldStats.GetInstance().GetTroopUpgradeStats(10);
		TroopUpgrade troopUpgrade = GameManager.GetPlayerData().GetTroopUpgrade(10);
		bool flag = false;
		foreach (int item in troopUpgradeStats.Keys)
		{
			if (troopUpgradeStats[item].GetUpgradeType() == "TAR" && troopUpgrade != null && troopUpgrade.HasUpgrade(troopUpgradeStats[item].GetID()))
			{
				flag = true;
			}
		}
		if (flag)
		{
			((Component)component).gameObject.SetActive(true);
			((Component)component2).gameObject.SetActive(false);
			if (!GameManager.GetPlayerData().wallBreakerSpecialTarget)
			{
				((Component)component).gameObject.SetActive(false);
				((Component)component2).gameObject.SetActive(true);
			}
		}
		else
		{
			((Component)component).gameObject.SetActive(false);
			((Component)component2).gameObject.SetActive(false);
		}
	}

	private void UpdateSelectableListStatus()
	{
		List<SOLNOZO.Model.TroopStats> troopStatsPerUnlockOrder = SOLNOZO.Model.WorldStats.GetInstance().GetTroopStatsPerUnlockOrder(m_isNectarTavern);
		List<UIListItemContainer> list = (!m_isNectarTavern) ? m_listOfTroops : m_listOfNectarTroops;
		int size = m_currentTemplate.GetSize();
		for (int i = 0; i < troopStatsPerUnlockOrder.Count; i++)
		{
			UIListItemContainer current = list[i];
			SOLNOZO.Model.TroopStats stats = troopStatsPerUnlockOrder[i];
			SpriteText component = ((Component)current.transform.FindChild("Locked")).GetComponent<SpriteText>();
			Transform child = current.transform.FindChild("TrainUnit" + i).FindChild("Price");
			((Component)child).GetComponent<SpriteText>().Text = GameManager.GetPlayerData().GetTroopUpgrade(stats.GetType()).GetTrainingCost() + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter((!m_isNectarTavern) ? SOLNOZO.Model.ShopStats.Currency.Beer : SOLNOZO.Model.ShopStats.Currency.Nectar);
			bool flag = m_parentPanel.Restrictions != null && m_parentPanel.Restrictions.IsTroopBlocked(stats.GetType());
			((Component)current.transform.FindChild("LockedIcon")).gameObject.SetActive(flag);
			if (m_parentPanel.CurrentBuilding.GetLevel() < i + 1)
			{
				if (((ControlBase)current).Data != m_needTownhallStatus)
				{
					((ControlBase)current).Data = m_needTownhallStatus;
					component.Text = "{training_upgrade_tavern} " + (i + 1);
					ChangeSelectableItemColors(current, m_lockedColor, i);
				}
			}
			else
			{
				component.Text = string.Empty;
				if (size + stats.GetSize() > m_parentPanel.CurrentBuilding.GetCapacity())
				{
					if (((ControlBase)current).Data != m_lockedStatus)
					{
						((ControlBase)current).Data = m_lockedStatus;
						ChangeSelectableItemColors(current, m_fullColor, i);
					}
				}
				else if (((ControlBase)current).Data != m_normalStatus)
				{
					ChangeSelectableItemColors(current, m_neutralColor, i);
					((ControlBase)current).Data = m_normalStatus;
				}
			}
		}
	}

	private void ChangeSelectableItemColors(UIListItemContainer item, Color color, int i)
	{
		((SpriteRoot)((Component)item).GetComponent<PackedSprite>()).Color = color;
		Transform child = ((Component)item).transform.FindChild("BigThumbTroops");
		Transform child2 = ((Component)item).transform.FindChild("TrainUnit" + i);
		Transform child3 = ((Component)child2).transform.FindChild("Price");
		Transform child4 = ((Component)item).transform.FindChild("FrameTrainUnit" + i);
		((SpriteRoot)((Component)child2).GetComponent<UIActionBtn>()).Color = color;
		((Component)child3).GetComponent<SpriteText>().Color = color;
		((SpriteRoot)((Component)child).GetComponent<PackedSprite>()).Color = color;
		((SpriteRoot)((Component)child4).GetComponent<UIButton>()).Color = color;
	}

	private void UpdateTrainingQueue()
	{
		if (((Component)m_queuedList).gameObject.activeSelf)
		{
			List<SOLNOZO.Model.TroopBulk> troops = m_currentTemplate.Troops;
			while (troops.Count > m_queuedList.Count)
			{
				UIListItemContainer uIListItemContainer = (UIListItemContainer)m_queuedList.CreateItem(m_troopQueuedListTemplatePrefab);
				((AutoSpriteControlBase)((Component)uIListItemContainer).GetComponent<QueuedTroopItemBehaviour>().ButtonRemoveTroop).SetValueChangedDelegate(RemoveTroopCallback);
				((AutoSpriteControlBase)((Component)uIListItemContainer).GetComponent<QueuedTroopItemBehaviour>().ButtonRemoveTroop).SetInputDelegate(RemoveButtonMouseInput);
				((AutoSpriteControlBase)((Component)uIListItemContainer).GetComponent<QueuedTroopItemBehaviour>().Frame).SetValueChangedDelegate(RemoveTroopCallback);
				((AutoSpriteControlBase)((Component)uIListItemContainer).GetComponent<QueuedTroopItemBehaviour>().Frame).SetInputDelegate(RemoveButtonMouseInput);
			}
			while (troops.Count < m_queuedList.Count)
			{
				m_queuedList.RemoveItem(0, true);
			}
			for (int i = 0; i < troops.Count; i++)
			{
				((IUIObject)m_queuedList.GetItem(i)).gameObject.GetComponent<QueuedTroopItemBehaviour>().UpdateData(troops[i]);
			}
			ActivateGlobalTimeAndPrice();
			UpdateSelectableListStatus();
		}
	}

	private void ButtonInputMouseInput(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			m_troopMouseOver = (SOLNOZO.Model.TroopStats)pointer.targetObj.Data;
			m_timerToBuyTroops = 0f;
			m_ignoreOneBuyClick = false;
		}
		else if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP || pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF || pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
		{
			ClearHoldMouseInfo();
		}
	}

	private void RemoveButtonMouseInput(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			m_removeTroopIdMouseOver = (int)pointer.targetObj.Data;
			m_timerToBuyTroops = 0f;
			m_ignoreOneBuyClick = false;
			m_xListPos = m_queuedList.ScrollPosition;
		}
		else if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP || pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF || pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
		{
			ClearHoldMouseInfo();
		}
	}

	public void ClearHoldMouseInfo()
	{
		m_troopMouseOver = null;
		m_removeTroopIdMouseOver = -1;
		m_queuedList.touchScroll = true;
	}

	private void AddTroopCallback(IUIObject obj)
	{
		if (m_ignoreOneBuyClick)
		{
			m_ignoreOneBuyClick = false;
		}
		else
		{
			SOLNOZO.Model.TroopStats tempStats = (SOLNOZO.Model.TroopStats)obj.Data;
			SOLNOZO.Model.TroopStats stats = SOLNOZO.Model.WorldStats.GetInstance().GetTroopStats(tempStats.GetType());
			AddToTemplate(stats);
		}
	}

	private void AddToTemplate(SOLNOZO.Model.TroopStats stats)
	{
		bool flag = false;
		if (m_currentTemplate.GetSize() + stats.GetSize() > m_parentPanel.CurrentBuilding.GetCapacity())
		{
			if (!GameManager.GetPlayerData().IsInTutorial())
			{
				GameObject.Find("Notification").GetComponent<NotificationPanel>().AddText("{notification_queuefull}", NotificationPanel.NotificationType.Error, false, null);
			}
		}
		else if (m_parentPanel.CurrentBuilding.GetLevel() < stats.GetUnlockOrder())
		{
			if (!GameManager.GetPlayerData().IsInTutorial())
			{
				GameObject.Find("Notification").GetComponent<NotificationPanel>().AddText("{notification_cantrecruityet}", NotificationPanel.NotificationType.Error, false, null);
			}
		}
		else
		{
			m_currentTemplate.AddTroop(stats.GetType());
			UpdateTrainingQueue();
			flag = true;
		}
		if (!flag)
		{
			ClearHoldMouseInfo();
		}
		UpdateCurrencyLeftLabel();
	}

	private void OnInfoButton(IUIObject obj)
	{
		if (!GameManager.GetPlayerData().IsInTutorial())
		{
			m_parentPanel.CloseWithoutResetting();
			GameObject popup = GenericPopupBehaviour.GetPopup("Troop Info Panel");
			TroopInfoPopupBehaviour component = popup.GetComponent<TroopInfoPopupBehaviour>();
			component.Display((int)obj.Data);
		}
	}

	private void RemoveTroopHolding(int troopType)
	{
		bool flag = false;
		foreach (SOLNOZO.Model.TroopBulk troop in m_currentTemplate.Troops)
		{
			if (troop.Troop == troopType)
			{
				flag = true;
			}
		}
		if (!flag)
		{
			ClearHoldMouseInfo();
		}
		else
		{
			RemoveTroop(troopType);
		}
	}

	private void RemoveTroop(int troopType)
	{
		m_currentTemplate.RemoveTroop(troopType);
		UpdateTrainingQueue();
		UpdateCurrencyLeftLabel();
	}

	private void RemoveTroopCallback(IUIObject obj)
	{
		if (m_ignoreOneBuyClick)
		{
			m_ignoreOneBuyClick = false;
		}
		else
		{
			int troopType = (int)((AutoSpriteControlBase)(UIButton)obj).data;
			RemoveTroop(troopType);
		}
	}

	private void ActivateGlobalTimeAndPrice()
	{
		UpdateCurrencyLeftLabel();
		SOLNOZO.Model.Building currentBuilding = m_parentPanel.CurrentBuilding;
		m_parentPanel.Title.Text = m_currentTemplate.Name + " (" + m_currentTemplate.GetSize() + "/" + currentBuilding.GetCapacity() + ")";
		m_boatSpaceLabel.SetText("{tavern_template_spotsleft}", "$qt", (currentBuilding.GetCapacity() - m_currentTemplate.GetSize()).ToString(), false);
		if (m_queuedList.Count == 0)
		{
			((Component)m_tutorialLabel).gameObject.SetActive(true);
		}
		else
		{
			((Component)m_tutorialLabel).gameObject.SetActive(false);
		}
	}

	public void ShowTemplateInfo()
	{
		DetailsPopupBehaviour.DisplayDetails("{tavern_template_help_edit}", false);
	}

	private void Update()
	{
		SOLNOZO.Model.Building currentBuilding = m_parentPanel.CurrentBuilding;
		if (m_removeTroopIdMouseOver != -1 && Mathf.Abs(m_xListPos - m_queuedList.ScrollPosition) > 0.025f)
		{
			m_removeTroopIdMouseOver = -1;
		}
		if (m_troopMouseOver != null)
		{
			m_timerToBuyTroops += Time.deltaTime;
			if (m_timerToBuyTroops >= 0.5f)
			{
				m_ignoreOneBuyClick = true;
				AddToTemplate(m_troopMouseOver);
				m_timerToBuyTroops = 0.4f;
			}
		}
		if (m_removeTroopIdMouseOver != -1)
		{
			m_timerToBuyTroops += Time.deltaTime;
			if (m_timerToBuyTroops >= 0.5f)
			{
				m_ignoreOneBuyClick = true;
				RemoveTroopHolding(m_removeTroopIdMouseOver);
				m_timerToBuyTroops = 0.45f;
				m_queuedList.touchScroll = false;
			}
		}
	}
}
