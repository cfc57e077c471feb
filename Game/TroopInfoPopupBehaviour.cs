/*
 * Troop info popup that shows one troop type's stats as bars measured against its fully upgraded
 * values, with any active battle artifact bonus appended to each bar's text. Display gathers
 * current and maximum stats from the player's TroopUpgrade. It then fills the text, bars and
 * image, the wall breaker target toggle and the ranger switch button. The switch button stores the
 * paired troop type, and pressing it calls Display again with that type. Closing returns to the
 * training popup.
 */
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class TroopInfoPopupBehaviour : GenericPopupBehaviour
{
    public GameObject Frame1;

    public PackedSprite Image;

    public SpriteText BuildingDescription;

    public SpriteText Title;

    public SpriteText AttackType;

    public SpriteText Size;

    public SpriteText TrainingTime;

    public SpriteText Special;

    public UIProgressBar[] ProgressBars;

    private GameObject troop;

    public GameObject toogleOBJ;

    public GameObject toogleSelect;

    public SpriteText toogleDesc;

    /// <summary>
    /// Mirrors the player's wallBreakerSpecialTarget flag. Display reads it and ChangeCheckBox
    /// writes it back.
    /// </summary>
    private bool toogleValue;

    [SerializeField]
    private UIButton m_switchStatsButton;

    [SerializeField]
    private PackedSprite m_switchTroopSprite;

    private float maxLife;

    private float maxSpeed;

    private float maxAttack;

    private float maxAttackSpeed;

    private float currentLife;

    private float currentSpeed;

    private float currentAttack;

    private float currentAttackSpeed;

    private string bonusLife;

    private string bonusSpeed;

    private string bonusAttack;

    private string bonusAttackSpeed;

    /// <summary>
    /// The troop being shown. Every setter reads it, so it is set before any of them run.
    /// </summary>
    private int troopType;

    public void Display(int troopType)
    {
        this.troopType = troopType;
        TroopUpgrade troopUpgrade = GameManager.GetPlayerData().GetTroopUpgrade(troopType);
        BattleArtifact battleArtifact = GameManager.GetPlayerData().Artifacts.GetActiveBattle();
        // Without an active artifact the bonus strings are empty, so each bar's text shows only
        // the number.
        if (battleArtifact == null)
        {
            this.bonusLife = string.Empty;
            this.bonusSpeed = string.Empty;
            this.bonusAttack = string.Empty;
            this.bonusAttackSpeed = string.Empty;
        }
        else
        {
            this.bonusLife = battleArtifact.GetBonusPercentage(TroopEffectType.ArtifactReduction);
            this.bonusSpeed = battleArtifact.GetBonusPercentage(TroopEffectType.ArtifactWalkSpeed);
            this.bonusAttack = battleArtifact.GetBonusPercentage(TroopEffectType.ArtifactDamage);
            this.bonusAttackSpeed = battleArtifact.GetBonusPercentage(TroopEffectType.ArtifactAttackSpeed);
        }
        this.currentLife = troopUpgrade.GetMaxHPWithUpgrade();
        this.currentSpeed = troopUpgrade.GetWalkingSpeedWithUpgrade();
        this.currentAttack = troopUpgrade.GetDamageWithUpgrade();
        // Stored as a reciprocal, so a smaller value from the upgrade gives a fuller bar; for
        // example 0.8 becomes 1.25.
        this.currentAttackSpeed = 1f / troopUpgrade.GetAttackSpeedWithUpgrade();
        this.maxLife = troopUpgrade.GetMaxHPWithMaxUpgrade();
        this.maxSpeed = troopUpgrade.GetWalkingSpeedWithMaxUpgrade();
        this.maxAttack = troopUpgrade.GetDamageWithMaxUpgrade();
        this.maxAttackSpeed = 1f / troopUpgrade.GetAttackSpeedWithMaxUpgrade();
        this.SetAdditionalInfo();
        this.SetProgressBars();
        this.SetDescriptions();
        this.SetTroopImage();
        this.toogleValue = GameManager.GetPlayerData().wallBreakerSpecialTarget;
        this.SetCheckBox();
        this.PrepareSwitchButton();
        base.Display();
    }

    private void SetAdditionalInfo()
    {
        TroopStats troopStats = WorldStats.GetInstance().GetTroopStats(this.troopType);
        this.AttackType.Text = "{TargetType_" + troopStats.GetTargetType().ToString() + "}";
        this.Size.Text = troopStats.GetSize().ToString();
        this.Special.Text = "{TroopSpecialInfo_" + this.troopType + "}";
        // Splits the training time into minutes and seconds. 125 s gives "2{minutes_cut}
        // 5{seconds_short} ", 120 s gives only the minutes part, and 0 gives "-".
        int seconds = troopStats.GetTrainingTimeInSeconds();
        int minutes = seconds / 60;
        seconds %= 60;

        if (seconds + minutes == 0)
        {
            this.TrainingTime.Text = "-";
        }
        else
        {
            this.TrainingTime.Text = ((minutes <= 0) ? string.Empty : (minutes + "{minutes_cut} ")) + ((seconds <= 0) ? string.Empty : (seconds + "{seconds_short} "));
        }
    }

    private void SetProgressBars()
    {
        // Each bar fills to current over max, so a fully upgraded troop shows a full bar. The
        // number in the text is truncated to an integer.
        this.ProgressBars[0].Value = this.currentLife / this.maxLife;
        this.ProgressBars[0].Text = "{HP}: " + (int)this.currentLife + this.bonusLife;
        this.ProgressBars[1].Value = this.currentSpeed / this.maxSpeed;
        this.ProgressBars[1].Text = "{SPE}: " + (int)this.currentSpeed + this.bonusSpeed;

        // Shaman and trumpeter show no damage bar. The attack speed bar is hidden for those two
        // and also for the wall breaker and dwarf.
        if ((this.troopType == TroopStats.TROOP_TYPE_SHAMAN) || (this.troopType == TroopStats.TROOP_TYPE_TRUMPETER))
        {
            this.ProgressBars[2].gameObject.SetActive(false);
        }
        else
        {
            this.ProgressBars[2].gameObject.SetActive(true);
            this.ProgressBars[2].Value = this.currentAttack / this.maxAttack;
            this.ProgressBars[2].Text = "{DAM}: " + (int)this.currentAttack + this.bonusAttack;
        }

        if ((this.troopType == TroopStats.TROOP_TYPE_SHAMAN) || (this.troopType == TroopStats.TROOP_TYPE_TRUMPETER) || (this.troopType == TroopStats.TROOP_TYPE_WALL_BREAKER) || (this.troopType == TroopStats.TROOP_TYPE_DWARF))
        {
            this.ProgressBars[3].gameObject.SetActive(false);
        }
        else
        {
            this.ProgressBars[3].gameObject.SetActive(true);
            this.ProgressBars[3].Value = this.currentAttackSpeed / this.maxAttackSpeed;
            // Truncated to two decimals, so 1.256 shows as 1.25.
            this.ProgressBars[3].Text = "{ATS}: " + ((int)(this.currentAttackSpeed * 100f)) / 100f + this.bonusAttackSpeed;
        }
    }

    private void SetDescriptions()
    {
        // The title and description are localisation keys built from the troop type.
        this.Title.Text = "{Troop_Name_" + this.troopType + "}";
        this.BuildingDescription.Text = "{Unit_" + this.troopType + "}";
    }

    private void SetTroopImage()
    {
        // The frame index is the troop type minus one, so type 1 uses frame 0.
        this.Image.SetFrame(0, this.troopType - 1);
    }

    public override void Close()
    {
        // Reopens the training popup through its Display(), which refreshes the page it last had
        // open, and then closes this popup without a fade.
        TrainingPopupBehaviour trainingPopup = GenericPopupBehaviour.GetPopup("Training Panel").GetComponent<TrainingPopupBehaviour>();
        trainingPopup.Display();
        this.CloseWithoutFading();
    }

    private void Start()
    {
        base.Start();
    }

    private void SetCheckBox()
    {
        // The toggle appears only for the wall breaker, and only when the player owns one of its
        // upgrades of type "TAR". Its tick follows toogleValue.
        if (this.troopType == TroopStats.TROOP_TYPE_WALL_BREAKER)
        {
            TroopUpgrade troopUpgrade = GameManager.GetPlayerData().GetTroopUpgrade(TroopStats.TROOP_TYPE_WALL_BREAKER);
            Dictionary<int, UpgradeStats> troopUpgradeStats = WorldStats.GetInstance().GetTroopUpgradeStats(TroopStats.TROOP_TYPE_WALL_BREAKER);
            bool hasTargetUpgrade = false;
            foreach (int upgradeId in troopUpgradeStats.Keys)
            {
                if (troopUpgradeStats[upgradeId].GetUpgradeType() == "TAR" && troopUpgrade != null && troopUpgrade.HasUpgrade(troopUpgradeStats[upgradeId].GetID()))
                {
                    hasTargetUpgrade = true;
                }
            }
            if (hasTargetUpgrade)
            {
                this.toogleOBJ.SetActive(true);
                this.toogleSelect.SetActive(this.toogleValue);
                return;
            }
            this.toogleOBJ.SetActive(false);
            return;
        }
        this.toogleOBJ.SetActive(false);
    }

    public void ChangeCheckBox()
    {
        // The new value is stored on the player data at once, and then the toggle is redrawn.
        this.toogleValue = !this.toogleValue;
        GameManager.GetPlayerData().wallBreakerSpecialTarget = this.toogleValue;
        this.SetCheckBox();
    }

    private void PrepareSwitchButton()
    {
        // Sets this popup as the target of the button's method call.
        this.m_switchStatsButton.scriptWithMethodToInvoke = this;

        // Only the two ranger types get the switch. The button stores the other type and shows its
        // picture, so each type switches to the other.
        bool active = (this.troopType == TroopStats.TROOP_TYPE_RANGERS_POD) || (this.troopType == TroopStats.TROOP_TYPE_RANGER);
        this.m_switchStatsButton.gameObject.SetActive(active);
        if (active)
        {
            if (this.troopType == TroopStats.TROOP_TYPE_RANGERS_POD)
            {
                this.m_switchTroopSprite.SetFrame(0, 24);
                this.m_switchStatsButton.data = TroopStats.TROOP_TYPE_RANGER;
            }
            else
            {
                this.m_switchTroopSprite.SetFrame(0, 23);
                this.m_switchStatsButton.data = TroopStats.TROOP_TYPE_RANGERS_POD;
            }
        }
    }

    private void OnSwitchStats()
    {
        // Rebuilds the whole popup for the stored troop type.
        this.Display((int)this.m_switchStatsButton.data);
    }
}
