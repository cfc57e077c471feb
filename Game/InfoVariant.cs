using SOLNOZO.Model;
using UnityEngine;
using Model = SOLNOZO.Model;

public class InfoVariant : WarPageVariant
{
	[SerializeField]
	private WarPage m_warPage;

	[SerializeField]
	private UnityEngine.Color m_actionColor;

	[SerializeField]
	private UnityEngine.Color m_noticeColor;

	[SerializeField]
	private UIButton m_findButton;

	[SerializeField]
	private SpriteText m_msgText;

	[SerializeField]
	private SpriteText m_noticeText;

	[SerializeField]
	private UIProgressBar m_nextCompassProgress;

	[SerializeField]
	private SpriteText m_compassCapLabel;

	[SerializeField]
	private SpriteText m_compassCooldownLabel;

	[SerializeField]
	private SpriteText m_compassCount;

	private float? m_cooldownLeft;

	private int m_lastTimeSet;

	private SOLNOZO.Model.Guild guild;

	public override void Load(Guild guild)
	{
		this.guild = guild;
		m_findButton.scriptWithMethodToInvoke = m_warPage;
		m_findButton.methodToInvoke = "FindOpponents";
		m_cooldownLeft = null;
		if (!(GameManager.Instance == null))
		{
			Player playerData = GameManager.GetPlayerData();
			bool flag = Model.DateTimeExtension.GetTotalMiliseconds(guild.CooldownTimeStamp) > GameManager.GetTimeNowInMiliseconds();
			bool flag2 = Model.DateTimeExtension.GetTotalMiliseconds(guild.ProtectionTimeStamp) > GameManager.GetTimeNowInMiliseconds();
			int num = 0;
			int num2 = 3;
			int num3 = 0;
			if (playerData.War != null)
			{
				num = playerData.War.StarsEarned;
				num2 = playerData.War.StarsToNextLevel;
				num3 = playerData.War.TicketsCurrent;
			}
			m_compassCount.Text = num3 + "$co";
			bool flag3 = playerData.War != null && playerData.War.IsOnCompassCap();
			bool flag4 = !GameManager.Instance.IsGuildWarActive() && Model.WorldStats.GetInstance().GetUncategorizedStats().IsWarSeasonLockActive();
			m_compassCapLabel.gameObject.SetActive(flag3);
			m_compassCooldownLabel.gameObject.SetActive(flag4 && !flag3);
			m_nextCompassProgress.gameObject.SetActive(!flag4 && !flag3);
			if (flag3)
			{
				m_compassCapLabel.SetText("{guild_compasscap_label}", "$val", Model.WarData.GetWarScoreMultiplier(true).ToString());
			}
			else if (!flag4)
			{
				m_nextCompassProgress.Value = (float)num / (float)num2;
				m_nextCompassProgress.Text = num + "/" + num2 + "$st";
			}
			if (guild.IsTooSmallForWars())
			{
				ShowSmallGuild();
			}
			else if (guild.currentWarId > 0)
			{
				ShowWaitingForResults();
			}
			else if (flag)
			{
				ShowGuildCooldown(Model.DateTimeExtension.GetTotalMiliseconds(guild.CooldownTimeStamp));
			}
			else if (flag2)
			{
				ShowGuildProtection(Model.DateTimeExtension.GetTotalMiliseconds(guild.ProtectionTimeStamp));
			}
			else if (Model.WorldStats.GetInstance().GetUncategorizedStats().IsWarSeasonLockActive())
			{
				ShowSeasonLock();
			}
			else if (playerData.guildRole > 0)
			{
				ShowFindOpponents();
			}
			else
			{
				ShowNotOfficer();
			}
		}
	}

	public void OnCompassesHelp()
	{
		DetailsPopupBehaviour.DisplayDetails("{guild_compasses_help}");
	}

	private void ShowNotOfficer()
	{
		m_findButton.gameObject.SetActive(false);
		m_msgText.SetColor(m_noticeColor);
		m_msgText.SetCharacterSize(80f);
		m_msgText.Text = "{guild_war_page_not_officer_msg}";
		m_noticeText.Text = "{guild_war_page_not_officer_notice}";
	}

	private void ShowSmallGuild()
	{
		m_findButton.gameObject.SetActive(false);
		m_msgText.SetColor(m_noticeColor);
		m_msgText.SetCharacterSize(60f);
		m_msgText.Text = "{Guild_Panel_War_Page_War_Cant_Join_Top_Message}";
		m_noticeText.Text = "{Guild_Panel_War_Page_War_Cant_Join_Bottom_Message}";
	}

	private void ShowFindOpponents()
	{
		m_findButton.gameObject.SetActive(true);
		m_msgText.SetColor(m_actionColor);
		m_msgText.SetCharacterSize(80f);
		m_msgText.Text = "{guild_war_page_find_msg}";
		m_noticeText.Text = "{guild_war_page_find_notice}";
	}

	private void ShowSeasonLock()
	{
		m_findButton.gameObject.SetActive(false);
		m_msgText.SetColor(m_noticeColor);
		m_msgText.SetCharacterSize(80f);
		m_msgText.Text = "{notification_seasonwaitforendtostart}";
		m_noticeText.Text = "{guild_war_page_season_lock_notice}";
	}

	private void ShowCantStartWar(long cooldown, string text)
	{
		m_findButton.gameObject.SetActive(false);
		m_msgText.SetColor(m_noticeColor);
		m_msgText.SetCharacterSize(80f);
		m_msgText.Text = text;
		m_noticeText.Text = string.Empty;
		if (cooldown > GameManager.GetTimeNowInMiliseconds())
		{
			m_cooldownLeft = (float)(cooldown - GameManager.GetTimeNowInMiliseconds()) / 1000f;
		}
	}

	private void ShowGuildProtection(long cooldownEnd)
	{
		ShowCantStartWar(cooldownEnd, "{Guild_Panel_Lobby_Page_War_Info_Protection_Time}");
	}

	private void ShowGuildCooldown(long cooldownEnd)
	{
		ShowCantStartWar(cooldownEnd, "{Guild_Panel_Lobby_Page_War_Info_Cooldown_Time}");
	}

	private void ShowWaitingForResults()
	{
		m_findButton.gameObject.SetActive(false);
		m_msgText.SetColor(m_noticeColor);
		m_msgText.SetCharacterSize(80f);
		m_msgText.Text = "{Guild_Panel_War_Page_Waiting_Message}";
		m_noticeText.Text = "{please_wait}";
	}

	private void Update()
	{
		if (m_cooldownLeft.HasValue)
		{
			int previous = Mathf.RoundToInt(m_cooldownLeft.Value);
			this.m_cooldownLeft = m_cooldownLeft - Time.deltaTime;
			int num = Mathf.RoundToInt(m_cooldownLeft.Value);
			if (num < 0)
			{
				Debug.LogWarning("trueTime < 0");
				GuildPanelPopupBehaviour guildPanel = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Panel").GetComponent<GuildPanelPopupBehaviour>();
				guildPanel.ShowPage(GuildPanelPopupBehaviour.Page.War, true);
			}
			else if (num != previous)
			{
				m_noticeText.SetText("{Guild_Panel_Lobby_Page_War_Info_Time_Left}", "$t", Model.WorldStats.ConvertSecondsToStringDHM(num));
			}
		}
	}

	public override void OnWarDetails()
	{
		m_warPage.ShowDetailsVariant();
	}

	public override void OnWarParticipations()
	{
		m_warPage.ShowParticipationVariant();
	}
}
