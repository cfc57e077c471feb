/*
 * Fills the war-page info panel for automated wars. Instead of a find action, it shows a
 * ready-for-war label and texts chosen from the guild's ready and participation flags. Load fills
 * the same compass widgets as the manual panel and then picks one message state by priority; the
 * cooldown and protection states store the seconds left in m_cooldownLeft. Update counts down
 * every frame. When the first countdown runs out it switches to a war-will-start-soon message with
 * a fixed 15 s countdown, and when that runs out too it reopens the guild panel's War page.
 * m_showSoonMessage tells which of the two phases is running.
 */
using SOLNOZO.Model;
using UnityEngine;
using Model = SOLNOZO.Model;

public class InfoVariantAutomatedWars : WarPageVariant
{
	[SerializeField]
	private WarPage m_warPage;

	[SerializeField]
	private UnityEngine.Color m_actionColor;

	[SerializeField]
	private UnityEngine.Color m_noticeColor;

	[SerializeField]
	private UIButton m_makeReadyForWarButton;

	[SerializeField]
	private SpriteText m_msgText;

	[SerializeField]
	private SpriteText m_noticeText;

	[SerializeField]
	private SpriteText m_buttonText;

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

	/// <summary>
	/// True only during the 15 s phase that follows an expired cooldown or protection countdown.
	/// </summary>
	private bool m_showSoonMessage;

	public override void Load(Guild guild)
	{
		this.guild = guild;
		m_makeReadyForWarButton.scriptWithMethodToInvoke = m_warPage;
		m_makeReadyForWarButton.methodToInvoke = "MakeReadyForWar";
		m_cooldownLeft = null;
		// Both countdown fields are reset so a reload starts with no timed state and no pending
		// soon phase.
		m_showSoonMessage = false;
		if (!(GameManager.Instance == null))
		{
			Player playerData = GameManager.GetPlayerData();
			bool onCooldown = Model.DateTimeExtension.GetTotalMiliseconds(guild.CooldownTimeStamp) > GameManager.GetTimeNowInMiliseconds();
			bool underProtection = Model.DateTimeExtension.GetTotalMiliseconds(guild.ProtectionTimeStamp) > GameManager.GetTimeNowInMiliseconds();
			int starsEarned = 0;
			int starsToNextLevel = 3;
			int ticketsCurrent = 0;
			if (playerData.War != null)
			{
				starsEarned = playerData.War.StarsEarned;
				starsToNextLevel = playerData.War.StarsToNextLevel;
				ticketsCurrent = playerData.War.TicketsCurrent;
			}
			m_compassCount.Text = ticketsCurrent + "$co";
			bool onCompassCap = playerData.War != null && playerData.War.IsOnCompassCap();
			bool seasonLockActive = !GameManager.Instance.IsGuildWarActive() && Model.WorldStats.GetInstance().GetUncategorizedStats().IsWarSeasonLockActive();
			m_compassCapLabel.gameObject.SetActive(onCompassCap);
			m_compassCooldownLabel.gameObject.SetActive(seasonLockActive && !onCompassCap);
			m_nextCompassProgress.gameObject.SetActive(!seasonLockActive && !onCompassCap);
			if (onCompassCap)
			{
				m_compassCapLabel.SetText("{guild_compasscap_label}", "$val", Model.WarData.GetWarScoreMultiplier(true).ToString());
			}
			else if (!seasonLockActive)
			{
				m_nextCompassProgress.Value = starsEarned / (float)starsToNextLevel;
				m_nextCompassProgress.Text = starsEarned + "/" + starsToNextLevel + "$st";
			}
			// Load leaves the button hidden; none of the state methods below turn it back on.
			m_makeReadyForWarButton.gameObject.SetActive(false);
			// The button label follows readyForWarStatus: any value below 1 gives the ready key,
			// and 1 or more gives the not-ready key.
			if (guild.readyForWarStatus < 1)
			{
				m_buttonText.Text = "{ready_for_war}";
			}
			else
			{
				m_buttonText.Text = "{notready_for_war}";
			}
			// The order is the same as in the manual panel but with no guild-role check, so every
			// remaining case ends in ShowMakeReadyForWar.
			if (guild.IsTooSmallForWars())
			{
				ShowSmallGuild();
			}
			else if (guild.currentWarId > 0)
			{
				ShowWaitingForResults();
			}
			else if (onCooldown)
			{
				ShowGuildCooldown(Model.DateTimeExtension.GetTotalMiliseconds(guild.CooldownTimeStamp));
			}
			else if (underProtection)
			{
				ShowGuildProtection(Model.DateTimeExtension.GetTotalMiliseconds(guild.ProtectionTimeStamp));
			}
			else if (Model.WorldStats.GetInstance().GetUncategorizedStats().IsWarSeasonLockActive())
			{
				ShowSeasonLock();
			}
			else
			{
				ShowMakeReadyForWar();
			}
		}
	}

	public void OnCompassesHelp()
	{
		DetailsPopupBehaviour.DisplayDetails("{guild_compasses_help}");
	}

	private void ShowNotOfficer()
	{
		m_msgText.SetColor(m_noticeColor);
		m_msgText.SetCharacterSize(80f);
		// Uses the same below-1 split on readyForWarStatus as the button label.
		if (guild.readyForWarStatus < 1)
		{
			m_msgText.Text = "{guild_war_page_ready_for_war_no_office_msg}";
			m_noticeText.Text = "{guild_war_page_ready_for_war_no_office_notice}";
		}
		else
		{
			m_msgText.Text = "{guild_war_page_notready_for_war_no_office_msg}";
			m_noticeText.Text = "{guild_war_page_notready_for_war_no_office_notice}";
		}
	}

	private void ShowSmallGuild()
	{
		m_makeReadyForWarButton.gameObject.SetActive(false);
		m_msgText.SetColor(m_noticeColor);
		m_msgText.SetCharacterSize(60f);
		m_msgText.Text = "{Guild_Panel_War_Page_War_Cant_Join_Top_Message}";
		m_noticeText.Text = "{Guild_Panel_War_Page_War_Cant_Join_Bottom_Message}";
	}

	private void ShowMakeReadyForWar()
	{
		m_msgText.SetColor(m_actionColor);
		m_msgText.SetCharacterSize(80f);
		// The text follows IsParticipatingInWars, a different flag from the readyForWarStatus used
		// for the label, and the notice is left empty.
		if (guild.IsParticipatingInWars)
		{
			m_msgText.Text = "{guild_war_page_ready_for_war_notice}";
			m_noticeText.Text = string.Empty;
		}
		else
		{
			m_msgText.Text = "{guild_war_page_notready_for_war_notice}";
			m_noticeText.Text = string.Empty;
		}
	}

	private void ShowSeasonLock()
	{
		m_msgText.SetColor(m_noticeColor);
		m_msgText.SetCharacterSize(80f);
		m_msgText.Text = "{notification_seasonwaitforendtostart}";
		m_noticeText.Text = "{guild_war_page_season_lock_notice}";
	}

	private void ShowCantStartWar(long cooldown, string text)
	{
		m_msgText.SetColor(m_noticeColor);
		m_msgText.SetCharacterSize(80f);
		m_msgText.Text = text;
		m_noticeText.Text = string.Empty;
		// A zero or past end time leaves m_cooldownLeft untouched, so this alone never starts a
		// countdown.
		if (cooldown > GameManager.GetTimeNowInMiliseconds())
		{
			m_cooldownLeft = (cooldown - GameManager.GetTimeNowInMiliseconds()) / 1000f;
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
		m_msgText.SetColor(m_noticeColor);
		m_msgText.SetCharacterSize(80f);
		m_msgText.Text = "{Guild_Panel_War_Page_Waiting_Message}";
		m_noticeText.Text = "{please_wait}";
	}

	/// <summary>
	/// Trace: the cooldown drops below -0.5 s while m_showSoonMessage is false, so the soon text is
	/// shown and 15 s are loaded. Per-second notices are suppressed during that phase. When the 15
	/// s also run out, the War page is reopened and the flag is cleared.
	/// </summary>
	private void Update()
	{
		if (m_cooldownLeft.HasValue)
		{
			int previous = Mathf.RoundToInt(m_cooldownLeft.Value);
			this.m_cooldownLeft = m_cooldownLeft - Time.deltaTime;
			int secondsLeft = Mathf.RoundToInt(m_cooldownLeft.Value);
			if (secondsLeft < 0)
			{
				if (!m_showSoonMessage)
				{
					ShowWaitTillNextBattleTime();
					// Set after ShowWaitTillNextBattleTime because that call passes 0 as the end
					// time, which never starts a countdown on its own.
					m_cooldownLeft = 15f;
				}
				else
				{
					GuildPanelPopupBehaviour guildPanel = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Panel").GetComponent<GuildPanelPopupBehaviour>();
					guildPanel.ShowPage(GuildPanelPopupBehaviour.Page.War, true);
					m_showSoonMessage = false;
				}
			}
			else if (secondsLeft != previous && !m_showSoonMessage)
			{
				m_noticeText.SetText("{Guild_Panel_Lobby_Page_War_Info_Time_Left}", "$t", Model.WorldStats.ConvertSecondsToStringDHM(secondsLeft));
			}
		}
	}

	/// <summary>
	/// Reuses ShowCantStartWar for its styling and empty notice, then marks the soon phase so
	/// Update treats the next expiry differently.
	/// </summary>
	private void ShowWaitTillNextBattleTime()
	{
		ShowCantStartWar(0L, "{Guild_Panel_Lobby_Page_War_Info_War_Will_Start_Soon}");
		m_showSoonMessage = true;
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
