/*
 * Shows whether the player's guild takes part in wars, as a colored yes or no with matching text,
 * and shows the settings button only to players whose guild role is 1. Load keeps the guild so
 * OnSettings can pass it to the create-guild popup.
 */
using UnityEngine;
using SOLNOZO.Model;

public class ParticipationVariant : WarPageVariant{

    [SerializeField] private SpriteText m_stateText;
    [SerializeField] private SpriteText m_mainText;
    [SerializeField] private UIButton   m_settingsButton;
	[SerializeField] private WarPage    m_warPage;

    /// <summary>
    /// These colors are turned into strings and placed in front of the state text in Load.
    /// </summary>
    private readonly Color COLOR_RED = new Color(1f, 0.32f, 0.32f);
    private readonly Color COLOR_GREEN = new Color(0.32f, 1f, 0.32f);

    private Guild m_myGuild;

    #region WarPageVariant methods
    public override void Load(Guild guild){
        m_myGuild = guild;

        // A null guild counts as not participating.
        if(guild != null && guild.IsParticipatingInWars)
        {
			m_stateText.Text = ((Color)COLOR_GREEN).ToString() + "{yes}";
            m_mainText.Text = "{guild_war_page_participate_yestext}";
        }
        else
        {
			m_stateText.Text = ((Color)COLOR_RED).ToString() + "{no}";
            m_mainText.Text = "{guild_war_page_participate_notext}";
        }

        var playerData = GameManager.GetPlayerData();

        // Only role 1 gets the button. Null player data hides it.
        if(playerData != null && playerData.guildRole == 1)
        {
            m_settingsButton.gameObject.SetActive(true);
        }
        else
        {
            m_settingsButton.gameObject.SetActive(false);
        }
    }

    public override void OnWarDetails(){
        Debug.Log("Nothing should call ParticipationVariant.OnWarDetails()");
    }

    public override void OnWarParticipations()
    {
        // Go back to the variant that was shown before this one.
        m_warPage.ShowPreviousVariant();
    }
    #endregion

	#region buttons
    /** called when the settings button is clicked */
    public void OnSettings()
    {
        var createPopupBehaviour = GenericPopupBehaviour.GetPopup("Create Guild Panel").GetComponent<CreateGuildPanelPopupBehaviour>();
        var guildPopupBehaviour = GenericPopupBehaviour.GetPopup("Guild Panel").GetComponent<GuildPanelPopupBehaviour>();

        // The create popup opens on its war page with the guild stored by Load, and only after
        // that is the guild panel closed.
        createPopupBehaviour.Display(m_myGuild, GuildPanelPopupBehaviour.Page.War);
        guildPopupBehaviour.CloseWithoutFading();
    }
    #endregion
}
