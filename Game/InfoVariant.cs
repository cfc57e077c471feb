/*
 * Fills the war page's info panel for a guild. Load reads the player's war data and the guild's
 * cooldown and protection timestamps. It sets the compass count and shows exactly one of a cap
 * label, a season-lock label or a stars progress bar. It then picks one message state by a fixed
 * priority. Each Show method sets the find button's visibility and the message and notice texts,
 * and the two timed states store the seconds left in m_cooldownLeft. Update counts that value down
 * every frame and reopens the guild panel's War page once it runs out.
 */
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

	/// <summary>
	/// Clearing m_cooldownLeft here means a reload that lands in a non-timed state stops any
	/// countdown left from an earlier load.
	/// </summary>
	public override void Load(Guild guild)
	{
		this.guild = guild;
		// The button calls FindOpponents on m_warPage by a method name given as a string, so
		// renaming that method breaks the link without a compile error.
		m_findButton.scriptWithMethodToInvoke = m_warPage;
		m_findButton.methodToInvoke = "FindOpponents";
		m_cooldownLeft = null;
		// Without a GameManager instance nothing below runs, and the panel keeps whatever texts it
		// had before.
		if (!(GameManager.Instance == null))
		{
			Player playerData = GameManager.GetPlayerData();
			// Both flags compare a stored timestamp in milliseconds with the current time; a
			// timestamp equal to now or in the past gives false.
			bool onCooldown = Model.DateTimeExtension.GetTotalMiliseconds(guild.CooldownTimeStamp) > GameManager.GetTimeNowInMiliseconds();
			bool underProtection = Model.DateTimeExtension.GetTotalMiliseconds(guild.ProtectionTimeStamp) > GameManager.GetTimeNowInMiliseconds();
			// Defaults used when the player has no war data: 0 of 3 stars and 0 compasses.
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
			// Season lock counts for the compass widgets only while no guild war is active. With
			// the cap taking precedence, exactly one of the three widgets below is shown.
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
				// Float division gives the fill fraction, e.g. 2 earned of 3 gives about 0.667 and
				// the text 2/3 followed by the $st token.
				m_nextCompassProgress.Value = starsEarned / (float)starsToNextLevel;
				m_nextCompassProgress.Text = starsEarned + "/" + starsToNextLevel + "$st";
			}
			// The first matching condition wins: a too-small guild masks even an ongoing war, and
			// cooldown is checked before protection. This season-lock check, unlike the one above,
			// ignores whether a guild war is active. Only a guildRole above 0 reaches the state
			// with the visible find button.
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
		// Every state except ShowFindOpponents hides the find button.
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

	/// <summary>
	/// A countdown starts only if the end time is still ahead, converting milliseconds to seconds,
	/// e.g. an end 90 200 ms away gives 90.2. The notice stays empty until Update sees the rounded
	/// second change, so with 90.2 (rounding to 90) the first text, 89, appears once the value
	/// drops below 89.5.
	/// </summary>
	private void ShowCantStartWar(long cooldown, string text)
	{
		m_findButton.gameObject.SetActive(false);
		m_msgText.SetColor(m_noticeColor);
		m_msgText.SetCharacterSize(80f);
		m_msgText.Text = text;
		m_noticeText.Text = string.Empty;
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
		m_findButton.gameObject.SetActive(false);
		m_msgText.SetColor(m_noticeColor);
		m_msgText.SetCharacterSize(80f);
		m_msgText.Text = "{Guild_Panel_War_Page_Waiting_Message}";
		m_noticeText.Text = "{please_wait}";
	}

	/// <summary>
	/// The value is rounded before and after subtracting the frame time, so the notice is rewritten
	/// only when the whole-second value changes. Once the remaining time falls below -0.5 s the
	/// rounded value is negative, and the guild panel's War page is shown again.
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
				Debug.LogWarning("trueTime < 0");
				GuildPanelPopupBehaviour guildPanel = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Panel").GetComponent<GuildPanelPopupBehaviour>();
				guildPanel.ShowPage(GuildPanelPopupBehaviour.Page.War, true);
			}
			else if (secondsLeft != previous)
			{
				m_noticeText.SetText("{Guild_Panel_Lobby_Page_War_Info_Time_Left}", "$t", Model.WorldStats.ConvertSecondsToStringDHM(secondsLeft));
			}
		}
	}

	/// <summary>
	/// Both overrides hand navigation to m_warPage, which switches to another variant.
	/// </summary>
	public override void OnWarDetails()
	{
		m_warPage.ShowDetailsVariant();
	}

	public override void OnWarParticipations()
	{
		m_warPage.ShowParticipationVariant();
	}
}
