/*
 * Lets the player edit an army template for the current tavern by tapping or holding troop icons
 * to add troops, and tapping or holding queued entries to remove them. DisplayPage copies the
 * template's troop list and builds both icon grids, beer and nectar, then shows the one that
 * matches the building and refreshes the queue. Every change goes through the template model, then
 * UpdateTrainingQueue and UpdateCurrencyLeftLabel, which redraw the queue, title, spots left, icon
 * states and cost. Update drives press-and-hold repeats from the state the pointer handlers
 * record. ClosePage puts the copied list back unless SaveTemplateAndClose cleared it first.
 */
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
	/// <summary>
	/// Troop whose add button is being held; while it is non-null, Update keeps adding that troop.
	/// </summary>
	private SOLNOZO.Model.TroopStats m_troopMouseOver;
	/// <summary>
	/// One hold timer shared by add and remove holds; the pointer handlers reset it to zero on each
	/// press.
	/// </summary>
	private float m_timerToBuyTroops;
	/// <summary>
	/// Scroll position of the queued list at the moment a remove button was pressed, used to cancel
	/// the hold if the list then scrolls.
	/// </summary>
	private float m_xListPos;
	/// <summary>
	/// Set when a hold has already added or removed a troop, so that the next click callback is
	/// swallowed instead of acting once more.
	/// </summary>
	private bool m_ignoreOneBuyClick;
	private List<UIListItemContainer> m_listOfTroops = new List<UIListItemContainer>();
	private List<UIListItemContainer> m_listOfNectarTroops = new List<UIListItemContainer>();
	/// <summary>
	/// These three objects are compared only by reference. Each selectable icon's Data holds one of
	/// them as a status tag, so its colors are changed only when the status actually changes.
	/// </summary>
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
	/// <summary>
	/// Troop type of the queued entry being held, or -1 when no remove hold is active.
	/// </summary>
	private int m_removeTroopIdMouseOver = -1;
	/// <summary>
	/// Icon of the one troop that has special-target buttons; ProcessSpecialTargetIcon sets it.
	/// </summary>
	private UIListItemContainer m_wallBreakerIcon;
	private SOLNOZO.Model.ArmyTemplate m_currentTemplate;
	/// <summary>
	/// Copy of the template's troops taken when the page opens; ClosePage restores it unless
	/// SaveTemplateAndClose nulled it.
	/// </summary>
	private List<SOLNOZO.Model.TroopBulk> m_troopListBacked;
	public override void DisplayPage()
	{
		// The copy below is made per entry, so later edits to the template's troops do not reach
		// the restore list.
		m_currentTemplate = GameManager.GetPlayerData().ArmyTemplates[m_parentPanel.CurrentTavernId][m_parentPanel.CurrentTemplateId];
		m_troopListBacked = new List<SOLNOZO.Model.TroopBulk>();
		for (int i = 0; i < m_currentTemplate.Troops.Count; i++)
		{
			m_troopListBacked.Add(new SOLNOZO.Model.TroopBulk(m_currentTemplate.Troops[i].Troop, m_currentTemplate.Troops[i].Amount));
		}
		// Both grids are built before ShowProperListOfTroops sets m_isNectarTavern.
		// UpdateTrainingQueue, called next, reads that flag to choose the grid it updates, so this
		// order must be kept.
		UpdateTroopsList(false);
		UpdateTroopsList(true);
		ShowProperListOfTroops(m_parentPanel.CurrentBuilding.IsNectarTavern());
		UpdateTrainingQueue();
		UpdateCurrencyLeftLabel();
		AddTempTransitionDelegate(PanelTransitionEnd);
	}

	private void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
	{
		// Fits the list camera to the queued list's width once the panel has finished its
		// transition.
		Device.AdjustListCameraToDestinationOnlyWidth(Device.GetCamera(Device.Cameras.List2), m_queuedList);
	}

	public override void ClosePage()
	{
		// A null copy means the template was saved, so the edits are kept.
		if (m_troopListBacked != null)
		{
			m_currentTemplate.Troops = m_troopListBacked;
		}
	}

	public override IEnumerator FullScreenChangeEvent(float listRefreshDelay)
	{
		// Waits the given delay, then refits the list camera, but only if the queued list is
		// visible.
		yield return new WaitForSeconds(listRefreshDelay);
		if (((Component)m_queuedList).gameObject.activeSelf)
		{
			Device.AdjustListCameraToDestinationOnlyWidth(Device.GetCamera(Device.Cameras.List2), m_queuedList);
		}
	}

	public void RefreshWallBreakerIcon()
	{
		// Does nothing until a wall-breaker icon has been built.
		if (!((UnityEngine.Object)m_wallBreakerIcon == (UnityEngine.Object)null))
		{
			UpdateWallBreakerIcons(m_wallBreakerIcon);
		}
	}

	private void ClearTemplate()
	{
		// Only the live template is emptied; m_troopListBacked is untouched, so closing without
		// saving still restores the original troops.
		m_currentTemplate.Troops = new List<SOLNOZO.Model.TroopBulk>();
		UpdateTrainingQueue();
		UpdateCurrencyLeftLabel();
	}

	private void SaveTemplateAndClose()
	{
		// Clearing the copy before Close keeps ClosePage from overwriting the edited troops.
		m_troopListBacked = null;
		m_parentPanel.Close();
	}

	private void UpdateCurrencyLeftLabel()
	{
		int cost = 0;
		int nectarCost = 0;
		// GetCost fills both totals through ref; the label shows the nectar total in a nectar
		// tavern and the beer total otherwise, prefixed by the currency character.
		m_currentTemplate.GetCost(GameManager.GetPlayerData(), ref cost, ref nectarCost);
		int rebuyCost = GameManager.GetPlayerData().GetTemplateCost(m_parentPanel.CurrentBuilding, m_parentPanel.CurrentTemplateId);
		m_beerLeftLabel.Text = SOLNOZO.Model.WorldStats.GetCurrencyCharacter((!m_isNectarTavern) ? SOLNOZO.Model.ShopStats.Currency.Beer : SOLNOZO.Model.ShopStats.Currency.Nectar) + " " + SOLNOZO.Model.WorldStats.AddSpacesForBigNumbers(m_isNectarTavern ? nectarCost : cost);
	}

	private void ShowProperListOfTroops(bool isNectarTavern)
	{
		m_isNectarTavern = isNectarTavern;
		// Only the grid for this tavern's currency stays visible; the other one remains built but
		// inactive.
		m_nectarTroopIconsHolder.SetActive(isNectarTavern);
		m_troopIconsHolder.SetActive(!isNectarTavern);
	}

	private void UpdateTroopsList(bool nectarTroops)
	{
		// Lays out one icon per troop in unlock order, in rows centered on the holder. Nectar
		// grids are padded with question-mark placeholders up to six slots.
		List<SOLNOZO.Model.TroopStats> uPList = SOLNOZO.Model.WorldStats.GetInstance().GetTroopStatsPerUnlockOrder(nectarTroops);
		float xPos = 0f;
		int column = 0;
		float yPos = 0f;
		float xOffset = (!nectarTroops) ? 286 : 325;
		float yOffset = 325f;
		int columnCount = (!nectarTroops) ? 5 : 3;
		// Beer grids have exactly one slot per troop, so no placeholders are added; nectar grids
		// always have 6 slots.
		int slotCount = (!nectarTroops) ? uPList.Count : 6;
		List<UIListItemContainer> listOfTroops = (!nectarTroops) ? m_listOfTroops : m_listOfNectarTroops;
		GameObject iconsHolder = (!nectarTroops) ? m_troopIconsHolder : m_nectarTroopIconsHolder;
		for (int i = 0; i < uPList.Count; i++)
		{
			SOLNOZO.Model.TroopStats data = uPList[i];
			// On later calls the list already holds at least uPList.Count icons, so nothing new is
			// built and the grid is not duplicated.
			if (data != null && listOfTroops.Count < uPList.Count)
			{
				if (column == 0)
				{
					// Centers each row by where it starts. Example: 12 beer troops at offset 286.
					// Row one has 5 icons, so xPos = 286*5*-0.5+143 = -572, and the icons sit at
					// -572 to 572. The last row starts at i=10 and has 2 icons, so xPos = -143 and
					// they sit at -143 and 143.
					xPos = xOffset * ((slotCount - i <= columnCount) ? (slotCount - i) : columnCount) * -0.5f + xOffset * 0.5f;
				}
				GameObject newObject = UnityEngine.Object.Instantiate(m_troopSelectableListTemplatePrefab) as GameObject;
				UIListItemContainer newItem = newObject.GetComponent<UIListItemContainer>();
				((Component)newItem).transform.parent = iconsHolder.transform;
				((Component)newItem).transform.localPosition = new Vector3(xPos + xOffset * column, yPos, -0.1f);
				listOfTroops.Add(newItem);
				Transform packedThumb = ((Component)newItem).gameObject.transform.FindChild("BigThumbTroops");
				((Component)newItem).gameObject.SetActive(true);
				// The thumbnail frame index is the troop's type minus one.
				packedThumb.GetComponent<PackedSprite>().SetFrame(0, data.GetType() - 1);
				((Component)newItem).transform.localScale = new Vector3(0.8f, 0.8f, 1f);
				((ControlBase)newItem).Data = m_normalStatus;
				// The add button and the frame share the same click and press handlers, so tapping
				// or holding either one adds the troop.
				Transform trainButton = ((Component)newItem).transform.FindChild("ButtonAddTroop");
				trainButton.GetComponent<UIActionBtn>().SetValueChangedDelegate(AddTroopCallback);
				trainButton.GetComponent<UIActionBtn>().Data = data;
				trainButton.GetComponent<UIActionBtn>().SetInputDelegate(ButtonInputMouseInput);
				Transform troopFrame = ((Component)newItem).transform.FindChild("Frame");
				troopFrame.GetComponent<UIButton>().SetValueChangedDelegate(AddTroopCallback);
				troopFrame.GetComponent<UIButton>().Data = data;
				troopFrame.GetComponent<UIButton>().SetInputDelegate(ButtonInputMouseInput);
				UIButton infoButton = ((Component)newItem).transform.FindChild("InfoButtonContainer").FindChild("InfoButton").GetComponent<UIButton>();
				infoButton.Data = data.GetType();
				infoButton.SetValueChangedDelegate(OnInfoButton);
				ProcessSpecialTargetIcon(data, newItem);
				if (Device.IsMobile() && !Device.IsIPad())
				{
					((Component)infoButton).transform.parent.localScale = new Vector3(1.5f, 1.5f, 1f);
					infoButton.colliderScale = new Vector2(1.5f, 1.5f);
				}
				((UnityEngine.Object)trainButton).name = "TrainUnit" + (listOfTroops.Count - 1);
				((UnityEngine.Object)troopFrame).name = "FrameTrainUnit" + (listOfTroops.Count - 1);
				int trainingCost = GameManager.GetPlayerData().GetTroopUpgrade(data.GetType()).GetTrainingCost();
				Transform price = ((Component)trainButton).transform.FindChild("Price");
				((Component)price).GetComponent<SpriteText>().Text = trainingCost + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter((!nectarTroops) ? SOLNOZO.Model.ShopStats.Currency.Beer : SOLNOZO.Model.ShopStats.Currency.Nectar);
				column++;
				// Wraps to a new row after columnCount icons; each row is placed 325 units lower.
				if (column >= columnCount)
				{
					column = 0;
					yPos -= yOffset;
				}
			}
		}
		if (listOfTroops.Count < slotCount)
		{
			// Placeholders follow the same layout but hide the add, info and special buttons and
			// the thumbnail, and show a question mark. They get no troop data or handlers.
			for (int j = listOfTroops.Count; j < slotCount; j++)
			{
				if (column == 0)
				{
					xPos = xOffset * ((slotCount - j <= columnCount) ? (slotCount - j) : columnCount) * -0.5f + xOffset * 0.5f;
				}
				GameObject newObject = UnityEngine.Object.Instantiate(m_troopSelectableListTemplatePrefab) as GameObject;
				UIListItemContainer newItem = newObject.GetComponent<UIListItemContainer>();
				((Component)newItem).transform.parent = iconsHolder.transform;
				((Component)newItem).transform.localPosition = new Vector3(xPos + xOffset * column, yPos, -0.1f);
				listOfTroops.Add(newItem);
				((Component)newItem).gameObject.SetActive(true);
				((Component)newItem).transform.localScale = new Vector3(0.8f, 0.8f, 1f);
				((Component)((Component)newItem).transform.FindChild("ButtonAddTroop")).gameObject.SetActive(false);
				((Component)((Component)newItem).transform.FindChild("InfoButtonContainer")).gameObject.SetActive(false);
				((Component)((Component)newItem).transform.FindChild("SpecialInfoButtonContainer")).gameObject.SetActive(false);
				((Component)((Component)newItem).transform.FindChild("QuestionMark")).gameObject.SetActive(true);
				Transform packedThumb = ((Component)newItem).gameObject.transform.FindChild("BigThumbTroops");
				((Component)packedThumb).gameObject.SetActive(false);
				column++;
				if (column >= columnCount)
				{
					column = 0;
					yPos -= yOffset;
				}
			}
		}
	}

	private void ProcessSpecialTargetIcon(SOLNOZO.Model.TroopStats stats, UIListItemContainer newItem)
	{
		// Every icon gets both special-target buttons hidden, except the wall breaker, which keeps
		// them and is remembered in m_wallBreakerIcon.
		UIButton infoButtonWall = ((Component)newItem.transform.FindChild("SpecialInfoButtonContainer/InfoButton")).GetComponent<UIButton>();
		UIButton infoButtonWallBlack = ((Component)newItem.transform.FindChild("SpecialInfoButtonContainer/InfoButtonBlack")).GetComponent<UIButton>();
		if (stats.GetType() != SOLNOZO.Model.TroopStats.TROOP_TYPE_WALL_BREAKER)
		{
			((Component)infoButtonWall).gameObject.SetActive(false);
			((Component)infoButtonWallBlack).gameObject.SetActive(false);
			return;
		}
		m_wallBreakerIcon = newItem;
		infoButtonWall.Data = stats.GetType();
		infoButtonWall.SetValueChangedDelegate(OnInfoButton);
		infoButtonWallBlack.Data = stats.GetType();
		infoButtonWallBlack.SetValueChangedDelegate(OnInfoButton);
		UpdateWallBreakerIcons(newItem);
	}

	private void UpdateWallBreakerIcons(UIListItemContainer newItem)
	{
		UIButton infoButtonWall = ((Component)newItem.transform.FindChild("SpecialInfoButtonContainer/InfoButton")).GetComponent<UIButton>();
		UIButton infoButtonWallBlack = ((Component)newItem.transform.FindChild("SpecialInfoButtonContainer/InfoButtonBlack")).GetComponent<UIButton>();
		// Looks up upgrade stats and the player's upgrade under key 10, then checks whether the
		// player owns any upgrade of type "TAR".
		Dictionary<int, SOLNOZO.Model.UpgradeStats> troopUpgradeStats = SOLNOZO.Model.WorldStats.GetInstance().GetTroopUpgradeStats(10);
		TroopUpgrade troopUpgrade = GameManager.GetPlayerData().GetTroopUpgrade(10);
		bool hasTargetUpgrade = false;
		foreach (int key in troopUpgradeStats.Keys)
		{
			if (troopUpgradeStats[key].GetUpgradeType() == "TAR" && troopUpgrade != null && troopUpgrade.HasUpgrade(troopUpgradeStats[key].GetID()))
			{
				hasTargetUpgrade = true;
			}
		}
		// With that upgrade owned, the normal button shows when the player's
		// wallBreakerSpecialTarget flag is set and the black one when it is not. Without the
		// upgrade, both buttons stay hidden.
		if (hasTargetUpgrade)
		{
			((Component)infoButtonWall).gameObject.SetActive(true);
			((Component)infoButtonWallBlack).gameObject.SetActive(false);
			if (!GameManager.GetPlayerData().wallBreakerSpecialTarget)
			{
				((Component)infoButtonWall).gameObject.SetActive(false);
				((Component)infoButtonWallBlack).gameObject.SetActive(true);
			}
		}
		else
		{
			((Component)infoButtonWall).gameObject.SetActive(false);
			((Component)infoButtonWallBlack).gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Relies on listOfTroops[i] matching the i-th troop in unlock order, as UpdateTroopsList built
	/// it.
	/// </summary>
	private void UpdateSelectableListStatus()
	{
		List<SOLNOZO.Model.TroopStats> troopStatsPerUnlockOrder = SOLNOZO.Model.WorldStats.GetInstance().GetTroopStatsPerUnlockOrder(m_isNectarTavern);
		List<UIListItemContainer> listOfTroops = (!m_isNectarTavern) ? m_listOfTroops : m_listOfNectarTroops;
		// Template size is read once. Each troop is then checked against the room left if that
		// troop were added.
		int size = m_currentTemplate.GetSize();
		for (int i = 0; i < troopStatsPerUnlockOrder.Count; i++)
		{
			UIListItemContainer current = listOfTroops[i];
			SOLNOZO.Model.TroopStats stats = troopStatsPerUnlockOrder[i];
			SpriteText lockedLabel = ((Component)current.transform.FindChild("Locked")).GetComponent<SpriteText>();
			// Price and the blocked icon are refreshed on every call; colors are changed only on
			// status changes.
			Transform price = current.transform.FindChild("TrainUnit" + i).FindChild("Price");
			((Component)price).GetComponent<SpriteText>().Text = GameManager.GetPlayerData().GetTroopUpgrade(stats.GetType()).GetTrainingCost() + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter((!m_isNectarTavern) ? SOLNOZO.Model.ShopStats.Currency.Beer : SOLNOZO.Model.ShopStats.Currency.Nectar);
			bool isTroopBlocked = m_parentPanel.Restrictions != null && m_parentPanel.Restrictions.IsTroopBlocked(stats.GetType());
			((Component)current.transform.FindChild("LockedIcon")).gameObject.SetActive(isTroopBlocked);
			// The troop at index i needs building level i+1. Example: at level 3, the troop at
			// index 3 shows the upgrade-tavern text with 4.
			if (m_parentPanel.CurrentBuilding.GetLevel() < i + 1)
			{
				if (((ControlBase)current).Data != m_needTownhallStatus)
				{
					((ControlBase)current).Data = m_needTownhallStatus;
					lockedLabel.Text = "{training_upgrade_tavern} " + (i + 1);
					ChangeSelectableItemColors(current, m_lockedColor, i);
				}
			}
			else
			{
				lockedLabel.Text = string.Empty;
				// Example: size 18, troop size 3, capacity 20 gives 21 > 20, so the icon is greyed
				// with m_fullColor.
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
		Transform packedThumb = ((Component)item).transform.FindChild("BigThumbTroops");
		Transform trainButton = ((Component)item).transform.FindChild("TrainUnit" + i);
		Transform price = ((Component)trainButton).transform.FindChild("Price");
		Transform troopFrame = ((Component)item).transform.FindChild("FrameTrainUnit" + i);
		((SpriteRoot)((Component)trainButton).GetComponent<UIActionBtn>()).Color = color;
		((Component)price).GetComponent<SpriteText>().Color = color;
		((SpriteRoot)((Component)packedThumb).GetComponent<PackedSprite>()).Color = color;
		((SpriteRoot)((Component)troopFrame).GetComponent<UIButton>()).Color = color;
	}

	private void UpdateTrainingQueue()
	{
		// Nothing is synced while the queued list is hidden.
		if (((Component)m_queuedList).gameObject.activeSelf)
		{
			List<SOLNOZO.Model.TroopBulk> troops = m_currentTemplate.Troops;
			// Adds or removes list items until their count equals the number of troop entries.
			// Each new item gets remove-on-click and hold-to-remove handlers on its button and
			// frame.
			while (troops.Count > m_queuedList.Count)
			{
				UIListItemContainer newItem = (UIListItemContainer)m_queuedList.CreateItem(m_troopQueuedListTemplatePrefab);
				((AutoSpriteControlBase)((Component)newItem).GetComponent<QueuedTroopItemBehaviour>().ButtonRemoveTroop).SetValueChangedDelegate(RemoveTroopCallback);
				((AutoSpriteControlBase)((Component)newItem).GetComponent<QueuedTroopItemBehaviour>().ButtonRemoveTroop).SetInputDelegate(RemoveButtonMouseInput);
				((AutoSpriteControlBase)((Component)newItem).GetComponent<QueuedTroopItemBehaviour>().Frame).SetValueChangedDelegate(RemoveTroopCallback);
				((AutoSpriteControlBase)((Component)newItem).GetComponent<QueuedTroopItemBehaviour>().Frame).SetInputDelegate(RemoveButtonMouseInput);
			}
			while (troops.Count < m_queuedList.Count)
			{
				// Surplus items are removed from the front; the loop below then rebinds every
				// item, so which item is dropped does not matter.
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
		// A press starts a hold on that troop and restarts the shared timer. Any tap or release
		// ends the hold.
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
			// The queued entry's Data holds the troop type as an int.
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
		// Re-enables scrolling, which a remove hold turns off.
		m_queuedList.touchScroll = true;
	}

	private void AddTroopCallback(IUIObject obj)
	{
		// After a hold has added a troop, the click that follows is swallowed once.
		if (m_ignoreOneBuyClick)
		{
			m_ignoreOneBuyClick = false;
		}
		else
		{
			SOLNOZO.Model.TroopStats tempStats = (SOLNOZO.Model.TroopStats)obj.Data;
			// The troop is fetched again by type from WorldStats instead of using the button's
			// stored object.
			SOLNOZO.Model.TroopStats stats = SOLNOZO.Model.WorldStats.GetInstance().GetTroopStats(tempStats.GetType());
			AddToTemplate(stats);
		}
	}

	private void AddToTemplate(SOLNOZO.Model.TroopStats stats)
	{
		bool added = false;
		// Refuses to add when the troop would exceed capacity, or when the building's level is
		// below the troop's unlock order. Error notices are suppressed during the tutorial.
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
			added = true;
		}
		if (!added)
		{
			// A failed add ends any hold, so Update stops retrying every frame.
			ClearHoldMouseInfo();
		}
		UpdateCurrencyLeftLabel();
	}

	private void OnInfoButton(IUIObject obj)
	{
		if (!GameManager.GetPlayerData().IsInTutorial())
		{
			// Closes the panel without resetting it, then opens the troop info popup for the type
			// stored in the button's Data. This does nothing during the tutorial.
			m_parentPanel.CloseWithoutResetting();
			GameObject popup = GenericPopupBehaviour.GetPopup("Troop Info Panel");
			TroopInfoPopupBehaviour troopInfo = popup.GetComponent<TroopInfoPopupBehaviour>();
			troopInfo.Display((int)obj.Data);
		}
	}

	private void RemoveTroopHolding(int troopType)
	{
		bool inTemplate = false;
		// Ends the remove hold once no entry of that type is left in the template.
		foreach (SOLNOZO.Model.TroopBulk troop in m_currentTemplate.Troops)
		{
			if (troop.Troop == troopType)
			{
				inTemplate = true;
			}
		}
		if (!inTemplate)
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
			// The button's data holds the troop type.
			int troopType = (int)((AutoSpriteControlBase)(UIButton)obj).data;
			RemoveTroop(troopType);
		}
	}

	private void ActivateGlobalTimeAndPrice()
	{
		UpdateCurrencyLeftLabel();
		SOLNOZO.Model.Building currentBuilding = m_parentPanel.CurrentBuilding;
		// Example: a template named Raid holding 12 of 20 gives the title "Raid (12/20)" and shows
		// 8 spots left.
		m_parentPanel.Title.Text = m_currentTemplate.Name + " (" + m_currentTemplate.GetSize() + "/" + currentBuilding.GetCapacity() + ")";
		m_boatSpaceLabel.SetText("{tavern_template_spotsleft}", "$qt", (currentBuilding.GetCapacity() - m_currentTemplate.GetSize()).ToString(), false);
		// The hint label is shown only while the queue is empty.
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
		// Cancels a remove hold if the list has scrolled more than 0.025 since the press, so
		// dragging the list does not remove troops.
		if (m_removeTroopIdMouseOver != -1 && Mathf.Abs(m_xListPos - m_queuedList.ScrollPosition) > 0.025f)
		{
			m_removeTroopIdMouseOver = -1;
		}
		if (m_troopMouseOver != null)
		{
			m_timerToBuyTroops += Time.deltaTime;
			// The first repeat fires after 0.5 s held; resetting to 0.4 then repeats the add every
			// 0.1 s.
			if (m_timerToBuyTroops >= 0.5f)
			{
				m_ignoreOneBuyClick = true;
				AddToTemplate(m_troopMouseOver);
				// AddToTemplate may call ClearHoldMouseInfo on failure, which stops further
				// repeats.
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
				// Remove repeats every 0.05 s after the first half second, and scrolling is locked
				// until ClearHoldMouseInfo.
				m_timerToBuyTroops = 0.45f;
				m_queuedList.touchScroll = false;
			}
		}
	}
}
