/*
 * Chooses which of four quest views is shown (choose, active, chronicles or locked) and keeps the
 * guild's quest progress refreshed. Load closes the guild panel for a null guild. Otherwise it
 * shows the locked view when the serialized lock flag is set, fetches progress when the guild has
 * a current quest, or shows the active view. SetActiveVariant enables one view, loads it with the
 * guild and progress, and records the view shown before it. Update polls every 30 seconds and
 * consumes quest-start gifts.
 */
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

class GuildQuestPage : MonoBehaviour {

    public Guild PlayerGuild { get; private set; }
    public GuildQuestProgress QuestProgress { get; private set; }

    [SerializeField]
    private ChooseQuestVariant m_chooseQuest;

    [SerializeField]
    private ActiveQuestVariant m_activeQuest;

    [SerializeField]
    private QuestChronicelsVariant m_chroniclesQuest;

    [SerializeField]
    private LockedQuestVariant m_lockedQuest;

    [SerializeField]
    private bool m_lockQuests;

    /// <summary>
    /// These hold the view currently shown and the one shown before it; ShowPreviousVariant
    /// switches back to the latter.
    /// </summary>
    private GuildQuestVariant m_currentActiveVariant;
    private GuildQuestVariant m_lastActiveVariant;

    /// <summary>
    /// Time in milliseconds after which Update polls again.
    /// </summary>
    private long nextUpdateTimestamp;

    public void Load(Guild guild) {
        this.PlayerGuild = guild;

        if (guild == null) {
            var panel = GenericPopupBehaviour.GetPopup("Guild Panel");
            panel.GetComponent<GuildPanelPopupBehaviour>().Close();
            return;
        }

        // The first poll is due 30 seconds after loading.
        this.nextUpdateTimestamp = GameManager.GetTimeNowInMiliseconds() + 30 * 1000;

        if (!this.m_lockQuests) {
            if (guild.currentQuestId > 0) {
                // Retrieve quest myself
                this.GetQuestProgress();
            }
            else {
                this.ShowActiveQuestVariant();
            }            
        }
        else {
            this.ShowLockedVariant();
        }
    }

    public void GetQuestProgress() {
        GameManager.Instance.GetNetworkManager().GetCurrentGuildQuestsProgress(this.PlayerGuild.Id, this.QuestProgress, this.OnGuildQuestRequestComplete);
    }
	
	public void ShowChooseVariant() {
        this.SetActiveVariant(this.m_chooseQuest);
    }

    public void ShowActiveQuestVariant() {
        this.SetActiveVariant(this.m_activeQuest);
    }

    public void ShowChroniclesVariant() {
        this.SetActiveVariant(this.m_chroniclesQuest);
    }
    
    public void ShowLockedVariant() {
        this.SetActiveVariant(this.m_lockedQuest);
    }
    private void SetActiveVariant(GuildQuestVariant variant) {
        // Only the passed view is enabled and the rest are disabled. Passing null hides all four
        // views and skips both loading and the history update.
        this.m_chooseQuest.gameObject.SetActive(variant == this.m_chooseQuest);
        this.m_activeQuest.gameObject.SetActive(variant == this.m_activeQuest);
        this.m_chroniclesQuest.gameObject.SetActive(variant == this.m_chroniclesQuest);
        this.m_lockedQuest.gameObject.SetActive(variant == this.m_lockedQuest);

        if (variant != null) {
            variant.Load(this.PlayerGuild, this.QuestProgress);

            // History changes only when the view differs, so showing the same view twice keeps the
            // earlier previous view.
            if (variant != this.m_currentActiveVariant) {
                this.m_lastActiveVariant = this.m_currentActiveVariant;
                this.m_currentActiveVariant = variant;
            }
        }
    }

    public void ShowPreviousVariant() {
        this.SetActiveVariant(this.m_lastActiveVariant);
    }

    void OnDisable() {
        // Hiding every view and dropping the progress makes the next Load fetch progress again,
        // since the reply handler accepts progress only while none is held.
        this.SetActiveVariant(null);
        this.QuestProgress = null;
    }

    void Update() {
        // Runs at most once every 30 seconds, and progress is polled only after some has been
        // received.
        if (this.nextUpdateTimestamp < GameManager.GetTimeNowInMiliseconds()) {
            this.nextUpdateTimestamp = GameManager.GetTimeNowInMiliseconds() + 30 * 1000;

            if (this.QuestProgress != null) {
                this.GetQuestProgress();
            }

            List<Gift> gifts = GameManager.GetPlayerData().m_guildQuestGifts;
            bool notify = false;
            if (gifts.Count > 0) {
                // Walks backwards so that RemoveAt does not skip the element after a removed one.
                // Every quest-start gift is acknowledged and removed, while the fetch and the
                // notice happen only once.
                for (int i = gifts.Count - 1; i >= 0; i--) {
                    if (gifts[i].type == Gift.GiftType.GuildQuestStart) {
                        if (!notify) {
                            // Just to avoid downloading the same data over and over if more than one gift arrived
                            this.GetQuestProgress();
                            ImportantGameObjectHolder.notificationPanel.AddText("{guild_quest_started}");
                            notify = true;
                        }                        

                        ImportantGameObjectHolder.editUIManager.RewardAcknowledged(gifts[i].giftId);
                        gifts.RemoveAt(i);
                    }
                }
            }
        }
    }

    private void OnGuildQuestRequestComplete(GuildQuestRequest req) {
        // A reply is taken only while no progress is held. It shows the active view and pulls the
        // next poll forward to one second from now.
        if (req.Result == Request.ResultType.Success && req.Method == "gcgqp" && this.QuestProgress == null) {
            this.QuestProgress = req.m_questProgress;
            this.ShowActiveQuestVariant();
            this.nextUpdateTimestamp = GameManager.GetTimeNowInMiliseconds() + 1 * 1000;
        }
    }

    public void LoadActiveQuestVariantForChronicle(int questId) {
        this.m_activeQuest.gameObject.SetActive(true);
        this.m_activeQuest.LoadForChronicle(questId);

        // Shows the active view directly rather than through SetActiveVariant. Only the current
        // view is hidden, and it is remembered so ShowPreviousVariant can return to it; the
        // current view must already be set.
        this.m_currentActiveVariant.gameObject.SetActive(false);
        this.m_lastActiveVariant = this.m_currentActiveVariant;
        this.m_currentActiveVariant = this.m_activeQuest;
    }

    public void LoadActiveQuestVariantForPreview(int questId) {
        this.m_activeQuest.gameObject.SetActive(true);
        this.m_activeQuest.LoadForPreview(questId);

        this.m_currentActiveVariant.gameObject.SetActive(false);
        this.m_lastActiveVariant = this.m_currentActiveVariant;
        this.m_currentActiveVariant = this.m_activeQuest;
    }
}
