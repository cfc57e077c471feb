/*
 * Shows battle restrictions in a popup with two views that the mode buttons toggle between. The
 * army view is built from the player's own troops and heroes. The all-restrictions view lays out
 * grids of the troop, hero and special attack stats from WorldStats. Display stores the
 * restrictions and fight callback, resets to the army view, builds both views and subscribes to
 * the troop-trained event, which rebuilds the army view. Item components are kept in lists beside
 * their objects so later calls can reuse them and only re-run Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SOLNOZO.Model;


///Top down view to setup and use your army.
///You can toggle between army variant or all restrictions variant.
public class BattleRestrictionsPanel : GenericPopupBehaviour
{
	[SerializeField] private GameObject m_armyVariant;
	[SerializeField] private GameObject m_allVariant;
	[SerializeField] private UIButton m_attackButton;
	[SerializeField] private UIButton m_allRestrictionsButton;
	[SerializeField] private UIButton m_armyRestrictionsButton;
	[SerializeField] private UIButton m_trainButton;
	
	/// <summary>
	/// 0 shows the army view and 1 shows the all-restrictions view.
	/// </summary>
	private int currentMode = 0;

	[SerializeField] private SpriteText m_title;

	[SerializeField] private UIScrollList m_troopsList;
	[SerializeField] private UIScrollList m_heroList;

	[SerializeField] private GameObject m_beerTroopsHolder;
	[SerializeField] private GameObject m_nectarTroopsHolder;
	[SerializeField] private GameObject m_miniHeroHolder;
	[SerializeField] private GameObject m_miniSpecialAttacksHolder;
	
	[SerializeField] private GameObject m_troopItemPrefab;
	[SerializeField] private GameObject m_heroItemPrefab;

	[SerializeField] private GameObject m_miniTroopItemPrefab;
	[SerializeField] private GameObject m_miniHeroItemPrefab;
	[SerializeField] private GameObject m_miniAttackItemPrefab;

	private List<TroopRestrictionItem> m_troopRestrictionItems = new List<TroopRestrictionItem>();
	private List<HeroRestrictionItem> m_heroRestrictionItems = new List<HeroRestrictionItem>();

	private List<MiniTroopRestrictionItem> m_miniBeerTroopRestrictionItems = new List<MiniTroopRestrictionItem>();
	private List<MiniTroopRestrictionItem> m_miniNectarTroopRestrictionItems = new List<MiniTroopRestrictionItem>();
	private List<MiniHeroRestrictionItem> m_miniHeroRestrictionItems = new List<MiniHeroRestrictionItem>();
	private List<MiniSpecialAttackRestrictionItem> m_miniSpecialAttackRestrictionItems = new List<MiniSpecialAttackRestrictionItem>();

	private BattleRestrictions m_restrictions;

	private Action m_fightEvent;

	private void Start()
	{
		CloseButton.GetComponent<UIButton>().SetValueChangedDelegate(OnClose);
		// Both mode buttons share ChangeMode, so either one toggles the view rather than picking a
		// fixed one.
		m_allRestrictionsButton.SetValueChangedDelegate(ChangeMode);
		m_armyRestrictionsButton.SetValueChangedDelegate(ChangeMode);
		m_attackButton.SetValueChangedDelegate(OnFight);
		m_trainButton.SetValueChangedDelegate(OnTraining);

		base.Start();
	}

	public void Display(BattleRestrictions restrictions, Action fightDelegate, bool showAttack = true)
	{
		m_fightEvent = fightDelegate;

		// Each showing starts on the army view, whatever mode was left from before.
		currentMode = 0;
		UpdateAfterChangeMode();

		panel.AddTempTransitionDelegate(PanelTransitionEnd);

		// Must be set before the two builds below, since every item's Init reads it.
		m_restrictions = restrictions;

		m_attackButton.gameObject.SetActive(showAttack);

		InitArmyVariant();
		InitItems();

		Display();

		//Register training event
		GameManager.GetPlayerData().TroopTrainedEvent += TroopTrainedEvent;
	}

	private void OnDisable()
	{
		// Undoes the subscription made in Display. Removing a handler that is not attached leaves
		// the event unchanged, so both this and OnDestroy can run it.
		if (GameManager.GetPlayerData() != null)
		{
			GameManager.GetPlayerData().TroopTrainedEvent -= TroopTrainedEvent;
		}
	}

	private void OnDestroy()
	{
		if(GameManager.GetPlayerData() != null)
		{
			GameManager.GetPlayerData().TroopTrainedEvent -= TroopTrainedEvent;
		}
	}

	private void TroopTrainedEvent(SOLNOZO.Model.Building trainingCamp, SOLNOZO.Model.Building finalContainer, Troop troop)
	{
		InitArmyVariant();
	}

	/// <summary>
	/// Adds mini troop items until there is one per troop stat and never removes any. With
	/// maxInLinecount 5 and 170 spacing, center is 170 × (−2.5 + 0.5) = −340, so a row holds x =
	/// −340, −170, 0, 170, 340. The sixth item (Count 5) wraps by modulo and integer division to x
	/// = −340, y = −170.
	/// </summary>
	private void FillTroopList(int maxInLinecount, List<TroopStats> allTroopsToUnlock, List<MiniTroopRestrictionItem> troopList, GameObject holder)
	{
		float offset = 170f;
		float center = offset * (-((float)maxInLinecount) / 2f + 0.5f);

		while (troopList.Count < allTroopsToUnlock.Count)
		{
			GameObject item = Instantiate(m_miniTroopItemPrefab) as GameObject;
			item.transform.parent = holder.transform;
			item.transform.localScale = Vector3.one;
			item.transform.localPosition = new Vector3(center + offset * (troopList.Count % maxInLinecount), -offset * (troopList.Count / maxInLinecount), -0.1f);

			troopList.Add(item.GetComponent<MiniTroopRestrictionItem>());
		}
	}

	/// <summary>
	/// Resizes the troop and hero scroll lists to match the player's data by removing or adding
	/// items at the end. It then re-inits every item so counts and locks are current.
	/// </summary>
	private void InitArmyVariant()
	{
		// Create the troop item list
		Dictionary<int, int> troopsPerType = GameManager.GetPlayerData().GetTroopsCountPerType();

		// Remove excedent items
		while (m_troopsList.Count > troopsPerType.Count)
		{
			// Trimmed together with the scroll list so index i in both refers to the same item.
			m_troopsList.RemoveItem(m_troopsList.Count - 1, true);
			m_troopRestrictionItems.RemoveAt(m_troopRestrictionItems.Count - 1);
		}

		// Add more if needed
		while (m_troopsList.Count < troopsPerType.Count)
		{
			GameObject item = Instantiate(m_troopItemPrefab) as GameObject;
			m_troopsList.AddItem(item);
			m_troopRestrictionItems.Add(item.GetComponent<TroopRestrictionItem>());
			item.SetActive(true);
		}

		// Item i shows the i-th key in the dictionary's enumeration order.
		List<int> troopIds = new List<int>(troopsPerType.Keys);
		for (int i=0; i<troopIds.Count; ++i)
		{
			m_troopRestrictionItems[i].Init(troopIds[i], m_restrictions);
		}


		// Create the hero item list
		while (m_heroList.Count > GameManager.GetPlayerData().GetTotalHeroesCountThatCanFight())
		{
			m_heroList.RemoveItem(m_heroList.Count - 1, true);
			m_heroRestrictionItems.RemoveAt(m_heroRestrictionItems.Count - 1);
		}

		// Add more if needed
		while (m_heroList.Count < GameManager.GetPlayerData().GetTotalHeroesCountThatCanFight())
		{
			GameObject item = Instantiate(m_heroItemPrefab) as GameObject;
			m_heroList.AddItem(item);
			m_heroRestrictionItems.Add(item.GetComponent<HeroRestrictionItem>());
		}

		// Update components
		List<Hero> playerHeroes = GameManager.GetPlayerData().heroes;
		// Advances only for heroes passing IsOnThrone(false), so those heroes fill the slots in
		// order. Their number must not exceed the item count made from
		// GetTotalHeroesCountThatCanFight.
		int heroItemIndex = 0;
		for (int i = 0; i < playerHeroes.Count; ++i)
		{
			if (playerHeroes[i].IsOnThrone(false))
			{
				m_heroRestrictionItems[heroItemIndex].Init(playerHeroes[i], m_restrictions);
				heroItemIndex++;
			}
		}
	}

	/// <summary>
	/// Builds the all-restrictions grids: troops in rows of 5 and 3, heroes in rows of 4 at 150
	/// spacing, and special attacks in rows of 6 at 130 spacing (center 130 × (−3 + 0.5) = −325).
	/// Creation only ever adds items, so the Init loops can index each list by stats position, and
	/// reused items still pick up the new restrictions.
	/// </summary>
	private void InitItems()
	{
		FillTroopList(5, WorldStats.GetInstance().GetTroopStatsPerUnlockOrder(false), m_miniBeerTroopRestrictionItems, m_beerTroopsHolder);
		FillTroopList(3, WorldStats.GetInstance().GetTroopStatsPerUnlockOrder(true), m_miniNectarTroopRestrictionItems, m_nectarTroopsHolder);

		// HEROES
		List<HeroStats> heroes = WorldStats.GetInstance().GetHeroStats();
		float offset = 150f;
		const int maxInLine = 4;
		float center = offset * (-((float)maxInLine) / 2f + 0.5f);
		while (m_miniHeroRestrictionItems.Count < heroes.Count)
		{
			GameObject item = Instantiate(m_miniHeroItemPrefab) as GameObject;
			item.transform.parent = m_miniHeroHolder.transform;
			item.transform.localScale = Vector3.one;
			item.transform.localPosition = new Vector3(center + offset * (m_miniHeroRestrictionItems.Count % maxInLine), -offset * (m_miniHeroRestrictionItems.Count / maxInLine), -0.1f);

			m_miniHeroRestrictionItems.Add(item.GetComponent<MiniHeroRestrictionItem>());
		}

		// TROOPS
		List<TroopStats> troops = WorldStats.GetInstance().GetTroopStatsPerUnlockOrder(false);
		for (int i = 0; i < troops.Count; ++i)
		{
			m_miniBeerTroopRestrictionItems[i].Init(troops[i].GetType(), m_restrictions);
		}
		troops = WorldStats.GetInstance().GetTroopStatsPerUnlockOrder(true);
		for (int i = 0; i < troops.Count; ++i)
		{
			m_miniNectarTroopRestrictionItems[i].Init(troops[i].GetType(), m_restrictions);
		}

		// SPECIAL ATTACKS
		List<SpecialAttackStats> attacks = WorldStats.GetInstance().GetSpecialAttackStats();
		offset = 130f;
		const int maxInLine2 = 6;
		center = offset * (-((float)maxInLine2) / 2f + 0.5f);
		while (m_miniSpecialAttackRestrictionItems.Count < attacks.Count)
		{
			GameObject item = Instantiate(m_miniAttackItemPrefab) as GameObject;
			item.transform.parent = m_miniSpecialAttacksHolder.transform;
			item.transform.localScale = Vector3.one;
			item.transform.localPosition = new Vector3(center + offset * (m_miniSpecialAttackRestrictionItems.Count % maxInLine2), -offset * (m_miniSpecialAttackRestrictionItems.Count / maxInLine2), -0.1f);

			m_miniSpecialAttackRestrictionItems.Add(item.GetComponent<MiniSpecialAttackRestrictionItem>());
		}

		// INIT THE REST
		for (int i = 0; i < heroes.Count; ++i)
		{
			m_miniHeroRestrictionItems[i].Init(heroes[i], m_restrictions);
		}
		for (int i = 0; i < attacks.Count; ++i)
		{
			m_miniSpecialAttackRestrictionItems[i].Init((int)attacks[i].AttackId, m_restrictions);
		}
	}

	public void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
	{
		// Registered in Display to run when the panel transition ends.
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), m_troopsList);
	}

	private void OnClose(IUIObject obj)
	{
		CloseWithoutFading();
	}
	
	private void OnFight(IUIObject obj)
	{
		CloseWithoutFading();
		
		// Closes first, so a null callback leaves just the close.
		if (m_fightEvent != null)
		{
			m_fightEvent();
		}
	}
	
	private void OnTraining(IUIObject obj)
	{
		CloseWithoutFading();
		
		// Closes the guild popup too, then opens the beer tavern display with the current
		// restrictions.
		GameObject guildPanel = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Panel");
		guildPanel.GetComponent<GuildPanelPopupBehaviour>().CloseWithoutFading();

		ImportantGameObjectHolder.editUIManager.DisplayAvailableBeerTavern(m_restrictions);
	}

	private void ChangeMode(IUIObject obj)
	{
		// Toggles 0 → 1 → 0, since (1 + 1) % 2 = 0.
		currentMode = (currentMode + 1) % 2;
		UpdateAfterChangeMode();
	}

	private void UpdateAfterChangeMode()
	{
		m_title.Text = currentMode != 0 ? "{restriction_all_restrictions}" : "{restriction_army_restrictions}";

		// currentMode is only ever 0 or 1, so exactly one variant is active.
		m_armyVariant.SetActive(currentMode == 0);
		m_allVariant.SetActive(currentMode == 1);
	}
}
