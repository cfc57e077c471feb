/*
 * Side button for the current guild quest. Init copies the quest's colours onto the sprites and
 * label, takes its name, and passes the quest end time to the base Init.
 */
using SOLNOZO.Model;
using UnityEngine;

public class GuildQuestSideButtonController : SideButtonController
{
    long _questTotalDuration;

    public PackedSprite QuestShineTop;
    public PackedSprite QuestShineBottom;
    public PackedSprite QuestIconRim;
    public PackedSprite QuestCircle;


    public void Init()
    {
        GuildQuestInfo info = GameManager.Instance.CurrentGuildQuest;

        QuestShineTop.SetColor(info.m_shineTopColor);
        QuestShineBottom.SetColor(info.m_shineBottomColor);
        QuestCircle.SetColor(info.m_circleColor);
        QuestIconRim.SetColor(info.m_bannerColor);
        Name.SetColor(info.m_textColor);

        _buttonName = info.m_name.ToString();

        // .NET ticks are 100 ns, so dividing by 10000 gives milliseconds; e.g. one second is
        // 10,000,000 ticks, which becomes 1000.
        Init(GameManager.Instance.CurrentGuildQuestEndTime.Ticks / 10000L, "$value");
    }
}
