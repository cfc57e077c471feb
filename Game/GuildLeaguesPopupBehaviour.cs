/*
 * Shows the guild league list in a popup. Start points the close button at OnClose and the help
 * button at OnHelp. The first Display builds one row per league and later calls reuse those rows.
 * OnHelp closes this popup and opens the guild wars page of the help panel.
 */
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class GuildLeaguesPopupBehaviour : GenericPopupBehaviour
{
    [SerializeField]
    private Transform m_leaguesHolder = null;   
    [SerializeField]
    private GameObject m_leaguesPrefab = null; 
    [SerializeField]
    private UIButton m_helpButton = null; 
    private bool m_initializedElements = false;
    
    public void Start()
    {
        base.Start();

        CloseButton.GetComponent<UIButton>().scriptWithMethodToInvoke = null;
        CloseButton.GetComponent<UIButton>().SetValueChangedDelegate(OnClose);
        m_helpButton.SetValueChangedDelegate(OnHelp);
    }
    
    public override void Display()
    {
        base.Display();
        
        List<GuildLeagueStats> leagues = WorldStats.GetInstance().GetGuildLeagueStats();
        
        if (!m_initializedElements)
        {
            m_initializedElements = true;
            float weightSum = WorldStats.GetInstance().GetGuildLeagueStatsWeightSum();
            float elementHeight = 0;
            float percentageOffset = 0;
            // The loop runs backwards, so the last league gets display position 1 at y 0 and each
            // later row sits 90 units lower. Each row's offset is the sum of the percentages of
            // the rows above it: if the first row holds 0.1 of the guilds, the second row receives
            // 10.
            for (int i = leagues.Count - 1; i >= 0; --i)
            {
                GuildLeaguesListItemBehaviour element = ((GameObject)GameObject.Instantiate(m_leaguesPrefab)).GetComponent<GuildLeaguesListItemBehaviour>();
                element.transform.parent = m_leaguesHolder;
                element.transform.localPosition = new Vector3(0, elementHeight , 0);
                element.transform.localScale = new Vector3(1, 1, 1);
                element.Init(leagues[i], leagues.Count - i, percentageOffset, weightSum);
                percentageOffset += leagues[i].GetPercentageOfGuilds(weightSum) * 100;
                elementHeight -= 90f;
            }
        }
        
    }
    
    public void OnClose(IUIObject obj)
    {
        CloseWithoutFading();
    }
    public void OnHelp(IUIObject obj)
	{
        // The close callback is cleared before closing, so switching to help does not trigger it.
        OnCloseEvent = null;
		CloseWithoutFading();
        GenericPopupBehaviour.GetPopup("Help Panel").GetComponent<HelpPopupBehaviour>().Display(HelpPopupBehaviour.Page.GuildWars);
	}
}
