/*
 * Drives the guild quest map panel in three modes: the guild's current quest (Load), a past quest
 * in chronicle mode (LoadForChronicle), or a read-only preview (LoadForPreview). Each load resets
 * the widgets through Init and then sends quest requests that report to
 * OnGuildQuestRequestComplete, which branches on the request's method string to build the map,
 * store progress, locks or attack records, or launch a battle or visit scene. Picking an island
 * sets m_currentNode, and RedrawGui switches between island details and the quest summary.
 * Progress and lock changes reach RedrawGui and OnLocksUpdate through callbacks added on the
 * progress object and removed in OnDisable. Update ticks the daily reset timer each second and,
 * every 30 seconds, retries popups and polls map locks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DalviVan.SecureTypes;
using SOLNOZO.Model;
using UnityEngine;

internal class ActiveQuestVariant : GuildQuestVariant
{
	[SerializeField]
	private GuildQuestPage m_questPage;

	[SerializeField]
	private GameObject m_loading;

	private Guild m_guild;

	private GuildQuestProgress m_questProgress;

	private GuildQuest m_questData;

	[SerializeField]
	private GuildQuestMapBehavior m_mapBehaviour;

	[SerializeField]
	private UIDraggableContent m_mapView;

	[SerializeField]
	private SpriteText m_attacksLabel;

	[SerializeField]
	private SpriteText m_attacksTimer;

	[SerializeField]
	private SpriteText m_experienceTitle;

	[SerializeField]
	private SpriteText m_experienceLabel;

	[SerializeField]
	private SpriteText m_nameLabel;

	[SerializeField]
	private SpriteText m_subtitleLabel;

	[SerializeField]
	private SpriteText m_questDifficultyLabel;

	[SerializeField]
	private GameObject m_islands;

	[SerializeField]
	private SpriteText m_islandsLabel;

	[SerializeField]
	private GameObject m_villageButtons;

	[SerializeField]
	private UIButton m_visitButton;

	[SerializeField]
	private UIButton m_attackButton;

	[SerializeField]
	private UIButton m_restrictionsButton;

	[SerializeField]
	private GameObject m_villageDetails;

	[SerializeField]
	private SpriteText m_damageLabel;

	[SerializeField]
	private GameObject[] m_stars;

	[SerializeField]
	private GameObject[] m_unlockedDirecions;

	[SerializeField]
	private GameObject[] m_lockedDirections;

	[SerializeField]
	private SpriteText m_bonusLabel;

	[SerializeField]
	private UIButton m_otherQuestsButton;

	[SerializeField]
	private UIButton m_browseQuestsButton;

	[SerializeField]
	private UIButton m_refillAttacksButton;

	[SerializeField]
	private GameObject m_noActiveExpeditionsVariant;

	[SerializeField]
	private GameObject m_buttonsAndInfoHolder;

	[SerializeField]
	private SpriteText m_inactiveQuestLabel;

	[SerializeField]
	private UIButton m_chroniclesButton;

	[SerializeField]
	private GuildPanelPopupBehaviour m_guildPanel;

	[SerializeField]
	private GameObject m_attacksPanel;

	[SerializeField]
	private GameObject m_attackItems;

	[SerializeField]
	private UIScrollList m_attacksList;

	[SerializeField]
	private GameObject m_noAttacks;

	[SerializeField]
	private UIButton m_zoomInButton;

	[SerializeField]
	private UIButton m_zoomOutButton;

	/// <summary>
	/// Selected island; null means the panel shows the whole-quest summary instead of island
	/// details.
	/// </summary>
	private GuildQuestMap.Node m_currentNode;

	private bool m_isChronicleMode;

	/// <summary>
	/// Attack records per node id, filled only by the "ggqal" response, which is requested on the
	/// chronicle path.
	/// </summary>
	private Dictionary<int, List<GuildQuestAttack>> m_attacksDictionary;

	/// <summary>
	/// Next time in milliseconds for the 30-second popup and lock poll in Update.
	/// </summary>
	private long nextUpdateTimestamp;

	/// <summary>
	/// Next time in milliseconds for the once-per-second timer refresh in Update.
	/// </summary>
	private long nextTimerUpdateTimestamp;

	/// <summary>
	/// True only after Load; chronicle and preview set it false, which keeps the attack button
	/// disabled.
	/// </summary>
	private bool m_isCurrentQuestMode = true;

	/// <summary>
	/// Item components kept in the same order as the rows of m_attacksList, so both lists are
	/// trimmed and grown together.
	/// </summary>
	private List<GuildQuestAttackItems> m_attacksItems = new List<GuildQuestAttackItems>();

	/// <summary>
	/// Ensures only one result popup is shown at a time; OnPopupClose clears it and shows the next
	/// one.
	/// </summary>
	private bool m_popupIsOpen;

	private Color m_red = new Color32(218, 0, 0, byte.MaxValue);

	private Color m_green = new Color32(134, 162, 0, byte.MaxValue);

	/// <summary>
	/// Island selection is refused until this is true; it turns true on the first lock update, or
	/// at once in chronicle and preview, which fetch no locks.
	/// </summary>
	private bool m_locksLoaded;

	public void Start()
	{
		// Both quest-list buttons share OnOtherQuestsClicked, which chooses the target list from
		// the mode.
		m_attackButton.SetValueChangedDelegate(OnAttackClicked);
		m_visitButton.SetValueChangedDelegate(OnVisitClicked);
		m_otherQuestsButton.SetValueChangedDelegate(OnOtherQuestsClicked);
		m_browseQuestsButton.SetValueChangedDelegate(OnOtherQuestsClicked);
		m_chroniclesButton.SetValueChangedDelegate(OnChroniclesButton);
		m_refillAttacksButton.SetValueChangedDelegate(OnAttacksRefill);
		m_restrictionsButton.SetValueChangedDelegate(OnRestrictionsClicked);
		m_zoomInButton.SetValueChangedDelegate(OnZoomInClicked);
		m_zoomOutButton.SetValueChangedDelegate(OnZoomOutClicked);
	}

	public override void Load(Guild guild, GuildQuestProgress progress)
	{
		m_locksLoaded = false;
		m_isCurrentQuestMode = true;
		m_isChronicleMode = false;
		m_guild = guild;
		m_questProgress = progress;
		// The no-active-expedition view appears when there is no progress or the quest is
		// finished.
		m_noActiveExpeditionsVariant.SetActive(m_questProgress == null || m_questProgress.IsQuestFinished());
		m_mapBehaviour.gameObject.SetActive(m_questProgress != null);
		if (m_questProgress != null)
		{
			// The name stays blank until the "ggqd" response fills it through FillData.
			GameManager.Instance.GetNetworkManager().GetGuildQuestsData(m_questProgress.m_questId, OnGuildQuestRequestComplete);
			m_nameLabel.Text = string.Empty;
		}
		else
		{
			m_nameLabel.Text = "{guild_page_quest_no_active_quest}";
		}
		// Init hides the map again; it becomes visible only when the quest data response arrives.
		Init();
		m_otherQuestsButton.Text = "{guild_page_quest_other_quests}";
	}

	private void Init()
	{
		// The label key is built from the state enum's name, so each progress state needs a
		// matching key.
		m_inactiveQuestLabel.Text = ((m_questProgress != null) ? ("{guild_page_quest_" + m_questProgress.m_state.ToString() + "_quest}") : "{guild_page_quest_browse_quests}");
		// The loading view stays up whenever data is expected; it is hidden by the "ggqd" branch
		// or by the first OnLocksUpdate.
		m_loading.SetActive(m_questProgress != null || !m_isCurrentQuestMode);
		m_otherQuestsButton.gameObject.SetActive(m_questProgress != null || !m_isCurrentQuestMode);
		m_buttonsAndInfoHolder.SetActive(m_questProgress != null || !m_isCurrentQuestMode);
		m_mapBehaviour.gameObject.SetActive(value: false);
		RedrawAttacksLabel();
		m_experienceLabel.Text = "-";
		m_subtitleLabel.Text = string.Empty;
		m_islands.SetActive(value: true);
		m_islandsLabel.Text = "-/-";
		m_villageButtons.SetActive(value: false);
		m_villageDetails.SetActive(value: false);
		AdjustListCamera();
		m_attacksPanel.SetActive(value: false);
		TryToShowPopups();
	}

	private void RedrawAttacksLabel()
	{
		// Remaining attacks is the daily maximum minus attacks used, e.g. max 5 with 2 used gives
		// "3/5". Refill is enabled and drawn white only once at least one attack is used.
		int guildQuestMaxAttacksPerDay = WorldStats.GetInstance().GetUncategorizedStats().GuildQuestMaxAttacksPerDay;
		m_attacksLabel.Text = (guildQuestMaxAttacksPerDay - GameManager.GetPlayerData().GuildQuestAttacksCounter) + "/" + guildQuestMaxAttacksPerDay;
		m_refillAttacksButton.controlIsEnabled = GameManager.GetPlayerData().GuildQuestAttacksCounter != 0;
		m_refillAttacksButton.Color = ((!m_refillAttacksButton.controlIsEnabled) ? Color.gray : Color.white);
	}

	/// <summary>
	/// Chronicle mode requests the progress first; the "ggqp" response then requests the quest data
	/// and the attack list.
	/// </summary>
	public void LoadForChronicle(int questId)
	{
		m_locksLoaded = true;
		m_nameLabel.Text = string.Empty;
		m_isCurrentQuestMode = false;
		m_isChronicleMode = true;
		m_questProgress = null;
		m_noActiveExpeditionsVariant.SetActive(value: false);
		Init();
		GameManager.Instance.GetNetworkManager().GetGuildQuestsProgress(questId, m_questProgress, OnGuildQuestRequestComplete);
		m_otherQuestsButton.Text = "{atack_ui_return_home_line1}";
	}

	/// <summary>
	/// Preview fetches only the quest data, so FillData takes its no-progress branch and shows zero
	/// counts.
	/// </summary>
	public void LoadForPreview(int questId)
	{
		m_locksLoaded = true;
		m_nameLabel.Text = string.Empty;
		m_isCurrentQuestMode = false;
		m_isChronicleMode = false;
		m_questProgress = null;
		m_noActiveExpeditionsVariant.SetActive(value: false);
		Init();
		GameManager.Instance.GetNetworkManager().GetGuildQuestsData(questId, OnGuildQuestRequestComplete);
		m_otherQuestsButton.Text = "{atack_ui_return_home_line1}";
	}

	public void AdjustListCamera()
	{
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List2), m_mapView);
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), m_attacksList);
	}

	private void FillData()
	{
		if (m_isChronicleMode)
		{
			m_attacksPanel.SetActive(value: false);
		}
		m_villageButtons.SetActive(value: false);
		if (m_questProgress != null)
		{
			// Experience depends on the chosen difficulty; without progress it uses difficulty 0.
			m_experienceLabel.Text = m_questData.GetExperienceForQuest(m_questProgress.m_difficulty).ToString();
			// Shows CountIslands with true over CountIslands with false, e.g. "3/10"; the preview
			// branch shows "0/" plus the total.
			m_islandsLabel.Text = m_questData.m_map.CountIslands(m_questProgress, true) + "/" + m_questData.m_map.CountIslands(m_questProgress, false);
		}
		else
		{
			m_experienceLabel.Text = m_questData.GetExperienceForQuest(0).ToString();
			m_islandsLabel.Text = "0/" + m_questData.m_map.CountIslands(null, false);
		}
		m_nameLabel.Text = m_questData.m_name;
		// Non-current modes get a prefix, e.g. a preview of a level 12 quest reads "{preview} -
		// {level} 12 {guild_quest_category_X}".
		m_subtitleLabel.Text = ((!m_isCurrentQuestMode) ? (m_isChronicleMode ? "{guild_page_quest_chronicles}  - " : "{preview} - ") : string.Empty) + "{level} " + m_questData.m_minLvl + " {guild_quest_category_" + m_questData.m_category + "}";
		m_questDifficultyLabel.Text = ((m_questProgress != null) ? m_questProgress.m_difficulty.ToString() : string.Empty);
	}

	/// <summary>
	/// Requires m_currentNode to be set. Existing rows are reused: with 5 rows and 3 attacks on the
	/// node, two rows are removed from the end, then the remaining three are re-initialised.
	/// </summary>
	private void FillAttacksPanel()
	{
		m_attacksPanel.SetActive(m_isChronicleMode);
		bool hasAttacks = m_attacksDictionary != null && m_attacksDictionary.ContainsKey(m_currentNode.m_id);
		m_attacksList.gameObject.SetActive(hasAttacks);
		m_noAttacks.SetActive(!hasAttacks);
		if (!hasAttacks)
		{
			return;
		}
		while (m_attacksItems.Count > m_attacksDictionary[m_currentNode.m_id].Count)
		{
			m_attacksList.RemoveItem(m_attacksList.Count - 1);
			m_attacksItems.RemoveAt(m_attacksItems.Count - 1);
		}
		while (m_attacksItems.Count < m_attacksDictionary[m_currentNode.m_id].Count)
		{
			// New rows are clones of the m_attackItems template.
			GameObject attackItem = UnityEngine.Object.Instantiate(m_attackItems) as GameObject;
			m_attacksList.AddItem(attackItem);
			m_attacksItems.Add(attackItem.GetComponent<GuildQuestAttackItems>());
		}
		for (int i = 0; i < m_attacksDictionary[m_currentNode.m_id].Count; i++)
		{
			m_attacksItems[i].Init(m_attacksDictionary[m_currentNode.m_id][i]);
		}
	}

	private void OnGuildQuestRequestComplete(GuildQuestRequest req)
	{
		if (req.Result == Request.ResultType.Success)
		{
			if (req.Method == "ggqd")
			{
				m_questData = req.m_guildQuest;
				// The map is drawn for an unfinished current quest or for any chronicle or
				// preview.
				if ((m_questProgress != null && !m_questProgress.IsQuestFinished()) || !m_isCurrentQuestMode)
				{
					m_mapBehaviour.gameObject.SetActive(value: true);
					m_mapBehaviour.Init(m_questData, m_questProgress, m_mapView, OnIslandClicked, OnClickOnMap);
				}
				// Lock polling and progress callbacks apply only to an unfinished current quest;
				// OnDisable removes these same callbacks.
				if (m_questProgress != null && !m_questProgress.IsQuestFinished())
				{
					GetMapLocks();
					m_questProgress.AddMapsProgressChangeCallback(RedrawGui);
					m_questProgress.AddMapsLocksChangeCallback(OnLocksUpdate);
				}
				FillData();
				TryToShowPopups();
				// In chronicle and preview locks count as loaded already, so the loading view can
				// close here; otherwise OnLocksUpdate closes it.
				if (m_locksLoaded)
				{
					m_loading.SetActive(value: false);
				}
			}
			else if (req.Method == "ggqm")
			{
				// The battle context takes its directions, boosts, restrictions and defender name
				// from the selected island, so m_currentNode must still be set when this response
				// arrives.
				req.m_BattleContext.availableDirections = m_currentNode.GetListOfAvaliableDirections(m_questProgress);
				req.m_BattleContext.guildQuestBuildingDamageMultipiler = (SecureFloat)m_questData.GetVillageDamageBoost(m_currentNode.m_id, m_questProgress);
				req.m_BattleContext.guildQuestBuildingHPMultipiler = (SecureFloat)m_questData.GetVillageHPBoost(m_currentNode.m_id, m_questProgress);
				req.m_BattleContext.battleRestrictions = m_currentNode.m_battleRestriction;
				req.m_BattleContext.Defender.pseudo = m_questData.m_name;
				m_mapBehaviour.gameObject.SetActive(value: false);
				m_guildPanel.Close();
				GameManager.Instance.LoadAttackModeSceneForGuildQuest(req);
			}
			else if (req.Method == "ggqmv")
			{
				// Visits copy only directions and the defender name, with no boosts or
				// restrictions.
				req.m_BattleContext.availableDirections = m_currentNode.GetListOfAvaliableDirections(m_questProgress);
				req.m_BattleContext.Defender.pseudo = m_questData.m_name;
				m_mapBehaviour.gameObject.SetActive(value: false);
				m_guildPanel.Close();
				GameManager.Instance.LoadAttackModeSceneForVisitWithDelay(req);
			}
			else if (req.Method == "ggqmll")
			{
				m_questProgress.UpdateMapLocks(req.mapLocksString);
			}
			else if (req.Method == "ggqp")
			{
				// The stored progress is then used to fetch the quest data and the attack list for
				// this progress id.
				m_questProgress = req.m_questProgress;
				GameManager.Instance.GetNetworkManager().GetGuildQuestsData(m_questProgress.m_questId, OnGuildQuestRequestComplete);
				GameManager.Instance.GetNetworkManager().GetGuildQuestsAttacks(m_questProgress.m_id, OnGuildQuestRequestComplete);
			}
			else if (req.Method == "ggqal")
			{
				// Stored only; the attacks panel shows them the next time RedrawGui runs for an
				// island.
				m_attacksDictionary = req.m_attacksDictionary;
			}
		}
		else if (req.Method == "ggqm")
		{
			// Only a failed map request produces feedback; other failed requests are ignored.
			MapIsLockedNotification();
		}
	}

	/// <summary>
	/// Needs both m_questProgress and m_questData, and asks only for the maps that are attackable
	/// under the current progress.
	/// </summary>
	private void GetMapLocks()
	{
		GameManager.Instance.GetNetworkManager().GetGuildQuestMapsLocks(m_questProgress.m_id, m_questData.m_map.GetListOfAttackableMapIds(m_questProgress), OnGuildQuestRequestComplete);
	}

	private void OnLocksUpdate()
	{
		if (!m_locksLoaded)
		{
			m_locksLoaded = true;
			m_loading.SetActive(value: false);
		}
		if (m_currentNode != null)
		{
			// Attacking needs the current quest mode, an unlocked map and an attackable node;
			// otherwise the restrictions button appears so any restrictions can still be read.
			bool canAttack = m_questProgress != null && !m_questProgress.IsMapLocked(m_currentNode.m_id) && m_currentNode.CanAttack(m_questProgress) && m_isCurrentQuestMode;
			m_attackButton.gameObject.SetActive(canAttack);
			m_restrictionsButton.gameObject.SetActive(!canAttack && m_currentNode.m_battleRestriction != null);
			// Restricted islands get a red attack button, unrestricted ones green.
			m_attackButton.SetColor((m_currentNode.m_battleRestriction != null) ? m_red : m_green);
		}
		m_mapBehaviour.OnUpdateMapLocks(m_questProgress);
	}

	/// <summary>
	/// With an island selected this draws its details; with none it falls back to the FillData
	/// summary.
	/// </summary>
	private void RedrawGui()
	{
		m_mapBehaviour.OnUpdateMapVisuals(m_questProgress);
		m_experienceTitle.Text = ((m_currentNode != null) ? "{guild_page_quest_island_exp_reward_title}" : "{guild_page_quest_exp_reward_title}");
		m_islands.SetActive(m_currentNode == null);
		m_villageDetails.SetActive(m_currentNode != null);
		if (m_currentNode != null)
		{
			m_mapBehaviour.SelectIsland(m_currentNode.m_id, true, m_isChronicleMode);
			// An island is in play while it is alive and the quest is not finished.
			bool islandInPlay = m_currentNode.IsAlive(m_questProgress) && !m_questData.IsQuestFinished(m_questProgress);
			// Preview keeps the village buttons visible so the visit button still works on dead or
			// finished islands.
			m_villageButtons.SetActive(islandInPlay || (!m_isCurrentQuestMode && !m_isChronicleMode));
			m_attackButton.controlIsEnabled = islandInPlay && m_isCurrentQuestMode;
			m_visitButton.controlIsEnabled = islandInPlay || (!m_isCurrentQuestMode && !m_isChronicleMode);
			m_experienceLabel.Text = m_currentNode.m_experience.ToString();
			if (m_questProgress != null && m_questProgress.m_mapsProgresses.ContainsKey(m_currentNode.m_id))
			{
				GuildQuestProgress.MapProgress mapProgress = m_questProgress.m_mapsProgresses[m_currentNode.m_id];
				m_damageLabel.Text = mapProgress.m_percentage + "%";
				// Stars light up to the earned count, e.g. 2 stars earned lights indices 0 and 1.
				for (int i = 0; i < m_stars.Length; i++)
				{
					m_stars[i].SetActive(mapProgress.m_stars > i);
				}
			}
			else
			{
				m_damageLabel.Text = "0%";
				for (int j = 0; j < m_stars.Length; j++)
				{
					m_stars[j].SetActive(value: false);
				}
			}
			bool[] listOfAvaliableDirections = m_currentNode.GetListOfAvaliableDirections(m_questProgress);
			// The direction object arrays must be at least as long as the array returned for the
			// node.
			for (int k = 0; k < listOfAvaliableDirections.Length; k++)
			{
				m_unlockedDirecions[k].SetActive(listOfAvaliableDirections[k]);
				m_lockedDirections[k].SetActive(!listOfAvaliableDirections[k]);
			}
			// Boost factors are shown as percentages, e.g. 0.25 becomes "25%".
			m_bonusLabel.Text = "{HP}: " + (m_questData.GetVillageHPBoost(m_currentNode, m_questProgress) * 100f) + "%\n{DAM}: " + (m_questData.GetVillageDamageBoost(m_currentNode, m_questProgress) * 100f) + "%";
			// Re-evaluates the attack and restriction buttons for the newly selected island.
			OnLocksUpdate();
			if (m_isChronicleMode)
			{
				FillAttacksPanel();
			}
		}
		else
		{
			FillData();
		}
	}

	private void TryToShowPopups()
	{
		if (m_popupIsOpen)
		{
			return;
		}
		List<Gift> guildQuestGifts = GameManager.GetPlayerData().m_guildQuestGifts;
		if (guildQuestGifts.Count > 0)
		{
			// Walks backwards so RemoveAt leaves the unvisited lower indices unchanged.
			for (int i = guildQuestGifts.Count - 1; i >= 0; i--)
			{
				if (guildQuestGifts[i].type == Gift.GiftType.GuildQuestEnd)
				{
					// Every quest-end gift is acknowledged and removed, but only the first one
					// found opens a popup.
					if (!m_popupIsOpen)
					{
						if (guildQuestGifts[i].win)
						{
							GuildQuestFinishPopupBehavior finishPopup = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Quest Finish Panel").GetComponent<GuildQuestFinishPopupBehavior>();
							finishPopup.OnCloseEvent = OnPopupClose;
							finishPopup.Init(guildQuestGifts[i]);
						}
						else
						{
							GenericPopupBehaviour cancelPopup = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Quest Cancel Panel").GetComponent<GenericPopupBehaviour>();
							cancelPopup.OnCloseEvent = OnPopupClose;
							cancelPopup.Display();
						}
					}
					ImportantGameObjectHolder.editUIManager.RewardAcknowledged(guildQuestGifts[i].giftId);
					guildQuestGifts.RemoveAt(i);
					m_popupIsOpen = true;
				}
			}
		}
		// The destroyed-island popup waits until no other popup is open and both progress and
		// quest data are loaded.
		if (m_popupIsOpen || m_questProgress == null || m_questData == null)
		{
			return;
		}
		GuildQuestMap.Node destroyedNode = m_questData.GetNodeByMapId(GameManager.GetPlayerData().m_destroyedQuestMap);
		if (destroyedNode != null && !destroyedNode.IsAlive(m_questProgress))
		{
			GuildQuestMapDestroyedPopupBehavior mapDestroyedPopup = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Quest Map Destroyed Panel").GetComponent<GuildQuestMapDestroyedPopupBehavior>();
			mapDestroyedPopup.OnCloseEvent = OnPopupClose;
			mapDestroyedPopup.Init(m_questProgress.m_mapsProgresses[destroyedNode.m_id].m_attacks, destroyedNode.m_experience);
			// Resetting the stored map id to -1 keeps this popup from showing again.
			GameManager.GetPlayerData().m_destroyedQuestMap = -1;
			m_popupIsOpen = true;
		}
	}

	private void Update()
	{
		long timeNowInMiliseconds = GameManager.GetTimeNowInMiliseconds();
		if (nextTimerUpdateTimestamp < timeNowInMiliseconds)
		{
			nextTimerUpdateTimestamp = timeNowInMiliseconds + 1000;
			// Milliseconds left until the next whole-day boundary of this clock, e.g. 82,800,000
			// ms into the day leaves 3,600,000 ms, shown as 3600 seconds.
			long timeLeft = 86400000 - timeNowInMiliseconds % 86400000;
			m_attacksTimer.Text = WorldStats.ConvertSecondsToString((int)(timeLeft / 1000));
		}
		if (nextUpdateTimestamp < timeNowInMiliseconds)
		{
			nextUpdateTimestamp = timeNowInMiliseconds + 30000;
			// Re-checking here shows gifts that arrive while the panel is open.
			TryToShowPopups();
			if (m_questData != null && m_questProgress != null && !m_questProgress.IsQuestFinished())
			{
				GetMapLocks();
			}
		}
	}

	private void OnIslandClicked(IUIObject obj)
	{
		if (m_locksLoaded)
		{
			// The clicked object's drag data carries the node id.
			int nodeId = (int)((IEZDragDrop)obj).Data;
			if (m_currentNode != null)
			{
				// The previous island is deselected before switching so only one stays
				// highlighted.
				m_mapBehaviour.SelectIsland(m_currentNode.m_id, false, false);
			}
			m_currentNode = m_questData.GetNode(nodeId);
			RedrawGui();
		}
		else
		{
			ImportantGameObjectHolder.notificationPanel.AddText("{wait_for_data_to_load}");
		}
	}

	private void OnDisable()
	{
		// Removes the callbacks added in the "ggqd" branch so progress changes no longer reach a
		// disabled panel.
		if (m_questProgress != null)
		{
			m_questProgress.RemoveMapsProgressChangeCallback(RedrawGui);
			m_questProgress.RemoveMapsLocksChangeCallback(OnLocksUpdate);
		}
		if (m_currentNode != null)
		{
			m_mapBehaviour.SelectIsland(m_currentNode.m_id, false, false);
		}
		// Clearing all state makes the next Load start from nothing; m_locksLoaded false means
		// islands wait for fresh locks.
		m_currentNode = null;
		m_locksLoaded = false;
		m_questProgress = null;
		m_attacksDictionary = null;
		m_guild = null;
		m_questData = null;
	}

	private void OnVisitClicked(IUIObject obj)
	{
		if (m_currentNode != null)
		{
			// Uses the progress id when one exists, otherwise the quest id, as in preview.
			GameManager.Instance.GetGuildQuestMapForVisit(m_currentNode.m_mapIndex, m_currentNode.m_id, (m_questProgress != null) ? m_questProgress.m_id : m_questData.m_id, OnGuildQuestRequestComplete);
		}
	}

	private void OnRestrictionsClicked(IUIObject obj)
	{
		if (m_currentNode != null)
		{
			// AttackClicked is passed as the action for the restrictions popup to call.
			GenericPopupBehaviour.GetPopup("BattleRestricionsPanel").GetComponent<BattleRestrictionsPanel>().Display(m_currentNode.m_battleRestriction, AttackClicked);
		}
	}

	private void OnAttackClicked(IUIObject obj)
	{
		if (m_currentNode != null)
		{
			if (m_currentNode.m_battleRestriction == null)
			{
				AttackClicked();
			}
			else
			{
				// Restricted islands show their rules first; the popup calls AttackClicked to go
				// ahead.
				GenericPopupBehaviour.GetPopup("BattleRestricionsPanel").GetComponent<BattleRestrictionsPanel>().Display(m_currentNode.m_battleRestriction, AttackClicked, true);
			}
		}
	}

	private void AttackClicked()
	{
		if (m_currentNode != null)
		{
			// Checks run in order: daily attacks left, then map attackable; only then is the map
			// requested, and its "ggqm" response starts the battle.
			if (!GameManager.GetPlayerData().CanAttackInGuildQuest())
			{
				ImportantGameObjectHolder.notificationPanel.AddText("{guild_page_quest_all_daily_attacks_used}", NotificationPanel.NotificationType.Error);
			}
			else if (!m_questData.m_map.CanAttackMap(m_currentNode, m_questProgress))
			{
				MapIsLockedNotification();
			}
			else
			{
				GameManager.Instance.GetNetworkManager().GetGuildQuestsMap(m_questProgress.m_id, m_currentNode.m_mapIndex, m_currentNode.m_id, OnGuildQuestRequestComplete);
			}
		}
	}

	private static void MapIsLockedNotification()
	{
		ImportantGameObjectHolder.notificationPanel.AddText("{guild_page_quest_map_locked}", NotificationPanel.NotificationType.Error);
	}

	private void OnOtherQuestsClicked(IUIObject obj)
	{
		// The return button goes back to whichever list the panel was opened from.
		if (m_isChronicleMode)
		{
			m_questPage.ShowChroniclesVariant();
		}
		else
		{
			m_questPage.ShowChooseVariant();
		}
	}

	private void OnClickOnMap(IUIObject obj)
	{
		// Clicking empty map deselects the island and returns to the summary view.
		if (m_currentNode != null)
		{
			m_mapBehaviour.SelectIsland(m_currentNode.m_id, false, m_isChronicleMode);
			m_currentNode = null;
			RedrawGui();
		}
	}

	private void OnZoomInClicked(IUIObject obj)
	{
		m_mapView.ZoomIn();
	}

	private void OnZoomOutClicked(IUIObject obj)
	{
		m_mapView.ZoomOut();
	}

	private IEnumerator BuyGuildQuestAttacksRefill()
	{
		// Waits two frames before the purchase is tried.
		yield return null;
		yield return null;
		int guildQuestAttackRefillPrice = WorldStats.GetInstance().GetGuildQuestAttackRefillPrice();
		// When the purchase fails, the panel closes and a gem transaction starts;
		// OnTransactionGemsFinishedHandler reopens the quest page and retries after a successful
		// transaction.
		if (!GameManager.GetPlayerData().BuyGuildQuestAttackRefill())
		{
			m_guildPanel.Close();
			TransactionsHelper.StartTransaction(ShopStats.Currency.Gems, guildQuestAttackRefillPrice, OnTransactionGemsFinishedHandler, null, TransactionsHelper.TransactionType.Currencies);
		}
		else
		{
			// The server is told of the refill with the price, and the attack counter and buttons
			// are redrawn.
			GameManager.Instance.GetNetworkManager().GuildQuestAttackRefill(GameManager.GetPlayerData(), guildQuestAttackRefillPrice);
			RedrawAttacksLabel();
			if ((bool)ImportantGameObjectHolder.editUIManager)
			{
				ImportantGameObjectHolder.editUIManager.RefreshCurrentButtons();
			}
		}
	}

	public void OnTransactionGemsFinishedHandler(TransactionsHelper helper)
	{
		// The quest page is reopened whether or not the transaction succeeded.
		m_guildPanel.Display(GuildPanelPopupBehaviour.Page.Quest);
		if (helper.Success)
		{
			StartCoroutine(BuyGuildQuestAttacksRefill());
		}
	}

	private void OnAttacksRefill(IUIObject obj)
	{
		int guildQuestAttackRefillPrice = WorldStats.GetInstance().GetGuildQuestAttackRefillPrice();
		string title = "{guild_quest_attack_refill_confirm_title}";
		string body = "{guild_quest_attack_refill_confirm_body}";
		string okBtnText = "{Yes}";
		string cancelBtnText = "{No}";
		EZValueChangedDelegate okBtnDelegate = OnOKConfirm;
		Dictionary<string, string> tags = new Dictionary<string, string>();
		// The "$val" tag in the confirmation text is replaced by the refill price.
		tags.Add("$val", guildQuestAttackRefillPrice.ToString());
		ConfirmationPopupBehaviour.DisplayWindow(title, body, okBtnText, cancelBtnText, okBtnDelegate, null, tags, OnConfirmationClose);
	}

	private void OnOKConfirm(IUIObject obj)
	{
		StartCoroutine(BuyGuildQuestAttacksRefill());
	}

	private void OnConfirmationClose()
	{
		MapManager.FadeBlackBackground(-1f, 0.6f, 0f);
	}

	private void OnChroniclesButton(IUIObject obj)
	{
		m_questPage.ShowChroniclesVariant();
	}

	/// <summary>
	/// Closing one popup lets TryToShowPopups show the next pending one, chaining queued results.
	/// </summary>
	private void OnPopupClose()
	{
		m_popupIsOpen = false;
		TryToShowPopups();
	}
}
