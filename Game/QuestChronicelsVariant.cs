/*
 * Lists a guild's quest chronicles and shows the details of one of them. Load shows a loading
 * indicator, requests the chronicles for the player's guild and wires the return and map buttons.
 * The network callback stores the list, grows or shrinks the scroll list and its item components
 * to match, and selects the first entry. Picking an item replaces m_currentChronicle and refreshes
 * the side panel. The map button opens the active-quest variant for that chronicle's id.
 */
using System;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;
using Model = SOLNOZO.Model;

internal class QuestChronicelsVariant : GuildQuestVariant
{
	[SerializeField]
	private UIScrollList m_questList;

	[SerializeField]
	private GameObject m_questChronicleItemPrefab;

	[SerializeField]
	private GameObject m_loading;

	[SerializeField]
	private GameObject m_noChronicles;

	[SerializeField]
	private GameObject m_infos;

	[SerializeField]
	private UIButton m_returnButton;

	[SerializeField]
	private GuildQuestPage m_questPage;

	[SerializeField]
	private SpriteText m_time;

	[SerializeField]
	private SpriteText m_villages;

	[SerializeField]
	private SpriteText m_attacks;

	[SerializeField]
	private SpriteText m_difficulty;

	[SerializeField]
	private SpriteText m_reward;

	[SerializeField]
	private UIButton m_mapButton;

	private GuildQuestChronicle m_currentChronicle;

	private List<GuildQuestChronicle> m_chronicles = new List<GuildQuestChronicle>();

	/// <summary>
	/// Kept in step with m_questList: FillData adds and removes from both together, so index i
	/// refers to the same row in each.
	/// </summary>
	private List<GuildQuestChronicleButtonItem> m_items = new List<GuildQuestChronicleButtonItem>();

	/// <summary>
	/// The guild id comes from the player data rather than the parameters. Content stays hidden
	/// behind the loading indicator until the request callback runs.
	/// </summary>
	public override void Load(Model.Guild guild, GuildQuestProgress progress)
	{
		m_loading.SetActive(value: true);
		GameManager.Instance.GetNetworkManager().GetGuildChronicles(GameManager.GetPlayerData().gid, OnGuildQuestRequestComplete);
		m_returnButton.SetValueChangedDelegate(OnReturnButton);
		m_questList.gameObject.SetActive(value: false);
		m_noChronicles.SetActive(value: false);
		m_infos.SetActive(value: false);
		m_mapButton.SetValueChangedDelegate(OnMapButton);
	}

	private void FillData()
	{
		m_questList.gameObject.SetActive(value: true);
		// Trims or grows from the end so existing rows are reused, e.g. 5 rows and 3 chronicles
		// removes the last two, after which Init refreshes rows 0 to 2.
		while (m_questList.Count > m_chronicles.Count)
		{
			m_questList.RemoveItem(m_questList.Count - 1);
			m_items.RemoveAt(m_items.Count - 1);
		}
		while (m_questList.Count < m_chronicles.Count)
		{
			GameObject chronicleItem = UnityEngine.Object.Instantiate(m_questChronicleItemPrefab) as GameObject;
			m_questList.AddItem(chronicleItem);
			m_items.Add(chronicleItem.GetComponent<GuildQuestChronicleButtonItem>());
		}
		m_noChronicles.SetActive(m_chronicles.Count == 0);
		m_infos.SetActive(m_chronicles.Count > 0);
		if (m_chronicles.Count > 0)
		{
			for (int i = 0; i < m_chronicles.Count; i++)
			{
				m_items[i].Init(m_chronicles[i], i, OnChronicleButton);
			}
			// The first chronicle is selected by default; with an empty list m_currentChronicle
			// keeps its previous value.
			m_currentChronicle = m_chronicles[0];
			FillDataSide();
		}
		m_loading.SetActive(value: false);
	}

	private void FillDataSide()
	{
		m_time.Text = Model.WorldStats.ConvertSecondsToStringDHM(m_currentChronicle.m_timeInSeconds);
		m_villages.Text = m_currentChronicle.m_villagesDestroyed + "/" + m_currentChronicle.m_villages;
		m_attacks.Text = m_currentChronicle.m_attacks.ToString();
		// Difficulty is shown one-based: a stored 0 displays as 1.
		m_difficulty.Text = (m_currentChronicle.m_difficulty + 1).ToString();
		m_reward.Text = GuildQuest.GetExperienceForQuest(m_currentChronicle.m_experience, m_currentChronicle.m_difficulty).ToString();
	}

	private void OnGuildQuestRequestComplete(GuildQuestRequest req)
	{
		// Only a successful reply to the ggqcl method is handled; any other reply leaves the
		// loading indicator visible.
		if (req.Result == Request.ResultType.Success && req.Method == "ggqcl")
		{
			m_chronicles = req.m_chroniclesList;
			FillData();
			// Sizes are set up only after FillData has added the items, and the list camera is
			// adjusted afterwards.
			m_questList.SetupCameraAndSizes();
			AdjustListCamera();
		}
	}

	public void OnReturnButton(IUIObject obj)
	{
		m_questPage.ShowActiveQuestVariant();
	}

	private void OnChronicleButton(IUIObject obj)
	{
		// The clicked object's Data holds the chronicle index. It is bounds-checked so a stale
		// index after a shorter reload is ignored.
		int chronicleIndex = (int)((IEZDragDrop)obj).Data;
		if (chronicleIndex >= 0 && chronicleIndex < m_chronicles.Count)
		{
			m_currentChronicle = m_chronicles[chronicleIndex];
			FillDataSide();
		}
	}

	public void AdjustListCamera()
	{
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), m_questList);
	}

	public void OnMapButton(IUIObject obj)
	{
		m_questPage.LoadActiveQuestVariantForChronicle(m_currentChronicle.m_id);
	}
}
