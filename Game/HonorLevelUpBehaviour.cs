/*
 * Shows the honour rank reached, with its icon, name and bonus values, either directly through
 * Display or queued through RegisterDisplay until the notification manager calls OnScreenIsEmpty.
 * The displayedFromGuildPanel flag records which path opened the popup and decides how Close hides
 * it. Close sets the flag back to true afterwards.
 */
using UnityEngine;
using SOLNOZO.Model;

public class HonorLevelUpBehaviour : GenericPopupBehaviour
{
    public UIButton ButtonAwesome;
	public PackedSprite honorIcon;
	public SpriteText honorRankName;
	public SpriteText goldBonusLabel;
	public SpriteText beerBonusLabel;
	public SpriteText defenseCapacityLabel;
    private int level;
    private bool displayedFromGuildPanel = true;

    /// <summary>
    /// Rebinds the button on each call, reads the name and bonuses for level from WorldStats, then
    /// shows the popup and calls MapManager.FadeBlackBackground.
    /// </summary>
    public void Display(int level)
    {
		this.ButtonAwesome.SetValueChangedDelegate(OnButtonOk);
		
		System.Collections.Generic.List<SOLNOZO.Model.HonorStats> honors = SOLNOZO.Model.WorldStats.GetInstance().GetHonorStats();

		this.honorIcon.SetFrame(0, level);
		this.honorRankName.Text = "{honor_" + honors[level].GetName() + "}";

		// The gold and beer labels show percentage values for bonus indexes 0 and 1, and the
		// defense label shows the plain value for index 2.
		this.goldBonusLabel.Text = "+" + SOLNOZO.Model.WorldStats.GetInstance().GetHonorBonusPercentageValue(level, 0).ToString() + "%";
		this.beerBonusLabel.Text = "+" + SOLNOZO.Model.WorldStats.GetInstance().GetHonorBonusPercentageValue(level, 1).ToString() + "%";
		this.defenseCapacityLabel.Text = SOLNOZO.Model.WorldStats.GetInstance().GetHonorBonusValue(level, 2).ToString();

		this.Display();
		
        MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -3.9f);
    }

    public void RegisterDisplay(int level)
    {
        // Clears the flag and stores level so the queued callback can display it later.
        this.displayedFromGuildPanel = false;
        this.level = level;
        GameManager.Instance.notificationManager.RegisterInQueue(OnScreenIsEmpty);
    }

    public void OnScreenIsEmpty()
    {
        this.Display(this.level);
        SoundManager.Instance.PlaySound(SoundList.popupAward);
    }

    public override void Close()
    {
        // RateGamePopup.ShowDuringGameplay runs on every close. The guild panel path closes
        // without fading and calls FadeBlackBackground with a different last argument, while the
        // queued path uses the base close.
        RateGamePopup.ShowDuringGameplay();

        if (this.displayedFromGuildPanel)
        {
            this.CloseWithoutFading();
            MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -1.9f);
        }
        else
        {
            base.Close();
        }

        // Reset so that a later direct Display call counts as opened from the guild panel.
        this.displayedFromGuildPanel = true;
    }

    public void OnButtonOk(IUIObject button)
    {
        this.Close();
    }
}
