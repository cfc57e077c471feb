/*
 * Lets the player confirm declaring war on another guild, showing the expected crowns and gem
 * rewards and the crowns that could be lost. Display must run first: it stores the player's guild
 * and the opponent's id, emblem and bucket placement, which CalculateRewards and the confirm
 * handler read later. Confirming checks the season lock, sends the create-war request and
 * immediately runs the caller's onWarStarting callback. The popup then closes, and
 * OnGuildWarCreated handles the server's answer by closing the guild panel on success or opening a
 * failure popup that names the reason.
 */
using UnityEngine;
using SOLNOZO.Model;

public class GuildWarsStart : GenericPopupBehaviour {

    public SpriteText Warning;
    public SpriteText GuildName;
    public SpriteText CrownsReward;
    public SpriteText GemReward;
    public SpriteText CrownsToLose;
    public PackedSprite GuildEmblem;
    public UIButton ConfirmButton;
    public UIButton CancelButton;

    private Guild playersGuild;
    private int oponentGuildId;
    private int oponentGuildEmblem;
    private int oponentGuildScore;
    private float guildPlaceInBucketSize;
    private System.DateTime endOfSeason;
    private System.Action onWarStarting;

    public void Start()
    {
        CancelButton.SetValueChangedDelegate(OnCancelButton);
        ConfirmButton.SetValueChangedDelegate(OnConfirmButton);
        // The close button calls CloseWithoutFading by method name, so it closes the same way as
        // Cancel and Confirm.
        CloseButton.GetComponent<UIButton>().methodToInvoke = "CloseWithoutFading";
        base.Start();
    }

    public void Display(Guild playersGuild, bool isProtected, float guildPlaceInBucketSize, string guildName, int oponentGuildEmblem, int oponentGuildId, int oponentGuildScore, System.Action onWarStarting)
    {
        this.oponentGuildId = oponentGuildId;
        this.oponentGuildEmblem = oponentGuildEmblem;
        this.oponentGuildScore = oponentGuildScore;
        this.playersGuild = playersGuild;
        this.guildPlaceInBucketSize = guildPlaceInBucketSize;
        this.onWarStarting = onWarStarting;

        GuildName.Text = guildName;
        // The name is centred, so its left edge is at minus half its width, and the emblem is
        // placed there; a name 4 units wide puts the emblem at x = -2.
        GuildEmblem.transform.localPosition = new Vector3(
            GuildName.GetWidth(guildName) * -0.5f, //font is aligned in the center
            GuildEmblem.transform.localPosition.y,
            GuildEmblem.transform.localPosition.z);
        endOfSeason = WorldStats.GetInstance().CalculateCurrentSeasonEndDateTime();

        if (isProtected)
        {
            Warning.Text = "{Start_Guild_War_Warning}";
        }
        else
        {
            Warning.Text = "{guildwar_warning_about_to_start}:";
        }

        // CalculateRewards reads playersGuild and guildPlaceInBucketSize, so it must run after the
        // assignments above.
        CalculateRewards();
        Display();

        // While the emblem is still the placeholder, it is queued for the downloaded icon holder,
        // which OnIconDownloadedWarStart swaps in and renames "IconHolder"; after that swap, later
        // Display calls only set the frame.
        if (GuildEmblem.name != "IconHolder") {
            GameManager.Instance.resourceManager.RegisterSpriteToUpdate(GuildEmblem.gameObject, "IconHolder", OnIconDownloadedWarStart);
        }
        else
        {
            GuildEmblem.transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(oponentGuildEmblem, 0);
        }
    }

    public void CalculateRewards()
    {
        GuildWar war = new GuildWar();
        GuildLeagueStats guildLeagueStats = WorldStats.GetInstance().GetGuildLeagueStatsByType(playersGuild.bucketType);

        // Lerp clamps the placement to 0..1 and the cast truncates: with a minimum of 10, a
        // maximum of 50 and a placement of 0.25, the result is 20 gems. Both sides get the same
        // prize.
        int reward = (int)Mathf.Lerp(guildLeagueStats.GetMinWarPrize(), guildLeagueStats.GetMaxWarPrize(), guildPlaceInBucketSize);
        war.guildGemReward = reward;
        war.oponentGemReward = reward;
        war.guildPlaceInBucketSize = guildPlaceInBucketSize;

        CrownsReward.Text = "+" + war.GetCrownsReward().ToString();
        GemReward.Text = "+" + war.GetGemReward().ToString();
        CrownsToLose.Text = "-" + war.GetCrownsLost().ToString();
    }
	
	public void OnIconDownloadedWarStart(GameObject placeholder,GameObject iconHolder) {
        // The download can finish after the popup has closed, and then no swap is made.
        if (!isVisible)
            return;
        
        var instance = Object.Instantiate(iconHolder) as GameObject;
        instance.transform.parent = placeholder.transform.parent;
        instance.transform.localPosition = placeholder.transform.localPosition;
        instance.transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(oponentGuildEmblem, 0);
        instance.layer = placeholder.layer;
        instance.transform.FindChild("Icon").gameObject.layer = placeholder.layer;
        instance.transform.localScale = new Vector3(0.4f, 0.4f, 1);
        instance.name = "IconHolder";

        // Detaching first takes the placeholder out of the hierarchy at once, because Destroy only
        // removes it at the end of the frame.
        placeholder.transform.parent = null;
        GameObject.Destroy(placeholder);
        
        // Later emblem updates act on the new instance.
        GuildEmblem = instance.GetComponent<PackedSprite>();
	}

    public void OnCancelButton(IUIObject button)
    {
        CloseWithoutFading();
    }

    public void OnConfirmButton(IUIObject button)
    {
        UncategorizedStats archievementManager = WorldStats.GetInstance().GetUncategorizedStats();
        if (!archievementManager.IsWarSeasonLockActive())
        {
            GameManager.Instance.GetNetworkManager().CreateGuildWar(playersGuild.Id, oponentGuildId, OnGuildWarCreated);
            // The callback runs as soon as the request is sent, before the server has answered.
            onWarStarting();
        }
        else
        {
            GameObject popup = GenericPopupBehaviour.GetPopup("GuildWarFailedPanel");
            popup.GetComponent<GuildWarFailedPopupBehaviour>().Display(GuildWarFailedPopupBehaviour.FailureReason.Other);
        }
        // The popup closes on both branches, whether the request was sent or the season lock
        // blocked it.
        CloseWithoutFading();
    }

    public void OnGuildWarCreated(GuildDataRequest req)
    {
        MapManager.FadeBlackBackground(-1, -1, -1, -1.7f, -1, -1, true, string.Empty, LayerMask.NameToLayer("Top"));
        CloseWithoutFading();
        // On a non-success result, only the fade and close above happen, and no message is shown.
        if (req.Result == Request.ResultType.Success)
        {
            // Creation results not handled below are reported as Other.
            GuildWarFailedPopupBehaviour.FailureReason reason = GuildWarFailedPopupBehaviour.FailureReason.Other;
            switch (req.guildCreateResult)
            {
                case GuildDataRequest.GuildCreationResult.Success:
                    ImportantGameObjectHolder.notificationPanel.AddText("{notification_warwillstart}");
                    GameObject panel = GenericPopupBehaviour.GetPopup("Guild Panel");
                    panel.GetComponent<GuildPanelPopupBehaviour>().Close();
                    // Returning here skips the failure popup below.
                    return;
                case GuildDataRequest.GuildCreationResult.YouAreAtWar:
                    reason = GuildWarFailedPopupBehaviour.FailureReason.YouAtWar;
                    break;
                case GuildDataRequest.GuildCreationResult.OpponentIsAtWar:
                    reason = GuildWarFailedPopupBehaviour.FailureReason.OpponentAtWar;
                    break;
            }
            GameObject popup = GenericPopupBehaviour.GetPopup("GuildWarFailedPanel");
            popup.GetComponent<GuildWarFailedPopupBehaviour>().Display(reason);
        }
    }
}
