/*
 * Shows a level-up popup for one hero at a time, fed by FixedUpdate, which checks the player's
 * heroes for a recent level-up flag at a fixed number of fixed steps. Display fills in the hero's
 * name tag, level, picture and five stat slots, then queues OnScreenIsEmpty so the popup only
 * appears once the screen is free. Start must run InitStats before Display, because Display
 * indexes the two five-element slot lists that InitStats builds. Closing the popup either resumes
 * the tutorial after the fade or opens the hero info panel for the same hero.
 */
using System.Collections.Generic;
using SOLNOZO.Model;

public class HeroLevelUpPopupBehaviour : GenericPopupBehaviour
{
    public UnityEngine.GameObject heroStatPrefab;
    public UnityEngine.GameObject heroStatHolder;
    public SpriteText infoText;
    public SpriteText levelNumber;
    public PackedSprite heroPic;
    public UIButton okButton;

    public UnityEngine.Color bonusColor;

    /// <summary>
    /// Faint background copy of every stat slot, always shown; statsList holds the overlaid slots,
    /// which appear only for stats that went up.
    /// </summary>
    private List<UnityEngine.GameObject> silhouetteStatsList;
    private List<UnityEngine.GameObject> statsList;
    private int timer = 0;
    /// <summary>
    /// Hero from the last Display call, reused by OnClose to open its info panel.
    /// </summary>
    private Hero leveledHero;

    void Start()
    {
        // Set before base.Start so the flag is already in place when the base setup runs.
        desactivateOnClose = false;
        base.Start();
        InitStats();
    }

    private void InitStats()
    {
        // Builds five columns of paired slot instances under heroStatHolder; each real slot sits
        // at z -0.1, slightly in front of its silhouette at -0.05.
        float spaceBetweenStats = 110.0f;
        int numberOfStats = 5;
        float startX = 0;
        int indexColumn = 0;
        float startY = 16;

        silhouetteStatsList = new List<UnityEngine.GameObject>();
        statsList = new List<UnityEngine.GameObject>();

        for (int i = 0; i < numberOfStats; ++i)
        {
            if (indexColumn == 0)
            {
                // Runs only for the first column because indexColumn is never reset, so startX =
                // 110*5*-0.5 + 55 = -220, giving columns at -220, -110, 0, 110 and 220, centred on
                // the holder.
                startX = spaceBetweenStats * (numberOfStats - i) * -0.5f + spaceBetweenStats * 0.5f;
            }

            UnityEngine.GameObject newStat = UnityEngine.Object.Instantiate(this.heroStatPrefab, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity) as UnityEngine.GameObject;
            newStat.transform.parent = heroStatHolder.transform;
            newStat.transform.localPosition = new UnityEngine.Vector3(startX + spaceBetweenStats * indexColumn, startY, -0.1f);
            newStat.transform.localScale = new UnityEngine.Vector3(0.7f, 0.7f, 1.0f);
            statsList.Add(newStat);

            newStat = UnityEngine.Object.Instantiate(this.heroStatPrefab, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity) as UnityEngine.GameObject;
            newStat.transform.parent = heroStatHolder.transform;
            newStat.transform.localPosition = new UnityEngine.Vector3(startX + spaceBetweenStats * indexColumn, startY, -0.05f);
            newStat.transform.localScale = new UnityEngine.Vector3(0.7f, 0.7f, 1.0f);
            silhouetteStatsList.Add(newStat);


            ++indexColumn;
        }

    }

    public void Display(Hero hero)
    {
        //Queue to show it if not on the screen
        leveledHero = hero;
        // The popup is not shown here; it appears when OnScreenIsEmpty is called back later, while
        // the fields below are filled at once.
        GameManager.Instance.notificationManager.RegisterInQueue(new OnSceenIsEmpty(OnScreenIsEmpty));
        //Init
        infoText.Text = "{"+hero.GetName()+"_leveled_up}";
        levelNumber.Text = hero.GetLevel().ToString();

        heroPic.SetFrame(0, (int)hero.GetHeroType());

        UIButton btn = CloseButton.GetComponent<UIButton>();
        btn.scriptWithMethodToInvoke = this;
        btn.SetValueChangedDelegate(OnClose);
        okButton.SetValueChangedDelegate(OnClose);

        HeroStats HeroTypeStats = WorldStats.GetInstance().GetHeroStats(hero.GetHeroType());

        int previousLevel = hero.GetPreviousLevel();
        int currentLevel = hero.GetLevel();

        UnityEngine.Color colorActive = new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.2f);
        UnityEngine.Color colordDisable = UnityEngine.Color.white;

        for (int i = 0; i < 5; i++)
        {
            // Assumes GetInfluencedStats returns at least five entries, matched by index to the
            // slot lists.
            HeroStats.BonusType statType = hero.GetInfluencedStats()[i];

            PackedSprite silhouetteThumb = silhouetteStatsList[i].transform.FindChild("Thumb").GetComponent<PackedSprite>();
            silhouetteThumb.SetFrame(0, (int)statType);
            silhouetteStatsList[i].transform.FindChild("Title Label").GetComponent<SpriteText>().Text = HeroStats.GetStatNameTag(statType);
            silhouetteStatsList[i].transform.FindChild("Title Label").GetComponent<SpriteText>().Color = colorActive;
            silhouetteStatsList[i].transform.FindChild("Value Label").GetComponent<SpriteText>().Hide(true);
            silhouetteStatsList[i].transform.FindChild("Thumb").GetComponent<PackedSprite>().Color = colorActive;

            // Only stats whose value rose between the previous and current level get a visible
            // overlay; the rest are deactivated so AnimateChangedStats skips them.
            if (HeroTypeStats.GetStatDiffBetweenLevels(statType, previousLevel, currentLevel) > 0)
            {
                PackedSprite newpPackedSprite = statsList[i].transform.FindChild("Thumb").GetComponent<PackedSprite>();
                newpPackedSprite.SetFrame(0, (int)statType);
                statsList[i].transform.FindChild("Title Label").GetComponent<SpriteText>().Text = HeroStats.GetStatNameTag(statType);
                statsList[i].transform.FindChild("Value Label").GetComponent<SpriteText>().Text = bonusColor + HeroTypeStats.GetStatDiffBetweenLevelsString(statType, previousLevel, currentLevel);
                statsList[i].transform.FindChild("Thumb").GetComponent<PackedSprite>().Color = colordDisable;
                // Starts at zero scale, so the slot stays invisible until AnimateChangedStats
                // brings its panel in.
                statsList[i].transform.localScale = UnityEngine.Vector3.zero ;
                statsList[i].SetActive(true);
            }
            else
            {
                statsList[i].SetActive(false);
            }
        }
    }

    public void OnScreenIsEmpty()
    {
        Display();
        SoundManager.Instance.PlaySound(104);
        MonoBehaviorExt.StartSecureCoroutine(this, AnimateChangedStats(), null);
    }

    private System.Collections.IEnumerator AnimateChangedStats()
    {
        // Waits half a second, then brings in each active slot with 0.25 s between them; three
        // raised stats appear at 0.5, 0.75 and 1.0 s.
        yield return new UnityEngine.WaitForSeconds(0.5f);

        for (int i = 0; i < 5; i++)
        {
            if (statsList[i].activeSelf)
            {
                statsList[i].GetComponent<UIPanel>().BringIn();
                yield return new UnityEngine.WaitForSeconds(0.25f);
            }
        }
    }

    public void OnClose(IUIObject button)
    {
        // In the tutorial the popup fades out and the tutorial is notified afterwards; otherwise
        // it closes at once and hands over to the hero info panel.
        if (GameManager.GetPlayerData().IsInTutorial())
        {
            Close();
            MonoBehaviorExt.StartSecureCoroutine(this, UnblockTutorialInput(), null);
        }
        else
        {
            RateGamePopup.ShowDuringGameplay();
            CloseWithoutFading();
            GenericPopupBehaviour.GetPopup("Hero Info Panel").GetComponent<HeroInfoPopupBehaviour>().Display(leveledHero);
        }
    }

    private System.Collections.IEnumerator UnblockTutorialInput()
    {
        // Waits frame by frame until the close transition ends, so the tutorial resumes only once
        // the popup is gone.
        while(panel.IsTransitioning)
        {
            yield return null;
        }
        UnityEngine.GameObject.Find("TutorialEngine").GetComponent<TutorialEngine>().LevelUpPopupClosed();
    }

    private void FixedUpdate()
    {
        if (timer >= WorldStats.FRAME_NUMBER_FOR_1000MS)
        {
            // No check runs without player data, in the admin tool or during the tutorial, but the
            // timer still resets.
            if (GameManager.GetPlayerData() != null && !GameManager.Instance.isPlayedInAdminTool && !GameManager.GetPlayerData().IsInTutorial())
            {
                foreach (Hero hero in GameManager.GetPlayerData().heroes)
                {
                    if (hero.HasLeveledRecently())
                    {
                        Display(hero);
                        hero.ResetLevelUpFlag();
                        // Only the first flagged hero is shown per check; clearing its flag lets
                        // another flagged hero be picked up on a later check.
                        break;
                    }
                }
            }
            timer = 0;
        }
        else
        {
            ++timer;
        }
    }
}
