/*
 * Runs the special-event page inside the tabbed activities popup. Init takes the cached battle
 * event from GameManager and finds the attack panel. Show then either switches to the no-event
 * view or fills in the title, victory count, tier labels and a three-segment progress bar. When
 * gems are pending, a gem animation starts one second later. Each frame, Update refreshes the
 * countdown, and once the event is gone it reloads the page through Show(true).
 */
using System.Collections;
using SOLNOZO.Model;
using UnityEngine;

public class SpecialEventPage : Page
{

    public GameObject SpecialEvent;
    public GameObject NoSpecialEvent;

    public SpriteText EventTitle;
    public SpriteText TimeText;

    public SpriteText VictoriesText;
    public UIProgressBar ProgressBar;
    public PackedSprite[] Tiers;
    public SpriteText[] TiersGemsText;
    public GameObject NoSpecialEventLabel;

    /// <summary>
    /// Found by the scene object name "Attack Panel" during Init, so that object must exist
    /// whenever Init runs.
    /// </summary>
    private AttackPanelPopupBehaviour _attackPanel;
    private EventData _eventData;

    /// <summary>
    /// True when no event is cached or the cached one reports HasEnded; the tabbed popup uses this
    /// to skip the page when choosing which tab to open first.
    /// </summary>
    public override bool Empty
    {
        get { return _eventData == null || _eventData.HasEnded(); }
    }

    /// <summary>
    /// Reads GameManager.Instance.CachedBattleEventData, so any data passed to an earlier Show is
    /// replaced by whatever is cached now.
    /// </summary>
    public override Page Init(TabbedPopupBehaviour parent)
    {
        _eventData = GameManager.Instance.CachedBattleEventData;
        _attackPanel = GameObject.Find("Attack Panel").GetComponent<AttackPanelPopupBehaviour>();

        return base.Init(parent);
    }

    public void Show(EventData eventData)
    {
        _eventData = eventData;
        // Both roots are switched from the same Empty value, so exactly one of the event and
        // no-event views is active.
        NoSpecialEvent.SetActive(Empty);
        SpecialEvent.SetActive(!Empty);

        if (Empty)
        {
            // Hides the attack-panel button and records the event id in PlayerPrefs before the
            // empty view is shown.
            HideSpecialEventButtonOnAttackPanel();
            base.Show(false);
            return;
        }

        SetupData();
        AnimateGems();
        base.Show(false);
    }

    public override void Show(bool reload = false)
    {
        // Re-reads the cached event when asked to reload or when nothing has been loaded yet, then
        // goes through the same path as an explicit Show.
        if (reload || _eventData == null)
        {
            Init(Parent);
        }

        Show(_eventData);
    }

    private void SetupData()
    {
        VictoriesText.SetText("{Special_event_Victories}", "$amount",
            GameManager.GetPlayerData().numOfBattlesInSpecialEvent.Get().ToString());
        // Stays true until the first tier the player has not yet reached. That tier keeps full
        // alpha, and every later tier is faded to 0.47 alpha; tiers already reached are left
        // unchanged.
        var isFirstUnlocked = true;
        EventTitle.SetText("{Event_Popup_Text_" + (int) _eventData.type + "}", "$multi",
            _eventData.lootMultiplier.ToString());

        for (var i = 0; i < _eventData.tiers.Count; i++)
        {
            if (Tiers[i] == null)
            {
                // Returns from the whole method, not just the loop, so the progress bar and
                // attack-panel updates are skipped as well.
                return;
            }
            TiersGemsText[i].gameObject.SetActive(true);
            var battleText = Tiers[i].transform.FindChild("tierText1").GetComponent<SpriteText>();
            var gemsText = TiersGemsText[i];
            battleText.Text = _eventData.tiers[i].battleNum.Get().ToString();
            gemsText.Text = _eventData.tiers[i].gemsNum.Get() + " [#ffffff]" + WorldStats
                                .GetCurrencyCharacter(ShopStats.Currency.Gems);
            if (GameManager.GetPlayerData().numOfBattlesInSpecialEvent.Get() <
                _eventData.tiers[i].battleNum.Get() && isFirstUnlocked != false)
            {
                isFirstUnlocked = false;
            }
            else if (!isFirstUnlocked)
            {
                battleText.Color = new Color(battleText.Color.r, battleText.Color.g, battleText.Color.b, 0.47f);
                gemsText.Color = new Color(gemsText.Color.r, gemsText.Color.g, gemsText.Color.b, 0.47f);
            }
        }

        // Tiers fill the bar in segments 0–0.55, 0.55–0.77 and 0.77–1. For example, with tiers at
        // 5, 10 and 20 battles and 7 battles played, the second branch gives (7-5)/(10-5)=0.4,
        // then 0.4×0.22+0.55=0.638.
        var progressBarFill = 0f;

        // Indexes tiers 0, 1 and 2 directly, so the event needs at least three tiers.
        if (_eventData.tiers[0].battleNum.Get() >= GameManager.GetPlayerData().numOfBattlesInSpecialEvent.Get())
        {
            progressBarFill = (float)GameManager.GetPlayerData().numOfBattlesInSpecialEvent.Get() /
                              _eventData.tiers[0].battleNum.Get();
            progressBarFill = Mathf.Lerp(0, 0.55f, progressBarFill);
            // When gems are still pending, the reached tier's gem text stays visible;
            // ShowGemsAnimation hides it later instead.
            if (GameManager.GetPlayerData().gemsToAnimateOnStart == 0 &&
                _eventData.tiers[0].battleNum.Get() ==
                GameManager.GetPlayerData().numOfBattlesInSpecialEvent.Get())
            {
                TiersGemsText[0].gameObject.SetActive(false);
            }
        } //its TIER SECOND
        else if (_eventData.tiers[1].battleNum.Get() >= GameManager.GetPlayerData().numOfBattlesInSpecialEvent.Get())
        {
            progressBarFill =
                ((float) GameManager.GetPlayerData().numOfBattlesInSpecialEvent.Get() -
                 _eventData.tiers[0].battleNum.Get()) /
                (_eventData.tiers[1].battleNum.Get() - _eventData.tiers[0].battleNum.Get());
            progressBarFill = Mathf.Lerp(0, 0.22f, progressBarFill) + 0.55f;
            TiersGemsText[0].gameObject.SetActive(false);

            if (GameManager.GetPlayerData().gemsToAnimateOnStart == 0 &&
                _eventData.tiers[1].battleNum.Get() ==
                GameManager.GetPlayerData().numOfBattlesInSpecialEvent.Get())
            {
                TiersGemsText[1].gameObject.SetActive(false);
            }
        }
        else
        {
            progressBarFill =
                ((float) GameManager.GetPlayerData().numOfBattlesInSpecialEvent.Get() -
                 _eventData.tiers[1].battleNum.Get()) /
                (_eventData.tiers[2].battleNum.Get() - _eventData.tiers[1].battleNum.Get());
            progressBarFill = Mathf.Lerp(0, 0.23f, progressBarFill) + 0.77f;
            TiersGemsText[0].gameObject.SetActive(false);
            TiersGemsText[1].gameObject.SetActive(false);
            // The comparison is strict, so the last tier's gem text remains visible at exactly its
            // battle count.
            if (_eventData.tiers[2].battleNum.Get() < GameManager.GetPlayerData().numOfBattlesInSpecialEvent.Get())
            {
                TiersGemsText[2].gameObject.SetActive(false);
            }
        }
        ProgressBar.Value = progressBarFill;

        _attackPanel.endEventInMillis = _eventData.GetEndTimeInMiliseconds();
        _attackPanel.EnableSpecialEventButton(true);
        // Clearing the data here makes the next Update take its reload path.
        if (_eventData.HasEnded())
        {
            _eventData = null;
        }
    }

    private void AnimateGems()
    {
        if (GameManager.GetPlayerData().gemsToAnimateOnStart > 0)
        {
            this.StartSecureCoroutine(ShowGemsAnimation());
        }
    }

    private void HideSpecialEventButtonOnAttackPanel()
    {
        _attackPanel.EnableSpecialEventButton(false);

        // Marks this event id as seen under the key "SawEvent" followed by the id.
        PlayerPrefs.SetInt("SawEvent" + GameManager.Instance.currentEventId, 1);
    }

    private void Update()
    {
        // While no live event is held, this clears the data and reloads the page on every frame,
        // so the time text is updated only while an event is running.
        if (_eventData == null || _eventData.HasEnded())
        {
            _eventData = null;
            Show(true);
        }
        else
        {
            TimeText.SetText("{specialevent_time_left}", "$time",
                WorldStats.ConvertSecondsToStringDHM(_eventData.SecondsLeftToEnd()));
        }
    }

    public void Fight()
    {
        // The parent popup is closed before the map switches to attack mode.
        Parent.Close();
        ImportantGameObjectHolder.editMapManager.GoToAttackMode();
    }

    IEnumerator ShowGemsAnimation()
    {
        yield return new WaitForSeconds(1f);
        if (_eventData != null)
        {
            Vector3 tierPos;
            // Chooses the highest tier the player has reached, falling back to the first tier.
            // That tier's gem text is hidden and its position is where the gem animation starts.
            if (_eventData.tiers[2].battleNum.Get() <= GameManager.GetPlayerData().numOfBattlesInSpecialEvent.Get())
            {
                TiersGemsText[2].gameObject.SetActive(false);
                tierPos = TiersGemsText[2].transform.position;
            }
            else
                    if (_eventData.tiers[1].battleNum.Get() <=
                        GameManager.GetPlayerData().numOfBattlesInSpecialEvent.Get())
            {
                TiersGemsText[1].gameObject.SetActive(false);
                tierPos = TiersGemsText[1].transform.position;
            }
            else
            {
                TiersGemsText[0].gameObject.SetActive(false);
                tierPos = TiersGemsText[0].transform.position;
            }

            EditMapManager em = ImportantGameObjectHolder.editMapManager;
            // Made relative to the edit map manager, because AddGemAnimation receives its position
            // in that frame; z is reduced by 2 below.
            tierPos = tierPos - em.transform.position;


            var gemTreeAnim =
                em.AddGemAnimation(new Vector3(tierPos.x, tierPos.y, tierPos.z - 2), "GUI");


            gemTreeAnim.GetComponent<GemTreeAnimationBehaviour>()
                .DisplayForEvent(GameManager.GetPlayerData().gemsToAnimateOnStart, 1);
            ImportantGameObjectHolder.editUIManager.addGemTreeAnimation(1,
                gemTreeAnim.GetComponent<GemTreeAnimationBehaviour>());

            // Reset after the animation is queued, so a later Show does not play it again.
            GameManager.GetPlayerData().gemsToAnimateOnStart = 0;
        }
    }
}
