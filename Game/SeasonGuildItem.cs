/*
 * Rows for guild season lists. SeasonGuildItem fills in name, score and a war status line, and
 * wires its two buttons by method name in Start. RankedSeasonGuildItem adds rank, reward, an
 * asynchronously loaded emblem and background tints that mark the player's guild. Subclasses must
 * call the protected Fill before anything reads m_guildData, since the status and the emblem
 * callback both depend on it.
 */
using System;
using SOLNOZO.Model;
using UnityEngine;

public class RankedSeasonGuildItem : SeasonGuildItem
{
	[SerializeField]
	private SpriteLoader m_emblem;
	[SerializeField]
	private SpriteText m_rank;
	[SerializeField]
	private SpriteText m_reward;
	/// <summary>
	/// All five background pieces get the same tint.
	/// </summary>
	[SerializeField]
	private SolidRect[] m_bgElements = new SolidRect[5];

	private static readonly Color m_regularBgColor = new Color(1f, 1f, 1f, 0.2f);
	private static readonly Color m_rewardedBgColor = new Color(0.8f, 1f, 0.8f, 0.35f);
	private static readonly Color m_playerBgColor = new Color(0.36f, 0.59f, 0.56f, 0.78f);

	/// <summary>
	/// The reward overload tints non-player rows green as rewarded, while the plain overload below
	/// uses a faint white; the player's guild gets its own colour either way.
	/// </summary>
	public void Fill(Guild guildData, Guild playerGuild, bool isActive, bool seasonLock, Action<int> showDetails, int rank, int reward)
	{
		m_reward.Text = reward + "$ge";
		GenericFill(guildData, playerGuild, isActive, seasonLock, showDetails, rank);

		bool isPlayerGuild = (playerGuild != null) && (guildData.Id == playerGuild.Id);

		foreach (SolidRect element in m_bgElements)
		{
			element.SetColor(isPlayerGuild ? m_playerBgColor : m_rewardedBgColor);
		}

		
	}

	public void Fill(Guild guildData, Guild playerGuild, bool isActive, bool seasonLock, Action<int> showDetails, int rank)
	{
		GenericFill(guildData, playerGuild, isActive, seasonLock, showDetails, rank);

		bool isPlayerGuild = (playerGuild != null) && (guildData.Id == playerGuild.Id);

		foreach (SolidRect element in m_bgElements)
		{
			element.SetColor(isPlayerGuild ? m_playerBgColor : m_regularBgColor);
		}
	}

	private void GenericFill(Guild guildData, Guild playerGuild, bool isActive, bool seasonLock, Action<int> showDetails, int rank)
	{
		this.Fill(guildData, playerGuild, isActive, seasonLock, showDetails);
		// OnEmblemLoaded reads m_guildData when it runs, not when Load was called.
		m_emblem.Load(OnEmblemLoaded);
		m_rank.Text = rank.ToString();
	}

	private void OnEmblemLoaded(GameObject emblem)
	{
		// The loaded emblem must contain a child named Icon; its frame column is the guild's
		// emblem id.
		PackedSprite icon = emblem.transform.Find("Icon").GetComponent<PackedSprite>();
		icon.SetFrame(m_guildData.EmblemId, 0);
	}
}

public class SeasonGuildItem : MonoBehaviour
{
	[SerializeField]
	protected SpriteText m_name;

	[SerializeField]
	protected SpriteText m_points;

	[SerializeField]
	protected SpriteText m_status;

	[SerializeField]
	private UIButton m_details;

	[SerializeField]
	private UIButton m_warDetails;

	private Action<int> m_showDetails;
    protected Guild m_guildData;

	#region Unity lifecycle
	void Start()
	{
		// The buttons invoke their handlers by method name, so renaming OnDetails or OnWarDetails
		// would break this wiring.
		m_details.scriptWithMethodToInvoke = this;
		m_details.methodToInvoke = "OnDetails";

		m_warDetails.scriptWithMethodToInvoke = this;
		m_warDetails.methodToInvoke = "OnWarDetails";
	}
	#endregion

	#region Public methods
	protected void Fill(Guild guildData, Guild playerGuild, bool isActive, bool seasonLock, Action<int> showDetails)
	{
		this.m_guildData = guildData;
		this.m_showDetails = showDetails;

		this.m_name.Text = guildData.Name;
		this.m_points.Text = guildData.Score.ToString();

		this.SetStatus(playerGuild, isActive, seasonLock);
	}
	#endregion

	#region Private methods
	private void SetStatus(Guild playerGuild, bool isActive, bool seasonLock)
	{
		// Both timers convert ticks to milliseconds, subtract the game clock and convert to
		// seconds; a value at or below zero means that period is over.
		int secondsToShieldEnd = (int)((m_guildData.ProtectionTimeStamp.Ticks / 10000L - GameManager.GetTimeNowInMiliseconds()) / 1000L);
		int secondsToArenaEnd = (int)((m_guildData.CooldownTimeStamp.Ticks / 10000L - GameManager.GetTimeNowInMiliseconds()) / 1000L);

		bool isPlayerGuild = (playerGuild != null) && (m_guildData.Id == playerGuild.Id);
		bool showDetails = false;

		// Branch order sets priority. Under the old wars feature, the player's own cooldown and
		// then any protection shield take precedence over war state; a shielded guild with 90
		// seconds left shows protection even while at war.
		if(FeatureExtensions.IsEnabled(Feature.RunOldWars, GameManager.Instance.PlayerData.AbGroup))
		{
			if (secondsToArenaEnd > 0 && isPlayerGuild != false)
			{ 
				this.m_status.Text = "{Guild_Panel_War_Page_Cooldown_Left}\n" + WorldStats.ConvertSecondsToString(secondsToArenaEnd);
			}
			else if (secondsToShieldEnd > 0)
			{ 
				this.m_status.Text = "{Guild_Panel_War_Page_Protection_Left}\n" + WorldStats.ConvertSecondsToString(secondsToShieldEnd);
			}
			else if ((!isPlayerGuild && m_guildData.currentWarId > 0) || !isActive)
			{
				this.m_status.SetText("{Guild_Panel_War_Page_War_Info_At_War_With_XXX}", "$g", m_guildData.currentWarEnemyName);
			}
			else if (isPlayerGuild && playerGuild.currentWarId > 0)
			{
				// While the player's war is running, the status text is replaced by the war
				// details button; after the war ends but before currentWarId clears, the row waits
				// for a result.
				if (playerGuild.IsAtWar(GameManager.GetTimeNowInMiliseconds()))
				{ 
					showDetails = true;
				}
				else
				{ 
					this.m_status.Text = "{Guild_Panel_Lobby_Page_War_Info_Wait_For_Result}";
				}
			}
			else if (seasonLock)
			{
				this.m_status.Text = "{Guild_Panel_War_Page_War_Info_End_Of_Season_Lock}";
			}
			else
			{
				this.m_status.Text = "{Guild_Panel_War_Page_War_Info_Ready_For_War}";
			}
		}
		else
		{
			if ((!isPlayerGuild && m_guildData.currentWarId > 0) || !isActive)
			{ 
				this.m_status.SetText("{Guild_Panel_War_Page_War_Info_At_War_With_XXX}", "$g", m_guildData.currentWarEnemyName);
			}
			else if (isPlayerGuild && playerGuild.currentWarId > 0)
			{
				if(playerGuild.IsAtWar(GameManager.GetTimeNowInMiliseconds()))
				{
					showDetails = true;
				}
				else
				{ 
					this.m_status.Text = "{Guild_Panel_Lobby_Page_War_Info_Wait_For_Result}";
				}
			}
			else if (seasonLock)
			{
				this.m_status.Text = "{Guild_Panel_War_Page_War_Info_End_Of_Season_Lock}";
			}
			else if (m_guildData.readyForWarStatus < 1)
			{
				this.m_status.Text = "{Guild_Panel_War_Page_War_Info_Not_Participating_In_Wars}";
			}
			else
			{
				this.m_status.Text = "{Guild_Panel_War_Page_War_Info_Ready_For_War}";
			}
		}
		// Exactly one of the details button and the status text is visible.
		m_warDetails.gameObject.SetActive(showDetails);
		m_status.gameObject.SetActive(!showDetails);
	}

	private void OnDetails()
	{
		if (m_guildData != null)
		{
			// The callback set in Fill receives the guild id; nothing happens before Fill has run.
			m_showDetails(m_guildData.Id);
		}
	}

	private void OnWarDetails()
	{
		// Opens the guild panel directly on its war page.
		GameObject popup = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Panel");
		GuildPanelPopupBehaviour guildPanelBehaviour = popup.GetComponent<GuildPanelPopupBehaviour>();
		guildPanelBehaviour.ShowPage(GuildPanelPopupBehaviour.Page.War, true);
	}

    #endregion
}
