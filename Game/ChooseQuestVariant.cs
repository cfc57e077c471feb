/*
 * Lists the guild quests the server says are available and lets a guild member pick a difficulty,
 * start, preview or cancel a quest. Load stores the guild and its quest progress, asks for the
 * list and wires the difficulty panel buttons. Both the list request and the start request answer
 * through OnGuildQuestRequestComplete, which tells them apart by method name. After a successful
 * start the guild's current quest id is updated and the quest page reloads. Cancelling goes
 * through a confirmation popup, then clears the stored progress and requests the list again.
 */
using System;
using System.Collections.Generic;

using SOLNOZO.Model;

using UnityEngine;

class ChooseQuestVariant : GuildQuestVariant {
	[SerializeField]
	private UIScrollList m_questList;
	[SerializeField]
	private GameObject m_questListItemPrefab;
	[SerializeField]
	private GameObject m_loading; 

	[SerializeField]
	private GuildQuestPage m_questPage;
	[SerializeField]
	private GameObject m_difficultyPanel;
	[SerializeField]
	private UIButton m_startButton;
	[SerializeField]
	private UIButton m_previewButton;
	[SerializeField]
	private UIButton m_closeDifficultyButton;
	[SerializeField]
	private UIButton m_leftArrow;
	[SerializeField]
	private UIButton m_rightArrow;
	[SerializeField]
	private SpriteText m_experience;
	[SerializeField]
	private SpriteText m_bonus;
	[SerializeField]
	private SpriteText m_difficulty;
	[SerializeField]
	private UIButton m_returnButton;

	/// <summary>
	/// Kept index-aligned with the rows of m_questList.
	/// </summary>
	private List<ChooseQuestItem> m_items = new List<ChooseQuestItem>();
	private GuildQuestProgress m_questProgress;
	private Guild m_guild;
	/// <summary>
	/// Tint for a disabled difficulty arrow.
	/// </summary>
	private Color m_halfTransparent = new Color(1, 1 ,1 ,0.5f);

	private List<GuildQuestInfo> m_avaliableQuests;
	/// <summary>
	/// Quest id to the highest difficulty index done before; filled by the list reply.
	/// </summary>
	private Dictionary<int, int> m_maxPreviousDifficulty;

	/// <summary>
	/// Zero-based; the panel shows it plus one.
	/// </summary>
	private int m_chosenDifficulty;
	private GuildQuestInfo m_chosenQuest;

	public override void Load(Guild guild, GuildQuestProgress progress) {
		m_loading.SetActive(true);

		m_guild = guild;
		m_questProgress = progress;
		
		// The reply arrives later, so m_avaliableQuests and m_maxPreviousDifficulty stay unset
		// until then.
		GetAvailableQuestList();

		m_startButton.SetValueChangedDelegate(OnStartQuestButton);

		m_closeDifficultyButton.SetValueChangedDelegate(OnCloseDifficulty);
		m_difficultyPanel.SetActive(false);

		m_leftArrow.SetValueChangedDelegate(OnArrow);
		// The arrow data is the step OnArrow adds to the chosen difficulty.
		m_leftArrow.Data = -1;
		m_rightArrow.SetValueChangedDelegate(OnArrow);
		m_rightArrow.Data = 1;

		m_returnButton.SetValueChangedDelegate(OnReturnButton);

		m_previewButton.SetValueChangedDelegate(OnPreviewPanelQuestButton);
    }

	private void GetAvailableQuestList() {
		GameManager.Instance.GetNetworkManager().GetAvaliableGuildQuests(m_guild.Id, OnGuildQuestRequestComplete);
	}

	private void InitQuestList() {
		if(m_avaliableQuests == null) return;

		// Grows or shrinks the scroll list from its end until its row count matches the quest
		// count, keeping m_items in step.
		while(m_questList.Count > m_avaliableQuests.Count) {
			m_questList.RemoveItem(m_questList.Count - 1, true);
			m_items.RemoveAt(m_items.Count - 1);
		}

		GameObject newItem;
		while(m_questList.Count < m_avaliableQuests.Count) {
			newItem = Instantiate(m_questListItemPrefab) as GameObject;
			m_questList.AddItem(newItem);
			m_items.Add(newItem.GetComponent<ChooseQuestItem>());
		}

		// 0 stands for no active quest when no progress is known.
		int currentActiveQuestId = m_questProgress == null ? 0 : m_questProgress.m_questId;
		int guildRole = GameManager.GetPlayerData().guildRole;
		// Start and cancel controls are allowed only for a guild role above 0, and only while
		// there is no progress or the progress is still Active.
		for(int i = 0; i < m_avaliableQuests.Count; ++i)
			m_items[i].Init(i, m_avaliableQuests[i], GetMaxDifficultyForQuest(m_avaliableQuests[i].m_id),
				currentActiveQuestId, guildRole > 0 && (m_questProgress == null || m_questProgress.m_state == GuildQuestProgress.State.Active), OnStartButton, OnCancelButton, OnPreviewQuestButton);

		m_questList.SetupCameraAndSizes();
		AdjustListCamera();
		m_questList.controlIsEnabled = true;
	}

	/// <summary>
	/// Returns the number of unlocked levels: one more than the best previous index, or 1 for a
	/// quest never done. A previous best of 2 gives 3, so indices 0 to 2 are allowed. Needs the
	/// list reply to have set m_maxPreviousDifficulty.
	/// </summary>
	private int GetMaxDifficultyForQuest(int id) {
		if(m_maxPreviousDifficulty.ContainsKey(id)) return m_maxPreviousDifficulty[id] + 1;
		return 1;
	}

	private void OnGuildQuestRequestComplete(GuildQuestRequest req) {
		// On failure nothing changes, so a loading indicator shown earlier stays visible.
		if(req.Result == Request.ResultType.Success) {
			if(req.Method == "ggql") {
				m_avaliableQuests =	req.m_avaliableQuests;
				m_maxPreviousDifficulty = req.m_maxPreviousQuestDifficulty;
				m_questList.SetupCameraAndSizes();
				InitQuestList();
				m_loading.SetActive(false);
			} else if(req.Method == "sgq") {
				m_guild.currentQuestId = req.m_questId;
				m_questPage.Load(m_guild);
			}
		}
	}

	public void AdjustListCamera() {
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), m_questList);
	}

	public void RefreshDifficultyPanel() {
		m_difficulty.Text = (m_chosenDifficulty + 1).ToString();
		m_experience.Text = GuildQuest.GetExperienceForQuest(m_chosenQuest.m_experience, m_chosenDifficulty).ToString();
		// A multiplier of 0.5 shows as "150 %".
		m_bonus.Text = (100f + GuildQuest.GetMultipilerByDifficulty(m_chosenDifficulty) * 100f).ToString() + " %";
		m_leftArrow.controlIsEnabled = m_chosenDifficulty > 0;
		// The arrows are disabled at the ends of the range 0 to GetMaxDifficultyForQuest - 1 and
		// tinted half transparent.
		m_rightArrow.controlIsEnabled = m_chosenDifficulty < GetMaxDifficultyForQuest(m_chosenQuest.m_id) - 1;
		m_leftArrow.Color = m_leftArrow.controlIsEnabled ? Color.white : m_halfTransparent;
		m_rightArrow.Color = m_rightArrow.controlIsEnabled ? Color.white : m_halfTransparent;

		//запихиваем в previewButton данные для просмотра преедварительной того, как выглядит активный квест
		m_previewButton.Data = m_chosenQuest.m_id;
	}

	public void OnArrow(IUIObject obj) {
		int direction = (int) ((IEZDragDrop) obj).Data;
		m_chosenDifficulty += direction;
		// The clamp keeps the step in range. With 3 levels and difficulty 2, the right arrow gives
		// 3, which is clamped back to 2.
		m_chosenDifficulty = Mathf.Clamp(m_chosenDifficulty, 0, GetMaxDifficultyForQuest(m_chosenQuest.m_id) - 1);
		RefreshDifficultyPanel();
	}

	public void OnStartButton(IUIObject obj) {
		m_difficultyPanel.SetActive(true);
		// Here the button data is the row index, not the quest id.
		m_chosenQuest = m_avaliableQuests[(int) ((IEZDragDrop) obj).Data];
		// The panel opens at the highest unlocked difficulty.
		m_chosenDifficulty = GetMaxDifficultyForQuest(m_chosenQuest.m_id) - 1;
		RefreshDifficultyPanel();
	}

	public void OnStartQuestButton(IUIObject obj) {
		// Sends the zero-based difficulty; the reply comes back with method "sgq".
		GameManager.Instance.GetNetworkManager().StartGuildQuests(m_guild.Id, m_chosenQuest.m_id, m_chosenDifficulty, OnGuildQuestRequestComplete);
	}

	public void OnPreviewPanelQuestButton(IUIObject obj) {
		// The button data is the quest id stored by RefreshDifficultyPanel.
		m_questPage.LoadActiveQuestVariantForPreview((int) ((IEZDragDrop) obj).Data);
	}

	public void OnPreviewQuestButton(IUIObject obj) {
		m_chosenQuest = m_avaliableQuests[(int) ((IEZDragDrop) obj).Data];
		m_questPage.LoadActiveQuestVariantForPreview(m_chosenQuest.m_id);
	}

	public void OnCancelButton(IUIObject obj) {
		ConfirmationPopupBehaviour.DisplayWindow("{guild_quest_cancel_title}", "{guild_quest_cancel_body}", "{Yes}", "{No}", OnCancelConfirm, null, null, OnConfirmationClose);
	}

	private void OnCancelConfirm(IUIObject obj) {
		// Cancels the quest id recorded on the guild, not the chosen quest.
		GameManager.Instance.GetNetworkManager().CancelGuildQuests(m_guild.Id, m_guild.currentQuestId, OnCancelQuestComplete);
	}

	private void OnCancelQuestComplete(GuildQuestRequest req) {
		if(req.Result != Request.ResultType.Success) return;
		// With no progress, InitQuestList again treats no quest as active and allows the buttons
		// for members with a role.
		m_questProgress = null;
		m_loading.SetActive(true);
		GetAvailableQuestList();
	}

	private void OnConfirmationClose() {
		MapManager.FadeBlackBackground(-1, 0.6f, 0, -1, -1, 1, true, string.Empty);
	}

	public void OnCloseDifficulty(IUIObject obj) {
		m_difficultyPanel.SetActive(false);
	}

	public void OnReturnButton(IUIObject obj) {
		m_questPage.ShowActiveQuestVariant();
	}
}
