/*
 * Fills one row of the replay list from a Replay record and wires the row's three buttons to
 * callbacks that ReplayPopupBehaviour supplies. Init must run once for each row before the row is
 * shown. It stores the replay, because OnEmblemDownloaded runs later and reads its emblem id. It
 * then picks a guild-battle layout or a regular attack layout from the replay type. Each button
 * carries its payload in Data, and the callbacks cast it back: the Replay for the replay and
 * revenge buttons, the opponent id for the visit button. A guild emblem arrives asynchronously: a
 * placeholder is registered with the resource manager and swapped for the real icon when the
 * download calls back.
 */
using System;
using SOLNOZO.Model;
using UnityEngine;

public class ReplayInfo : MonoBehaviour
{
    [SerializeField]
    private UIButton m_buttonReplay;

    [SerializeField]
    private UIButton m_buttonRevenge;

    [SerializeField]
    private UIButton m_buttonVisit;

    [SerializeField]
    private PackedSprite m_messageFrame;

    [SerializeField]
    private GameObject m_messageFrameShine;

    [SerializeField]
    private GameObject m_whiteBackground;

    [SerializeField]
    private SpriteText m_playerName;

    [SerializeField]
    private SpriteText m_lootedLabel;

    [SerializeField]
    private SpriteText m_guildName;

    [SerializeField]
    private GameObject m_guildEmblem;

    [SerializeField]
    private SpriteText m_timeLabel;

    [SerializeField]
    private SpriteText m_victoryLabel;

    [SerializeField]
    private SpriteText m_crownsLabel;

    [SerializeField]
    private GameObject[] m_stars;

    [SerializeField]
    private SpriteText m_damageLabel;

    [SerializeField]
    private GameObject m_crownsIcon;

    [SerializeField]
    private SpriteText m_playersCrownsLabel;

    [SerializeField]
    private GameObject m_levelIcon;

    [SerializeField]
    private SpriteText m_levelLabel;

    [SerializeField]
    private PackedSprite m_leagueLogo;

    /// <summary>
    /// Kept so that OnEmblemDownloaded, which runs after Init returns, can read the emblem id.
    /// </summary>
    private Replay replay;

    public void Init(Replay replay, bool showPlayersCrowns, EZValueChangedDelegate ReplayCallback, EZValueChangedDelegate RevengeCallback, EZValueChangedDelegate VisitCallback)
    {
        this.replay = replay;
        UIListItemContainer listItemContainer = base.transform.GetComponent<UIListItemContainer>();
        bool isGuildBattle = replay.type == Replay.ReplayType.GuildBattle;
        // The replay button is hidden when the replay was recorded under a different major.minor
        // client version, or when the replay is marked unavailable. Only a playable replay gets
        // the callback and the Replay as Data.
        if (!ReplayInfo.IsReplayVersionMatchingClientOne(replay.version) || !replay.replayAvailable)
        {
            this.m_buttonReplay.Hide(true);
        }
        else
        {
            this.m_buttonReplay.SetValueChangedDelegate(ReplayCallback);
            this.m_buttonReplay.Data = replay;
        }
        // For guild battles the revenge button is left as the template sets it, with no delegate
        // attached. Otherwise a zero opponent id or an already revenged replay hides it.
        if (!isGuildBattle)
        {
            if (replay.opponentId == 0 || replay.revenged)
            {
                this.m_buttonRevenge.gameObject.SetActive(false);
            }
            else
            {
                this.m_buttonRevenge.SetValueChangedDelegate(RevengeCallback);
                this.m_buttonRevenge.Data = replay;
            }
        }
        this.m_buttonVisit.SetValueChangedDelegate(VisitCallback);
        // A boxed int, which VisitCallback in ReplayPopupBehaviour unboxes with an int cast.
        this.m_buttonVisit.Data = replay.opponentId;
        // A won replay tints the frame and keeps the shine; a lost replay keeps the frame colour
        // and hides the shine.
        if (replay.won)
        {
            this.m_messageFrame.Color = new Color(0.59f, 0.81f, 0.3f);
        }
        else
        {
            this.m_messageFrameShine.SetActive(false);
        }
        this.m_playerName.Text = replay.name;
        if (!isGuildBattle)
        {
            // The nectar amount is shown only when the player has nectar capacity, the same test
            // FillReplayList uses to pick the nectar row template. For example, beerLooted 120 and
            // goldLooted 40 give the beer character, " 120  ", the gold character, " 40".
            if (GameManager.GetPlayerData().GetNectarCapacity() <= 0)
            {
                this.m_lootedLabel.Text = string.Concat(new object[]
                {
                    WorldStats.GetCurrencyCharacter(ShopStats.Currency.Beer),
                    " ",
                    replay.beerLooted,
                    "  ",
                    WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gold),
                    " ",
                    replay.goldLooted,
                    string.Empty
                });
            }
            else
            {
                this.m_lootedLabel.Text = string.Concat(new object[]
                {
                    WorldStats.GetCurrencyCharacter(ShopStats.Currency.Beer),
                    " ",
                    replay.beerLooted,
                    "  ",
                    WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gold),
                    " ",
                    replay.goldLooted,
                    " ",
                    WorldStats.GetCurrencyCharacter(ShopStats.Currency.Nectar),
                    " ",
                    replay.nectarLooted,
                    string.Empty
                });
            }
        }
        else
        {
            this.m_guildName.Text = replay.guildName;
            // Only a row whose emblem object is still the placeholder registers for the download.
            if (this.m_guildEmblem.name == "PlaceholderSprite")
            {
                GameManager.Instance.resourceManager.RegisterSpriteToUpdate(this.m_guildEmblem, "IconHolder", new OnSpriteDownloaded(this.OnEmblemDownloaded));
            }
        }
        // Guild battles reuse the time label for the win text and the crowns label for the loss
        // text, so each row shows only one of the two. In the loss text, $points is replaced by
        // warPoints.
        if (isGuildBattle)
        {
            this.m_timeLabel.gameObject.SetActive(replay.won);
            this.m_crownsLabel.gameObject.SetActive(!replay.won);
            if (replay.won)
            {
                this.m_victoryLabel.Text = "{replay_guild_title_won}";
                this.m_timeLabel.Text = "{replay_guild_desc_won}";
            }
            else
            {
                this.m_victoryLabel.Text = "{replay_guild_title_lost}";
                this.m_crownsLabel.SetText("{replay_guild_desc_lost}", "$points", replay.warPoints.ToString(), false);
            }
        }
        else
        {
            // Elapsed time in whole seconds, truncated: an attack 90,500 ms ago gives 90.
            int secondsSinceAttack = (int)((GameManager.GetTimeNowInMiliseconds() - replay.timeOfAttackInMilliseconds) / 1000L);
            this.m_timeLabel.SetText("{time_ago}", "$time", WorldStats.ConvertSecondsToString(secondsSinceAttack), false);
            this.m_victoryLabel.Text = ((!replay.won) ? "{replay_title_lost}" : "{replay_title_won}");
            // Wins get a "+" prefix, for example "+25 " followed by the crown character; losses
            // show the number as stored.
            this.m_crownsLabel.Text = ((!replay.won) ? string.Empty : "+") + replay.crowns + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);
        }
        // Stars light up in order: starsEarned 2 lights the first two, and the third needs exactly
        // 3.
        this.m_stars[0].SetActive(replay.starsEarned >= 1);
        this.m_stars[1].SetActive(replay.starsEarned >= 2);
        this.m_stars[2].SetActive(replay.starsEarned == 3);
        this.m_damageLabel.Text = replay.damage + "%";
        // The row shows either the opponent's crowns or the level, never both. A level of 0 leaves
        // the level label empty.
        this.m_crownsIcon.SetActive(showPlayersCrowns);
        this.m_levelIcon.SetActive(!showPlayersCrowns);
        if (showPlayersCrowns)
        {
            this.m_playersCrownsLabel.Text = replay.playersCrowns.ToString();
        }
        else
        {
            this.m_levelLabel.Text = (replay.level != 0) ? replay.level.ToString() : string.Empty;
        }
        // A positive leagueType shows the logo at frame 6 minus leagueType, so type 1 gives frame
        // 5 and type 5 gives frame 1. Zero or less hides the logo.
        if (replay.leagueType > 0)
        {
            this.m_leagueLogo.Hide(false);
            this.m_leagueLogo.SetFrame(0, (5 - replay.leagueType) + 1);
        }
        else
        {
            this.m_leagueLogo.Hide(true);
        }
    }

    public void OnEmblemDownloaded(GameObject placeholder, GameObject iconHolder)
    {
        // An inactive row skips the swap and leaves the placeholder where it is.
        if (!base.gameObject.activeSelf)
        {
            return;
        }
        // The clone takes the placeholder's parent, position and layer. The layer is also set on
        // its Icon child so the same camera renders it. The clone is then renamed to the name that
        // was registered with the resource manager.
        GameObject emblem = UnityEngine.Object.Instantiate(iconHolder) as GameObject;
        emblem.transform.parent = placeholder.transform.parent;
        emblem.transform.localPosition = placeholder.transform.localPosition;
        emblem.transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(this.replay.guildEmblemId, 0);
        emblem.layer = placeholder.layer;
        emblem.transform.FindChild("Icon").gameObject.layer = placeholder.layer;
        emblem.transform.localScale = new Vector3(0.2f, 0.1f, 1f);
        emblem.name = "IconHolder";
        // Destroy only takes effect at the end of the frame, so detaching first removes the
        // placeholder from its parent's children at once.
        placeholder.transform.parent = null;
        UnityEngine.Object.Destroy(placeholder);
    }

    /// <summary>
    /// Compares only the major and minor parts, after dropping the first character of each major
    /// part. So "V1.2.7" matches a client "V1.2.0" but not "V1.3.0". Both strings need at least two
    /// dot-separated numeric parts after that character, or parsing throws.
    /// </summary>
    private static bool IsReplayVersionMatchingClientOne(string replayVersion)
    {
        string[] replayVersionParts = replayVersion.Split(new char[]
        {
            '.'
        });
        int replayMajor = int.Parse(replayVersionParts[0].Substring(1));
        int replayMinor = int.Parse(replayVersionParts[1]);
        string[] clientVersionParts = WorldStats.GetInstance().GetVersion().Split(new char[]
        {
            '.'
        });
        int clientMajor = int.Parse(clientVersionParts[0].Substring(1));
        int clientMinor = int.Parse(clientVersionParts[1]);
        bool result = replayMajor == clientMajor && replayMinor == clientMinor;
        return result;
    }
}
