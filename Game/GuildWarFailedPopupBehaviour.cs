/*
 * Explains why a guild war could not be started. Display picks the message for the reason and
 * remembers that reason. Close then uses it to decide whether the Guild Panel popup is closed or
 * sent back to its War page.
 */
using UnityEngine;

public class GuildWarFailedPopupBehaviour : GenericPopupBehaviour
{
    public enum FailureReason
    {
        YouAtWar,
        OpponentAtWar,
        NoGuildsFoundForWar,
        YouHaveProtection,
        YouHaveCooldown,
        Other
    }

    [SerializeField]
    private SpriteText m_Content;
    private FailureReason m_lastReason;

    public void Display(FailureReason reason)
    {
        // Every FailureReason value has its own message, so no case leaves m_Content unchanged.
        switch (reason)
        {
            case FailureReason.YouAtWar:
                m_Content.Text = "{guild_you_at_war}";
                break;

            case FailureReason.OpponentAtWar:
                m_Content.Text = "{guild_opponent_at_war}";
                break;

            case FailureReason.Other:
                m_Content.Text = "{guild_failed_war}";
                break;

            case FailureReason.NoGuildsFoundForWar:
                m_Content.Text = "{guild_war_search_failed}";
                break;

            case FailureReason.YouHaveCooldown:
                m_Content.Text = "{guild_war_you_have_cooldown}";
                break;

            case FailureReason.YouHaveProtection:
                m_Content.Text = "{guild_war_you_have_protection}";
                break;
        }

        m_lastReason = reason;
        DisplayWithoutAppearing();
    }

    public override void Close()
    {
        CloseWithoutFading();
        // YouAtWar and NoGuildsFoundForWar close the guild panel. Every other reason falls under
        // the default label, which shares the OpponentAtWar branch and reopens the War page.
        switch (m_lastReason)
        {
            case FailureReason.YouAtWar:
            case FailureReason.NoGuildsFoundForWar:
                GenericPopupBehaviour.GetPopup("Guild Panel").GetComponent<GuildPanelPopupBehaviour>().Close();
                break;

            default:
            case FailureReason.OpponentAtWar:
                GenericPopupBehaviour.GetPopup("Guild Panel").GetComponent<GuildPanelPopupBehaviour>().ShowPage(GuildPanelPopupBehaviour.Page.War, true);
                break;
        }
    }
}
