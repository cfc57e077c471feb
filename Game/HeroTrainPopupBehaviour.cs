/*
 * Drives the hero throne training popup, which has two options. The basic option is offered while
 * the throne stats list still has a further entry. The master option raises the hero toward the
 * highest level reached by a hero of another type. Display records the throne and index, fills
 * four progress bars and prepares both frames, which sets m_masterTargetLevel for a later master
 * training. Either train button closes the popup and starts training on the throne; a builder
 * shortage (-2) or missing currency (-3) opens a purchase, whose callback retries the training or
 * redisplays the popup.
 */
using System;
using System.Collections.Generic;
using SOLNOZO.Model;

public class HeroTrainPopupBehaviour : GenericPopupBehaviour
{
    public enum TrainingType
    {
        Basic,
        Master
    }

    public UIProgressBar[] progressbars;
    public SpriteText progressBarLabel;
    public UIButton trainButtonBasic;
    public UIButton trainButtonMaster;
    public UIButton m_helpButton;

    public PackedSprite m_heroPicture;
    public PackedSprite m_heroTrainerIcon;
    public SpriteText m_heroNameText;
    public SpriteText m_heroLevelText;
    public SpriteText m_basicTimeText;
    public SpriteText m_masterTimeText;
    public SpriteText m_basicDescText;
    public SpriteText m_masterDescText;
    public UnityEngine.Transform m_basicFrame;
    public UnityEngine.Transform m_masterFrame;
    public UnityEngine.GameObject m_basicUnavailable;
    public UnityEngine.GameObject m_masterUnavailable;
    public SpriteText m_masterUnavailableText;
    public UnityEngine.GameObject m_masterUnavailableTextCap;

    /// <summary>
    /// Every sprite, text and button inside each frame, gathered once in Start and dimmed together
    /// when that option is unavailable.
    /// </summary>
    private List<FrameSprite> m_basicSprites;
    private List<FrameSprite> m_masterSprites;

    UnityEngine.Color m_buttonEnabledBasic = new UnityEngine.Color(223.0f / 255.0f, 182.0f / 255.0f, 140.0f / 255.0f, 1.0f);
    UnityEngine.Color m_buttonEnabledMaster = new UnityEngine.Color(131.0f / 255.0f, 184.0f / 255.0f, 61.0f / 255.0f, 1.0f);
    UnityEngine.Color m_buttonDisabled = new UnityEngine.Color(0.437f, 91.0f / 255.0f, 70.0f / 255.0f, 1.0f);

    private BuildingEditBehaviour heroThrone;

    /// <summary>
    /// Index of the current throne entry in the throne stats list; the purchase helpers use it to
    /// read the price and currency again.
    /// </summary>
    public int maxHeroLevelIndex;
    /// <summary>
    /// Computed by PrepareMasterFrame and read by ValidateMasterTraining, so Display must run
    /// before the master button can start training.
    /// </summary>
    public int m_masterTargetLevel;


    public void Start()
    {
        m_basicSprites = new List<FrameSprite>();
        m_masterSprites = new List<FrameSprite>();

        PrepareSprites(m_basicFrame, m_basicSprites);
        PrepareSprites(m_masterFrame, m_masterSprites);

        //Catch button delegates.
        trainButtonBasic.SetValueChangedDelegate(this.OnBasicTrainButton);
        trainButtonMaster.SetValueChangedDelegate(this.OnMasterTrainButton);
        m_helpButton.SetValueChangedDelegate(this.OnHelpButton);

        base.Start();
    }

    /// <summary>
    /// Walks the transform tree depth-first, adding each parent before its children and skipping
    /// nodes that have none of the three components.
    /// </summary>
    private void PrepareSprites(UnityEngine.Transform parent, List<FrameSprite> spriteList)
    {
        PackedSprite sprite = parent.GetComponent<PackedSprite>();
        SpriteText text = parent.GetComponent<SpriteText>();
        UIButton button = parent.GetComponent<UIButton>();

        if (sprite != null || text != null || button != null)
        {
            spriteList.Add(new FrameSprite(sprite, text, button));
        }

        for (int i = 0; i < parent.childCount; i++)
        {
            PrepareSprites(parent.GetChild(i), spriteList);
        }
    }

    private void UpdateSpritesColor(List<FrameSprite> spriteList, bool fade)
    {
        for (int i = 0; i < spriteList.Count; i++)
        {
            spriteList[i].UpdateColor(fade);
        }
    }

    // Displays the throne and button states for maxLevel.
    public void Display(int maxHeroLevelIndex, BuildingEditBehaviour heroThrone)
    {
        this.heroThrone = heroThrone;
        this.maxHeroLevelIndex = maxHeroLevelIndex;

        List<HeroThroneStats> maxStatsPerIndex = WorldStats.GetInstance().GetHeroThroneStats();
        progressBarLabel.Text = "{hero_train_max_level}: [#FFCC00]" + maxStatsPerIndex[maxHeroLevelIndex].GetHeroMaxLevel();

        // The last entry's max level scales every bar; holding it as a float makes the integer
        // levels below divide as floats.
        float maxStatValue = maxStatsPerIndex[maxStatsPerIndex.Count - 1].GetHeroMaxLevel();

        //Animate hero's picture
        m_heroPicture.SetFrame(0, (int)heroThrone.GetBuildingData().hero.GetHeroType());

        PrepareBasicFrame();
        PrepareMasterFrame();

        // With max levels 10, 20 and 30, index 0 and a level 8 hero, the bars read 8/30 = 0.27,
        // 10/30 = 0.33, 20/30 = 0.67 and 1.
        progressbars[0].Value = heroThrone.GetBuildingData().hero.GetLevel() / maxStatValue;
        progressbars[1].Value = maxStatsPerIndex[maxHeroLevelIndex].GetHeroMaxLevel() / maxStatValue;

        // At the last index there is no next max level, so the third bar fills completely.
        if (maxHeroLevelIndex + 1 < maxStatsPerIndex.Count)
        {
            progressbars[2].Value = maxStatsPerIndex[maxHeroLevelIndex + 1].GetHeroMaxLevel() / maxStatValue;
        }
        else
        {
            progressbars[2].Value = 1;
        }
        progressbars[3].Value = 1;

        Display();
    }

    private void PrepareBasicFrame()
    {
        List<HeroThroneStats> maxStatsPerIndex = WorldStats.GetInstance().GetHeroThroneStats();

        // Basic training is offered only while a further throne entry exists; at the last index
        // the frame is dimmed and the button disabled.
        if (maxHeroLevelIndex < maxStatsPerIndex.Count - 1)
        {
            EnableBasicFrame(true);

            AccelerationArtifact acc = GameManager.GetPlayerData().Artifacts.GetActiveAcceleration();
            m_basicTimeText.Text = "$hg " + AccelerationArtifact.GetTimeText(AccelerationArtifact.AccType.Upgrade, acc, maxStatsPerIndex[maxHeroLevelIndex].GetTimeInSecondsToCompleteBasic());

            int price = maxStatsPerIndex[maxHeroLevelIndex].GetPrice();
            BuildingStats.BuildingProductionType currencyType = maxStatsPerIndex[maxHeroLevelIndex].GetPriceCurrencyType();

            // The price turns red only when the player holds less Beer or Nectar than needed; any
            // currency other than Beer shows the Nectar icon.
            bool redText = (currencyType == BuildingStats.BuildingProductionType.Beer && GameManager.GetPlayerData().GetBeer() < price)
                        || (currencyType == BuildingStats.BuildingProductionType.Nectar && GameManager.GetPlayerData().GetNectar() < price);

            trainButtonBasic.spriteText.Text = (redText ? UnityEngine.Color.red.ToString() : string.Empty) + price + "[#] " + (currencyType == BuildingStats.BuildingProductionType.Beer ? "$be" : "$ne");
        }
        else
        {
            EnableBasicFrame(false);
        }
    }

    private void EnableBasicFrame(bool enabled)
    {
        // fade is the inverse of enabled, so a disabled frame drops to half brightness.
        UpdateSpritesColor(m_basicSprites, !enabled);
        m_basicUnavailable.SetActive(!enabled);
        trainButtonBasic.controlIsEnabled = enabled;
        m_basicDescText.Text = !enabled ? string.Empty : "{hero_train_basic_desc}";
    }

    private void PrepareMasterFrame()
    {
        List<HeroThroneStats> maxStatsPerIndex = WorldStats.GetInstance().GetHeroThroneStats();

        Hero hero = heroThrone.GetBuildingData().hero;
        Hero bestHero = null;

        if (hero != null)
        {
            m_heroNameText.SetText("{Troop_Name_" + hero.type + "}");
            m_heroLevelText.SetText("{hero_train_level}", "$level", hero.GetLevel().ToString());
        }
        else
        {
            m_heroNameText.Text = string.Empty;
            m_heroLevelText.Text = string.Empty;
        }

        // Starts at 1, so only a hero of another type above level 1 can become the trainer.
        int otherHeroMaxLevel = 1;

        for (int heroindex = 0; heroindex < GameManager.GetPlayerData().heroes.Count; heroindex++)
        {
            //Find the highest-leveled hero other than this one
            if (GameManager.GetPlayerData().heroes[heroindex].type != hero.type && otherHeroMaxLevel < GameManager.GetPlayerData().heroes[heroindex].GetLevel())
            {
                otherHeroMaxLevel = GameManager.GetPlayerData().heroes[heroindex].GetLevel();
                bestHero = GameManager.GetPlayerData().heroes[heroindex];
            }
        }

        // The target is the smallest of the usual increase, the throne's cap and the trainer's
        // level; a level 5 hero with an increase of 3, a cap of 20 and a best other hero at 7 gets
        // 7.
        m_masterTargetLevel = UnityEngine.Mathf.Min(hero.GetLevel() + HeroStats.MasterTrainingLevelIncrease, maxStatsPerIndex[maxHeroLevelIndex].GetHeroMaxLevel(), otherHeroMaxLevel);

        // Master training needs a trainer hero and a target above the current level; a hero
        // already at the trainer's or the throne's level falls through to the disabled branch.
        if (bestHero != null && m_masterTargetLevel > hero.GetLevel())
        {
            EnableMasterFrame(true);

            m_heroTrainerIcon.gameObject.SetActive(true);
            m_heroTrainerIcon.SetFrame(0, (int)bestHero.GetHeroType());

            AccelerationArtifact acc = GameManager.GetPlayerData().Artifacts.GetActiveAcceleration();
            int masterTrainingTimeLeft = WorldStats.GetInstance().GetHeroMasterTrainingTime(hero.GetLevel(), m_masterTargetLevel);
            m_masterTimeText.Text = "$hg " + AccelerationArtifact.GetTimeText(AccelerationArtifact.AccType.Upgrade, acc, masterTrainingTimeLeft);
            m_masterDescText.SetText("{hero_train_master_desc}", "$level", m_masterTargetLevel.ToString());
        }
        else
        {
            // A target equal to the trainer's level shows the best-hero message; otherwise the cap
            // message shows together with its extra object.
            EnableMasterFrame(false, m_masterTargetLevel == otherHeroMaxLevel);
            m_heroTrainerIcon.gameObject.SetActive(false);
            m_masterDescText.Text = string.Empty;
        }
    }

    private void EnableMasterFrame(bool enabled, bool bestHero = true)
    {
        UpdateSpritesColor(m_masterSprites, !enabled);
        m_masterUnavailable.SetActive(!enabled);

        if (!enabled)
        {
            m_masterUnavailableText.Text = !bestHero ? "{hero_train_master_unavailable_top_cap}" : "{hero_train_master_unavailable_top_best}";
            m_masterUnavailableTextCap.SetActive(!bestHero);
        }

        trainButtonMaster.controlIsEnabled = enabled;
    }

    private void ValidateBasicTraining()
    {
        // The popup closes before the result is handled so a purchase popup can take its place;
        // any result other than -2 or -3 plays the success sound.
        int result = heroThrone.StartHeroBasicTraining();
        Close();
        if (result == -2)
        {
            ProposeToBuyBuilder(TrainingType.Basic);
        }
        else if (result == -3)
        {
            ProposeToBuyCurrency();
        }
        else
        {
            SoundManager.Instance.PlaySound(30);
        }
        // The edit UI buttons refresh in every case, after the result is handled.
        ImportantGameObjectHolder.editUIManager.RefreshCurrentButtons();
    }

    private void ValidateMasterTraining()
    {
        // Only the builder shortage (-2) is handled here; every other result plays the success
        // sound.
        int result = heroThrone.StartHeroMasterTraining(m_masterTargetLevel);
        Close();

        if (result == -2)
        {
            ProposeToBuyBuilder(TrainingType.Master);
        }
        else
        {
            SoundManager.Instance.PlaySound(30);
        }
        ImportantGameObjectHolder.editUIManager.RefreshCurrentButtons();
    }

    public void ProposeToBuyBuilder(TrainingType trainingType)
    {
        Close();
        SoundManager.Instance.PlaySound(31);
        // Both training types price the builder from the throne entry at the current index.
        HeroThroneStats stat = WorldStats.GetInstance().GetHeroThroneStats()[this.maxHeroLevelIndex];
        // The training type travels as transaction data, so OnTransactionBuilderFinishedHandler
        // can retry the matching option.
        TransactionsHelper.StartTransaction(stat.GetPriceCurrencyType() == BuildingStats.BuildingProductionType.Beer ? ShopStats.Currency.Beer : ShopStats.Currency.Nectar, stat.GetPrice(), OnTransactionBuilderFinishedHandler, trainingType, TransactionsHelper.TransactionType.Builder);
    }

    public void OnTransactionBuilderFinishedHandler(TransactionsHelper helper)
    {
        if(helper.Success)
        {
            // On success the same kind of training is attempted again.
            if ((TrainingType) helper.Data == TrainingType.Basic)
            {
                ValidateBasicTraining();
            }
            else
            {
                ValidateMasterTraining();
            }
        }

        // A purchase cancelled for exceeding capacity reopens this popup with the same throne and
        // index.
        if (helper.Canceled && helper.CancellingReason == TransactionsHelper.Reason.CapacityExceeded)
        {
            //retry display
            Display(maxHeroLevelIndex, this.heroThrone);
        }
    }

    public void ProposeToBuyCurrency()
    {
        Close();
        HeroThroneStats stat = WorldStats.GetInstance().GetHeroThroneStats()[this.maxHeroLevelIndex];

        //if Nectar capacity = 0, show Resources tab!
        if(stat.GetPriceCurrencyType() == BuildingStats.BuildingProductionType.Nectar && GameManager.GetPlayerData().GetNectarCapacity() == 0)
        {
            // Opens the shop on the Nectar item in Resources, and no transaction starts.
            ImportantGameObjectHolder.editUIManager.ShowItemInShop((int)ShopStats.Currency.Nectar, ShopStats.Category.Resources);
            return;
        }

        // No data is attached, because only basic training reaches this path, through the -3
        // result.
        TransactionsHelper
            .StartTransaction(
                             stat.GetPriceCurrencyType() == BuildingStats.BuildingProductionType.Beer ?
                             ShopStats.Currency.Beer : ShopStats.Currency.Nectar
                             , stat.GetPrice()
                             , OnTransactionCurrencyFinishedHandler
                             , null
                             , TransactionsHelper.TransactionType.Currencies);
    }

    public void OnTransactionCurrencyFinishedHandler(TransactionsHelper helper)
    {
        // After any purchase that succeeds or is cancelled for a reason other than capacity, the
        // popup is redisplayed, so prices and red text are recomputed from the new balance.
        if(helper.Canceled || helper.Success)
        {
            if (helper.CancellingReason != TransactionsHelper.Reason.CapacityExceeded)
            {
                //retry display
                Display(maxHeroLevelIndex, this.heroThrone);
            }
        }

        if(helper.Success)
        {
            // Runs after the redisplay, so ValidateBasicTraining closes the freshly shown popup
            // again as it starts training.
            ValidateBasicTraining();
        }
    }

    public void OnBasicTrainButton(object obj)
    {
        ValidateBasicTraining();
    }

    public void OnMasterTrainButton(object obj)
    {
        ValidateMasterTraining();
    }

    private void OnHelpButton(object obj)
    {
        // Closes at once and opens the help panel on the hero training page.
        CloseWithoutFading();
        GenericPopupBehaviour.GetPopup("Help Panel").GetComponent<HelpPopupBehaviour>().Display(HelpPopupBehaviour.Page.HeroTraining);
    }
    
    void OnDestroy()
    {
        this.heroThrone = null;
    }

    /// <summary>
    /// Pairs each optional component with the color it had when Start ran; a null component is
    /// skipped when colors update.
    /// </summary>
    private class FrameSprite
    {
        public PackedSprite sprite;
        public UnityEngine.Color spriteColor;

        public SpriteText text;
        public UnityEngine.Color textColor;

        public UIButton button;
        public UnityEngine.Color buttonColor;

        public FrameSprite(PackedSprite ps, SpriteText st, UIButton btn)
        {
            if (ps != null)
            {
                this.sprite = ps;
                this.spriteColor = ps.Color;
            }

            if (st != null)
            {
                this.text = st;
                this.textColor = st.Color;
            }

            if (btn != null)
            {
                this.button = btn;
                this.buttonColor = btn.Color;
            }
        }

        public void UpdateColor(bool fade)
        {
            // Always scales the stored original color rather than the current one, so repeated
            // fades never compound; multiplying the whole Color also halves alpha.
            float value = fade ? 0.5f : 1.0f;

            if (sprite != null)
            {
                this.sprite.SetColor(spriteColor * value);
            }

            if (text != null)
            {
                this.text.SetColor(textColor * value);
            }

            if (button != null)
            {
                this.button.SetColor(buttonColor * value);
            }
        }
    }

}
