/*
 * Shows an opposing guild in a guild war and lets the player pick one of its members to attack or
 * scout. Display fills the header from the war record, then requests the guild data and, unless an
 * opponent list is already cached in player data, the members' war data. Both replies return to
 * one handler that tells them apart by request method. Only once both the guild and the opponent
 * list are present does FillList build, sort and fill the scroll list. A list entry's button leads
 * to OnScoutAttack, which checks tickets, troops and protection in that order before loading a
 * scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SOLNOZO.Model;

public class GuildAttackPanelBehaviour : GenericPopupBehaviour
{
    [SerializeField]
    private UIScrollList m_selectableList; // Scrollable List
    [SerializeField]
    private SpriteText m_title; // Guild name
    [SerializeField]
    private SpriteText m_members; // Guild members
    [SerializeField]
    private SpriteText m_crowns; // Guild crowns
    [SerializeField]
    private SpriteText m_warPoints; // Guild WarPoints
    [SerializeField]
    private SpriteText m_compasses; // Guild Compasses remaining
    [SerializeField]
    private SpriteText m_bonus; // Guild Bonus
    [SerializeField]
    private PackedSprite m_emblem;
    /// <summary>
    /// Holds the child sprite of the cloned emblem, whose frame shows the guild emblem; set when
    /// the downloaded icon holder arrives.
    /// </summary>
    PackedSprite m_emblemIcon;

    [SerializeField]
    private GameObject m_listItemPrefab; // Prefab that describes one player's attack option

    private Guild m_guild; // Guild from database
    private GuildWar m_war;

    private int m_enemyId;

    /// <summary>
    /// The opponent list lives in the player's war data rather than on this panel, so it outlasts a
    /// single opening and is reused instead of being requested again; FillList sorts it in place.
    /// </summary>
    private List<GuildDataRequest.GuildMemberWithWarData> WarDatas
    {
        get
        {
            return GameManager.GetPlayerData().War.GuildFightOpponents;
        }
        set
        {
            GameManager.GetPlayerData().War.GuildFightOpponents = value;
        }
    }


    /// <summary>
    /// Per-member values for the three attack slots, index 0 to 2, built by GetVisualsForMember.
    /// </summary>
    private class MemberVisualization
    {
        public int[] StarsEarned { get; set; }
        public int[] PointsRemaining { get; set; }
        public bool[] IsEnabled { get; set; }
    }

    [SerializeField]
    private GameObject m_loading;

    /// <summary>
    /// Update re-aligns the list camera every frame only while this is true; PanelTransitionEnd
    /// sets it false.
    /// </summary>
    private bool AdaptCameras = false;

    [SerializeField]
    private UIButton m_warPointsHelpButton;

    public void Display(GuildWar war)
    {
        m_war = war;
        // Runs the inherited popup display before the header and the requests are set up.
        Display();



        // Once the opening transition ends, PanelTransitionEnd aligns the list camera with the
        // scroll list.
        gameObject.GetComponent<UIPanel>().AddTempTransitionDelegate(PanelTransitionEnd);

        // The loading indicator stays up and the list stays hidden until FillList runs.
        m_loading.SetActive(true);
        m_selectableList.gameObject.SetActive(false);

        m_title.Text = war.oponentGuildName;
        // Member count and crowns are placeholders until the guild data reply replaces them.
        m_members.Text = "0";
        m_crowns.Text = "$cr";

        m_warPoints.Text = m_war.oponentGuildScore.ToString();
        m_compasses.Text = GameManager.GetPlayerData().War.TicketsCurrent + "$co";

        m_warPointsHelpButton.scriptWithMethodToInvoke = this;

        SetBonusValue();

        // The members' war data is only fetched when no opponent list is cached, so in that case
        // the guild reply alone triggers the fill.
        GameManager.Instance.GetNetworkManager().GetGuildData(war.oponentGuildId, OnGuildDataRequestCompleteHandler);
        if (WarDatas == null)
        {
            GameManager.Instance.GetNetworkManager().GetGuildWarMemberWarData(m_war.oponentGuildId, OnGuildDataRequestCompleteHandler);
        }
    }

    /// <summary>
    /// Failed replies are ignored, leaving the loading indicator up. The "ggd" reply sets the
    /// header and starts the emblem download; the "ggmwd" reply caches the opponent list. Each then
    /// tries to fill the list, which only goes ahead once both are present, whichever arrives
    /// first.
    /// </summary>
    public void OnGuildDataRequestCompleteHandler(GuildDataRequest req)
    {
        if (req.Result == Request.ResultType.Success)
        {
            if (req.Method == "ggd")
            {
                m_guild = req.GuildData;

                m_title.Text = m_guild.Name;
                m_members.Text = m_guild.MembersCount.ToString();
                m_crowns.Text = m_guild.Crowns + " $cr";

                // The icon holder arrives later through InitEmblemInGuildJoin, with m_emblem as
                // the placeholder.
                GameManager.Instance.resourceManager.RegisterSpriteToUpdate(m_emblem.gameObject, "IconHolder",
InitEmblemInGuildJoin);

                UpdateGuildMembersScores();
            }
            else if (req.Method == "ggmwd")
            {
                WarDatas = req.membersWarData;
                UpdateGuildMembersScores();
            }

        }
    }


    public void UpdateGuildMembersScores()
    {

        // Does nothing until both the guild and the opponent list exist, or while the panel object
        // is inactive.
        if (m_guild == null || WarDatas == null || !gameObject.activeSelf)
        {
            return;
        }

        // Unity's overloaded comparison makes this false once the component has been destroyed, so
        // no coroutine is started on a destroyed panel.
        if (this != null)
            this.StartSecureCoroutine(FillList());
    }

    /// <summary>
    /// Resizes the scroll list to the opponent count, adding items at the end and removing surplus
    /// from the front, then sorts the opponents by level and fills each item. It pauses after every
    /// fifth item: after index 4 it waits 0.5 s, after 9, 14 and later ones 0.05 s.
    /// </summary>
    public IEnumerator FillList()
    {
        if (!gameObject.activeSelf)
        {
            yield break;
        }

        m_loading.SetActive(false);
        m_selectableList.gameObject.SetActive(true);

        AddMissingListElements();

        while (m_selectableList.Count > WarDatas.Count)
        {
            m_selectableList.RemoveItem(0);
        }

        // Sorting comes after resizing but before filling, so the index i given to each item's
        // Init is a position in the sorted list, the same list OnScoutAttack indexes.
        WarDatas.Sort((GuildDataRequest.GuildMemberWithWarData a, GuildDataRequest.GuildMemberWithWarData b) =>
            WorldStats.CompareObject(a, b, member => member.Level)
        );

        for (int i = 0; i < WarDatas.Count; i++)
        {
            SetWarMemberDetails(i);
            if ((i + 1) % 5 == 0)
            {
                yield return new WaitForSeconds(i > 5 ? 0.05f : 0.5f);
            }
        }
    }

    private void SetBonusValue()
    {
        // The bonus depends only on the player's own town hall level, not on the opponent.
        m_bonus.SetText("+$val", "$val", GuildWar.GetBonusTHPoints(GameManager.GetPlayerData().GetTownhallLevel()).ToString(), false);
    }

    private void AddMissingListElements()
    {
        while (m_selectableList.Count < WarDatas.Count)
        {
            GameObject entity = Instantiate(m_listItemPrefab) as GameObject;
            m_selectableList.AddItem(entity);
        }
    }

    /// <summary>
    /// Fills one list item, returning silently when the item or its object is missing. It also
    /// writes the points remaining per slot and the current difficulty back onto the shared member
    /// data. The last flag passed to Init is true when the difficulty is 2 or lower.
    /// </summary>
    private void SetWarMemberDetails(int i)
    {
        if (m_selectableList.GetItem(i) == null)
        {
            return;
        }

        GameObject listItemGO = m_selectableList.GetItem(i).gameObject;
        if (listItemGO == null)
        {
            return;
        }

        GuildAttackListItemBehaviour listItem = listItemGO.GetComponent<GuildAttackListItemBehaviour>();
        var memberWarData = WarDatas[i];
        var visuals = GetVisualsForMember(memberWarData);
        memberWarData.MaxPointsToGet = visuals.PointsRemaining;
        memberWarData.CurrentDifficulty = GameManager.GetPlayerData().War.GetDifficulty(memberWarData.ID);
        listItem.Init(
            i, memberWarData.Level, memberWarData.Name, memberWarData.War.TownhallLevelOnStart,
            visuals.StarsEarned[0], visuals.PointsRemaining[0], visuals.IsEnabled[0],
            visuals.StarsEarned[1], visuals.PointsRemaining[1], visuals.IsEnabled[1],
            visuals.StarsEarned[2], visuals.PointsRemaining[2], visuals.IsEnabled[2],
            GameManager.GetPlayerData().War.GetDifficulty(memberWarData.ID) <= 2,
            OnScoutAttack);
    }

    /// <summary>
    /// Reads the stars already earned on this member in each slot. A slot is enabled only when it
    /// has no stars and, for slots 1 and 2, the previous slot has at least one, so slots unlock in
    /// order: stars {2,0,0} give enabled {false,true,false}. Points remaining per slot are the
    /// maximum winnable between the player's town hall and the member's town hall at war start,
    /// minus the points already won with the earned stars.
    /// </summary>
    private MemberVisualization GetVisualsForMember(GuildDataRequest.GuildMemberWithWarData memberWarData)
    {
        var starsEarned = GameManager.GetPlayerData().War.GetStarsEarnedOnPlayer(memberWarData.ID);

        int rival1Th = GameManager.GetPlayerData().townHall.level.Get();
        int rival2Th = memberWarData.War.TownhallLevelOnStart;

        return new MemberVisualization()
        {
            IsEnabled = new bool[] {
                starsEarned[0] < 1,
                (starsEarned[1] < 1 && starsEarned[0] > 0),
                (starsEarned[2] < 1 && starsEarned[1] > 0),
            },
            StarsEarned = new int[] {
                starsEarned[0],
                starsEarned[1],
                starsEarned[2]
            },
            PointsRemaining = new int[] {
                GuildWar.GetMaxPointsToWin( rival1Th,rival2Th, true, 0, null) - GuildWar.CalculatePointsToWin( 0, rival1Th, rival2Th, starsEarned[0],true,0,1),
                GuildWar.GetMaxPointsToWin( rival1Th,rival2Th, true, 1, null) - GuildWar.CalculatePointsToWin( 0, rival1Th, rival2Th, starsEarned[1],true,1,1),
                GuildWar.GetMaxPointsToWin( rival1Th,rival2Th, true, 2, null) - GuildWar.CalculatePointsToWin( 0, rival1Th, rival2Th, starsEarned[2],true,2,1)
            }
        };
    }

    /// <summary>
    /// Update EZGUI stuff to support different aspect ratios. To be called on Update cycle.
    /// </summary>
    public void Update()
    {
        // The base update runs every frame; camera alignment only while AdaptCameras is set.
        if (AdaptCameras)
        {
            Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), m_selectableList);
        }
        base.Update();
    }

    /// <summary>
    /// A normal close returns to the guild panel on its War page.
    /// </summary>
    public override void Close()
    {
        Close(false);
    }
    /// <summary>
    /// Hides the list before the base close, then looks up the guild panel by name and either
    /// closes it too or reshows it on the War page.
    /// </summary>
    private void Close(bool closeParent)
    {
        m_selectableList.gameObject.SetActive(false);
        base.Close();

        GuildPanelPopupBehaviour panel = (GenericPopupBehaviour.GetPopup("Guild Panel").GetComponent<GuildPanelPopupBehaviour>());

        if (closeParent)
        {
            panel.Close();
        }
        else
        {
            panel.Display(GuildPanelPopupBehaviour.Page.War, true);
        }
    }

    public void OnWarPointsHelp()
    {
        DetailsPopupBehaviour.DisplayDetails("{guild_attack_warpoints_help}");
    }


    /// <summary>
    /// The button's Data is used as a position into the opponent list and stored as
    /// CurrentOpponentId, while the member's ID goes to m_enemyId for the callbacks. Without
    /// tickets a visit is offered instead; without troops both panels close and recruitment is
    /// shown; with protection a confirmation comes before the attack scene loads.
    /// </summary>
    public void OnScoutAttack(IUIObject obj)
    {
        int memberKey = (int)(obj as IEZDragDrop).Data;

        GameManager.GetPlayerData().War.CurrentOpponentId = memberKey;

        m_enemyId = WarDatas[memberKey].ID;

        if (GameManager.GetPlayerData().War.TicketsCurrent < 1)
        {
            // This panel closes before the message appears; CloseCallback redisplays it.
            CloseWithoutFading();
            MessagePopupBehaviour.DisplayMessage("{message_no_tickets_title}", "{message_no_tickets_text}", "{ok}", NoTicketsCallback, CloseCallback, gameObject.layer);
            return;
        }

        if (GameManager.GetPlayerData().GetTotalTroopsCountThatCanFight() == 0)
        {
            Close(true);
            ImportantGameObjectHolder.editMapManager.ShowRecruitTroopsBeforeFight();
            return;
        }

        if (GameManager.GetPlayerData().IsProtected())
        {
            MessagePopupBehaviour.DisplayMessage("{message_activeprotection_title}", "{message_activeprotection_text}", "{yes}", RemoveProtectionConfirmationCallback, LayerMask.NameToLayer("Top"));
            MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -2.8f, 0, 1, true, string.Empty, LayerMask.NameToLayer("Top"));
        }
        else
        {
            this.StartSecureCoroutine(GameManager.Instance.LoadAttackModeSceneWithWarBattleDataWithDelay(m_enemyId, m_war));
            MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -3.5f, -1, 1, true, "{fade_searching}", LayerMask.NameToLayer("Top"));
        }
    }

    /// <summary>
    /// Continues to the same attack load as the unprotected path, using the ID stored by
    /// OnScoutAttack.
    /// </summary>
    private void RemoveProtectionConfirmationCallback(object obj)
    {
        MessagePopupBehaviour.Dismiss();

        this.StartSecureCoroutine(GameManager.Instance.LoadAttackModeSceneWithWarBattleDataWithDelay(m_enemyId, m_war));
        MapManager.FadeBlackBackground(-1, -1, -1, -1, 0.6f, -1, true, "{fade_searching}", LayerMask.NameToLayer("Top"));
    }

    /// <summary>
    /// With no tickets left, fetches the chosen member's player data so the base can be visited
    /// instead of attacked.
    /// </summary>
    private void NoTicketsCallback(object obj)
    {
        MessagePopupBehaviour.Dismiss();

        MapManager.FadeBlackBackground(0.6f, 1f, 0.4f, -3.5f, -1, 1, true, "{loading} ", LayerMask.NameToLayer("Top"));
        GameManager.Instance.GetNetworkManager().GetPlayerData(m_enemyId, OnPlayerDataRequestCompleteHandler);
    }

    private void CloseCallback(object obj)
    {
        MessagePopupBehaviour.Dismiss();
        Display();
    }

    /// <summary>
    /// A successful "gpd" reply loads the visit scene through a coroutine started on the
    /// GameManager instance rather than on this panel; a failure shows the request's error message.
    /// </summary>
    public void OnPlayerDataRequestCompleteHandler(PlayerDataRequest req)
    {
        if (req.Result == Request.ResultType.Success)
        {
            if (req.Method == "gpd")
            {
                GameManager.Instance.StartSecureCoroutine(GameManager.Instance.LoadAttackModeSceneForVisitWithDelay(req.PlayerData));
            }
        }
        else
        {
            MessagePopupBehaviour.DisplayMessage("{Error}", req.ErrorMessage, "{ok}", null, gameObject.layer);
        }
    }

    /// <summary>
    /// Download callback for the emblem, ignored while the panel is hidden. Clones the icon holder
    /// into the placeholder's parent, copies position, scale and layer to the clone and its first
    /// child, sets the emblem frame when the guild is known, and swaps m_emblem for the clone so a
    /// later download replaces it again.
    /// </summary>
    public void InitEmblemInGuildJoin(GameObject placeholder, GameObject iconHolder)
    {
        if (!isVisible)
            return;

        // Genera un nuevo emblema por instancia
        GameObject emblem = Instantiate(iconHolder) as GameObject;

        // Asigna el emblema al panel
        emblem.transform.parent = placeholder.transform.parent;
        emblem.transform.localPosition = placeholder.transform.localPosition;
        emblem.transform.localScale = placeholder.transform.localScale;
        emblem.gameObject.layer = placeholder.gameObject.layer;
        emblem.transform.GetChild(0).gameObject.layer = placeholder.gameObject.layer;
        // Cambia el frame del emblema
        m_emblemIcon = emblem.transform.GetChild(0).GetComponent<PackedSprite>();
        if (m_guild != null)
            m_emblemIcon.SetFrame(m_guild.EmblemId);
        // Unparenting takes the old emblem out of the hierarchy at once, since Destroy only
        // removes it at the end of the frame.
        m_emblem.transform.parent = null;
        Destroy(m_emblem.gameObject);
        m_emblem = emblem.GetComponent<PackedSprite>();

    }

    /// <summary>
    /// Called when the opening transition ends: stops per-frame alignment and aligns the list
    /// camera one last time.
    /// </summary>
    public void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
    {
        var listCamera = Device.GetCamera(Device.Cameras.List);
        AdaptCameras = false;
        Device.AdjustListCameraToDestination(listCamera, m_selectableList);
    }
}
