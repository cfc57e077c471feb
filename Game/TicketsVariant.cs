/*
 * Shows the war page used for attacks: both guilds' names, scores, compasses and emblems, the
 * player's compass count and progress, and the time left in the war. Load shows a loading state
 * and chains two server requests through one callback. First the war data arrives and fills the
 * page through Fill, which stores the war and requests the guild data. Then the opponent guild's
 * member data arrives and is used to work out the range of guild points the player can still earn
 * from one attack. The guild fight button stays disabled until that second reply comes in. Update
 * closes the panel once the war is over, and otherwise refreshes the countdown.
 */
using SOLNOZO.Model;
using UnityEngine;

public class TicketsVariant : WarPageVariant
{
    /// <summary>
    /// Sideways shift applied to the details button when the participation button is shown beside
    /// it.
    /// </summary>
    private const float FOOT_BUTTON_OFFSET = 230f;

    [SerializeField]
    public WarPage warPage;

    [SerializeField]
    private SpriteText m_playerGuildName;

    [SerializeField]
    private SpriteText m_playerGuildScore;

    [SerializeField]
    private SpriteText m_playerGuildCompasses;

    [SerializeField]
    private SpriteText m_oponentGuildName;

    [SerializeField]
    private SpriteText m_oponentGuildScore;

    [SerializeField]
    private SpriteText m_oponentGuildCompasses;

    [SerializeField]
    private SpriteText m_townhallBonusPoints;

    [SerializeField]
    private SpriteText m_warEndTimer;

    [SerializeField]
    private SpriteText m_warStatus;

    [SerializeField]
    private SpriteText m_compassCount;

    [SerializeField]
    private UIProgressBar m_nextCompassProgress;

    [SerializeField]
    private SpriteText m_compassCapLabel;

    public PackedSprite[] GuildEmblems;

    [SerializeField]
    private GameObject m_loading;

    [SerializeField]
    private SpriteText m_pvpPointsPerAttack;

    [SerializeField]
    private SpriteText m_guildPointsPerAttack;

    [SerializeField]
    private UIButton m_guildFightButton;

    [SerializeField]
    private SpriteText m_gemsToWin;

    [SerializeField]
    private UIButton m_detailsButton;

    [SerializeField]
    private UIButton m_participationButton;

    private Guild guild;

    private GuildWar war;

    private WarData warData;

    /// <summary>
    /// Green and Red are prefixed to a guild's score when it is ahead or behind.
    /// </summary>
    private Color Green = new Color(0.80784315f, 0.92156863f, 0.31764707f, 1f);

    private Color Red = new Color(1f, 0.22745098f, 0.047058824f, 1f);

    public override void Load(Guild guild)
    {
        m_loading.SetActive(value: true);
        warData = GameManager.GetPlayerData().War;
        GameManager.Instance.GetNetworkManager().GetGuildWarData(guild.currentWarId, guild.Id, OnWarDataRequestComplete);
        // The player's points per attack are shown as a range from 0 up to the maximum for their
        // own town hall level.
        m_pvpPointsPerAttack.Text = "0-" + GuildWar.GetMaxPointsToWin(GameManager.GetPlayerData().townHall.level.Get(), WorldStats.MAX_TOWNHALL_LEVEL, false, 0, warData);
        m_guildPointsPerAttack.gameObject.SetActive(value: true);
        // Stays "?" until the member war data arrives, at which point OnWarDataRequestComplete
        // replaces it or hides it.
        m_guildPointsPerAttack.Text = "?";
        m_townhallBonusPoints.SetText("{guild_ticket_thbonus}", "$val", GuildWar.GetBonusTHPoints(GameManager.GetPlayerData().GetTownhallLevel()).ToString());
        // When old wars are not running, the participation button is shown and the details button
        // moves left by FOOT_BUTTON_OFFSET; otherwise the details button is centred on its own.
        if (!Feature.RunOldWars.IsEnabled(GameManager.Instance.PlayerData.AbGroup))
        {
            m_participationButton.gameObject.SetActive(value: true);
            m_detailsButton.transform.localPosition = new Vector3(-FOOT_BUTTON_OFFSET, m_detailsButton.transform.localPosition.y, m_detailsButton.transform.localPosition.z);
        }
        else
        {
            m_participationButton.gameObject.SetActive(value: false);
            m_detailsButton.transform.localPosition = new Vector3(0f, m_detailsButton.transform.localPosition.y, m_detailsButton.transform.localPosition.z);
        }
        SetGuildFightActive(tf: false);
    }

    private void OnWarDataRequestComplete(GuildDataRequest req)
    {
        // Failed requests are ignored, so the loading indicator stays up and the guild fight
        // button stays disabled.
        if (req.Result != Request.ResultType.Success)
        {
            return;
        }
        if (req.Method == "ggw")
        {
            GameManager.Instance.UpdateWarData(req.GuildWarData);
            GameManager.GetPlayerData().UpdateGuildWarAchievements(req.playerScore.Get());
            // Fill must run before the next request because it sets war, whose opponent id that
            // request uses; its reply comes back to this same callback under "ggmwd".
            Fill(req.GuildWarData);
            GameManager.Instance.GetNetworkManager().GetGuildWarMemberWarData(war.oponentGuildId, OnWarDataRequestComplete);
        }
        else if (req.Method == "ggmwd")
        {
            GameManager.GetPlayerData().War.GuildFightOpponents = req.membersWarData;
            int maxPoints = -1;
            int minPoints = int.MaxValue;
            // For each opponent, takes the points left at the difficulty the player has for that
            // member, and tracks the smallest and largest of these. For example, values 10, 25 and
            // 25 give "10-25"; values 25 and 25 give "25".
            foreach (GuildDataRequest.GuildMemberWithWarData membersWarDatum in req.membersWarData)
            {
                CountPointsRemaining(membersWarDatum);
                int difficulty = warData.GetDifficulty(membersWarDatum.ID);
                // Members without an entry for their difficulty are skipped.
                if (membersWarDatum.MaxPointsToGet.Length > difficulty)
                {
                    int memberMaxPoints = membersWarDatum.MaxPointsToGet[difficulty];
                    maxPoints = Mathf.Max(maxPoints, memberMaxPoints);
                    minPoints = Mathf.Min(minPoints, memberMaxPoints);
                }
            }
            // The label is hidden when no member gave a value of 0 or more, since maxPoints then
            // stays at its starting -1.
            if (maxPoints < 0)
            {
                m_guildPointsPerAttack.gameObject.SetActive(value: false);
            }
            else if (maxPoints == minPoints)
            {
                m_guildPointsPerAttack.Text = maxPoints.ToString();
            }
            else
            {
                m_guildPointsPerAttack.Text = minPoints + "-" + maxPoints;
            }
            SetGuildFightActive(tf: true);
        }
    }

    private void CountPointsRemaining(GuildDataRequest.GuildMemberWithWarData data)
    {
        int[] starsEarned = GameManager.GetPlayerData().War.GetStarsEarnedOnPlayer(data.ID);
        int townhallLevel = GameManager.GetPlayerData().townHall.level.Get();
        int townhallLevelOnStart = data.War.TownhallLevelOnStart;
        // For each of the three difficulties (0 to 2): the maximum points available against this
        // member, minus the points already earned from the stars the player has on them at that
        // difficulty. This expects the stars array to have at least three entries.
        data.MaxPointsToGet = new int[3]
        {
            GuildWar.GetMaxPointsToWin(townhallLevel, townhallLevelOnStart, true, 0) - GuildWar.CalculatePointsToWin(0, townhallLevel, townhallLevelOnStart, starsEarned[0], true, 0),
            GuildWar.GetMaxPointsToWin(townhallLevel, townhallLevelOnStart, true, 1) - GuildWar.CalculatePointsToWin(0, townhallLevel, townhallLevelOnStart, starsEarned[1], true, 1),
            GuildWar.GetMaxPointsToWin(townhallLevel, townhallLevelOnStart, true, 2) - GuildWar.CalculatePointsToWin(0, townhallLevel, townhallLevelOnStart, starsEarned[2], true, 2)
        };
    }

    private void Fill(GuildWar war)
    {
        this.war = war;
        m_loading.SetActive(value: false);
        RequestDataFromServer();
        UpdateWarInfo();
        UpdatePlayerInfo();
    }

    private void SetGuildFightActive(bool tf)
    {
        m_guildFightButton.controlIsEnabled = tf;
        // A disabled button is drawn at 0.7 alpha with a grey label; an enabled one is drawn fully
        // opaque with a white label.
        float alpha = (!tf) ? 0.7f : 1f;
        m_guildFightButton.SetColor(new Color(m_guildFightButton.Color.r, m_guildFightButton.Color.g, m_guildFightButton.Color.b, alpha));
        m_guildFightButton.transform.GetChild(0).GetComponent<SpriteText>().SetColor(new Color(alpha, alpha, alpha, alpha));
    }

    public void UpdateWarInfo()
    {
        if (war != null)
        {
            m_gemsToWin.Text = "+" + war.GetGemReward();
            // When the scores are equal the status is a draw.
            m_warStatus.Text = ((war.guildScore > war.oponentGuildScore) ? ("{winning}") : ((war.guildScore >= war.oponentGuildScore) ? ("{draw}") : ("{losing}")));
            UpdatePlayerGuild();
            UpdateOponentGuild();
        }
    }

    public void UpdatePlayerInfo()
    {
        Player playerData = GameManager.GetPlayerData();
        if (playerData != null)
        {
            int starsEarned = playerData.War.StarsEarned;
            int starsToNextLevel = playerData.War.StarsToNextLevel;
            m_compassCount.Text = playerData.War.TicketsCurrent + "$co";
            // At the compass cap, the cap label with the score multiplier replaces the progress
            // bar.
            if (playerData.War.IsOnCompassCap())
            {
                m_compassCapLabel.gameObject.SetActive(value: true);
                m_nextCompassProgress.gameObject.SetActive(value: false);
                m_compassCapLabel.SetText("{guild_compasscap_label}", "$val", WarData.GetWarScoreMultiplier(true).ToString());
            }
            else
            {
                m_compassCapLabel.gameObject.SetActive(value: false);
                m_nextCompassProgress.gameObject.SetActive(value: true);
                // A float division gives the fill fraction; for example, 3 stars of 5 gives 0.6
                // and the text "3/5$st".
                m_nextCompassProgress.Value = starsEarned / (float)starsToNextLevel;
                m_nextCompassProgress.Text = starsEarned + "/" + starsToNextLevel + "$st";
            }
        }
    }

    public void UpdatePlayerGuild()
    {
        if (war != null)
        {
            m_playerGuildName.Text = war.guildName;
            // The player's score gets the Green prefix when ahead, Red when behind and nothing
            // when tied; the score itself is appended on the next line.
            m_playerGuildScore.Text = ((war.guildScore > war.oponentGuildScore) ? Green.ToString() : ((war.guildScore >= war.oponentGuildScore) ? string.Empty : Red.ToString()));
            m_playerGuildScore.Text += war.guildScore;
            m_playerGuildCompasses.SetText("{(time)_left}", "$time", war.guildCompass + " $co");
            // Slot 0 holds the player's guild emblem and slot 1 the opponent's. A slot downloads
            // its emblem once and is renamed "IconHolder", after which only its frame is set.
            if (GuildEmblems[0].name != "IconHolder")
            {
                GameManager.Instance.resourceManager.RegisterSpriteToUpdate(GuildEmblems[0].gameObject, "IconHolder", OnIconDownloadedWarPapoup);
            }
            else
            {
                GuildEmblems[0].transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(war.guildEmblem);
            }
        }
    }

    public void UpdateOponentGuild()
    {
        if (war != null)
        {
            m_oponentGuildName.Text = war.oponentGuildName;
            m_oponentGuildScore.Text = ((war.oponentGuildScore > war.guildScore) ? Green.ToString() : ((war.oponentGuildScore >= war.guildScore) ? string.Empty : Red.ToString()));
            m_oponentGuildScore.Text += war.oponentGuildScore;
            m_oponentGuildCompasses.SetText("{(time)_left}", "$time", war.oponentGuildCompass + " $co");
            if (GuildEmblems[1].name != "IconHolder")
            {
                GameManager.Instance.resourceManager.RegisterSpriteToUpdate(GuildEmblems[1].gameObject, "IconHolder", OnIconDownloadedWarPapoup);
            }
            else
            {
                GuildEmblems[1].transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(war.oponentGuildEmblem);
            }
        }
    }

    public void OnIconDownloadedWarPapoup(GameObject placeholder, GameObject iconHolder)
    {
        int emblemIndex = -1;
        // Both emblem slots share this callback, so the placeholder's slot is found by matching it
        // against the two entries.
        for (int i = 0; i < 2; i++)
        {
            if (GuildEmblems[i].gameObject == placeholder)
            {
                emblemIndex = i;
            }
        }
        // Unknown placeholders, and downloads that finish while the page is inactive, are ignored.
        if (emblemIndex != -1 && base.gameObject.activeSelf)
        {
            GameObject emblem = Object.Instantiate(iconHolder) as GameObject;
            emblem.transform.parent = placeholder.transform.parent;
            emblem.transform.localPosition = placeholder.transform.localPosition;
            // Slot 0 gets the player's guild emblem and slot 1 gets the opponent's.
            emblem.transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame((emblemIndex < 1) ? war.guildEmblem : war.oponentGuildEmblem);
            emblem.layer = placeholder.layer;
            emblem.transform.FindChild("Icon").gameObject.layer = placeholder.layer;
            emblem.transform.localScale = new Vector3(0.4f, 0.4f, 1f);
            emblem.name = "IconHolder";
            // The placeholder is detached first because Destroy only takes effect later in the
            // frame.
            placeholder.transform.parent = null;
            Object.Destroy(placeholder);
            // The slot now points at the clone, whose "IconHolder" name stops any further
            // downloads.
            GuildEmblems[emblemIndex] = emblem.GetComponent<PackedSprite>();
        }
    }

    public void RequestDataFromServer()
    {
        GameManager.Instance.GetNetworkManager().GetGuildData(GameManager.GetPlayerData().gid, OnGuildDataRequestCompleteHandler);
    }

    public void OnGuildDataRequestCompleteHandler(GuildDataRequest req)
    {
        // The guild is only stored when the reply is a successful "ggd" request.
        if (req.Result == Request.ResultType.Success && req.Method == "ggd")
        {
            guild = req.GuildData;
        }
    }

    public override void OnWarDetails()
    {
        warPage.ShowDetailsVariant();
    }

    public override void OnWarParticipations()
    {
        warPage.ShowParticipationVariant();
    }

    public void OnCompassesHelp()
    {
        DetailsPopupBehaviour.DisplayDetails("{guild_compasses_help}");
    }

    public void Attack()
    {
        // Checks in order. With no troops able to fight, the recruit prompt opens and the guild
        // panel closes. If the player is protected, they are asked to confirm removing protection.
        // Otherwise the search for a random battle starts behind a fade.
        if (GameManager.GetPlayerData().GetTotalTroopsCountThatCanFight(false) == 0)
        {
            ImportantGameObjectHolder.editMapManager.ShowRecruitTroopsBeforeFight();
            GenericPopupBehaviour.GetPopup("Guild Panel").GetComponent<GuildPanelPopupBehaviour>().Close();
        }
        else if (GameManager.GetPlayerData().IsProtected())
        {
            MessagePopupBehaviour.DisplayMessage("{message_activeprotection_title}", "{message_activeprotection_text}", "{yes}", RemoveProtectionConfirmationCallback, LayerMask.NameToLayer("Top"));
            MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -1.7f, 0f, 1, true, string.Empty, LayerMask.NameToLayer("Top"));
        }
        else
        {
            // The attack scene coroutine is only started while this object still exists and is
            // active; the fade runs either way.
            if (this != null && base.gameObject != null && base.gameObject.activeSelf)
            {
                this.StartSecureCoroutine(GameManager.Instance.LoadAttackModeSceneWithRandomBattleDataWithDelay(war));
            }
            MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -3.5f, -1f, 1, true, "{fade_searching}", LayerMask.NameToLayer("Top"));
        }
    }

    public void GuildFight()
    {
        // Closes the guild panel and opens the guild attack panel for the current war.
        GenericPopupBehaviour.GetPopup("Guild Panel").GetComponent<GuildPanelPopupBehaviour>().Close();
        GenericPopupBehaviour.GetPopup("Guild Attack Panel").GetComponent<GuildAttackPanelBehaviour>().Display(war);
    }

    /// <summary>
    /// Runs when the player confirms the protection message; it then starts the same search as the
    /// last branch of Attack.
    /// </summary>
    public void RemoveProtectionConfirmationCallback(IUIObject obj)
    {
        MessagePopupBehaviour.Dismiss();
        if (this != null && base.gameObject != null && base.gameObject.activeSelf)
        {
            this.StartSecureCoroutine(GameManager.Instance.LoadAttackModeSceneWithRandomBattleDataWithDelay(war));
        }
        MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -3.5f, -1f, 1, true, "{fade_searching}", LayerMask.NameToLayer("Top"));
    }

    public void Update()
    {
        if (!base.gameObject.activeInHierarchy)
        {
            return;
        }
        // Once the war is no longer active, this closes the guild panel, shows a war-finished
        // message and deactivates the page, so the check does not run again.
        if (war != null && !war.IsActive(GameManager.GetTimeNowInMiliseconds()))
        {
            GenericPopupBehaviour.GetPopup("Guild Panel").GetComponent<GuildPanelPopupBehaviour>().Close();
            MessagePopupBehaviour.DisplayMessageAndDismiss("{war}", "{notification_warfinished}", "{ok}", LayerMask.NameToLayer("Message"));
            base.gameObject.SetActive(value: false);
        }
        else if (war != null)
        {
            // Ticks divided by 10000 give milliseconds; subtracting the current time and dividing
            // by 1000 gives the seconds left. For example, an end 90,000 ms away shows 90 seconds.
            m_warEndTimer.Text = WorldStats.ConvertSecondsToString((int)((war.endTimeStamp.Ticks / 10000 - GameManager.GetTimeNowInMiliseconds()) / 1000));
        }
    }
}
