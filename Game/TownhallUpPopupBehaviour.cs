/*
 * Shows the popup that celebrates a townhall upgrade. Display records the building and its stats,
 * then queues OnScreenIsEmpty with the notification manager, so the popup's content is built only
 * when that queue reaches it. That callback wires the OK button, fills the unlock list, places the
 * building image and the guild-fight bonus, and starts the reward music. Update then pulses two
 * shine sprites every frame until OK closes the popup and hands off to the rate-game prompt.
 */
using System.Resources;
using UnityEngine;
using SOLNOZO.Model;

public class TownhallUpPopupBehaviour:GenericPopupBehaviour
{
    private const float LEVEL_WITH_BONUS_Y = 159.0f;
    private const float LEVEL_NO_BONUS_Y = 81.9f;

    public GameObject Frame;
    public UIButton ButtonOk;
    public UnlockListBehaviour UnlockList;
    public SpriteText Level;
    public PackedSprite Shining1;
    public PackedSprite Shining2; 

    [SerializeField]
    private SpriteText m_guildFightBonus;

    private BuildingEditBehaviour buildingGameObject;
    /// <summary>
    /// Stats for the building's type and level, read by SetBuildingImages and ReinitVisuals; both
    /// need Display to have set it first.
    /// </summary>
    private BuildingStats currentLevelBuildingStats;
    /// <summary>
    /// Direction of the shine pulse: true grows the timer, false shrinks it.
    /// </summary>
    private bool switcher;
    private float timer;
    private GameObject building;


    public void Display(BuildingEditBehaviour buildingGameObject)
    {
        this.buildingGameObject = buildingGameObject;
        Building bd = buildingGameObject.GetBuildingData();
        currentLevelBuildingStats = WorldStats.GetInstance().GetBuildingStats(bd.GetType(),bd.GetLevel());
        Level.Text = bd.GetLevel().ToString();
        // Nothing visible is built here; the rest waits until the notification queue calls
        // OnScreenIsEmpty.
        GameManager.Instance.notificationManager.RegisterInQueue(OnScreenIsEmpty);
    }

    public void OnScreenIsEmpty()
    {
        ButtonOk.SetValueChangedDelegate(OnButtonOk);
        Building bd = buildingGameObject.GetBuildingData();

        // Register the transition callback in advance so that this module can adjust
        // the list to the camera resolution when the popup has transitioned and the
        // camera is active in the viewport.
        panel.AddTempTransitionDelegate(UnlockList.TransitionEnd);

        Display();
        // Show compares a level with the next one, so passing the new level minus one lists what
        // this upgrade unlocked: a townhall now at 5 lists the gains from 4 to 5.
        UnlockList.Show(bd.GetLevel()-1);
        SetBuildingImages();
        SetGuildFightBonus();
        this.StartSecureCoroutine(PlayBigRewardMusicSequence(), null);
    }

    private void SetBuildingImages()
    {

        GameObjectExt.InstanciateBuildingImage(Frame, building, currentLevelBuildingStats, buildingGameObject.GetBuildingData(), true);
        
    }

    private void SetGuildFightBonus()
    {
        if (GameManager.GetPlayerData() == null) return;

        // Reads the townhall level from player data rather than from the displayed building.
        int p_newLevel = GameManager.GetPlayerData().GetTownhallLevel();
        int p_pointsGotten = GuildWar.GetBonusTHPoints(p_newLevel);
        Transform p_levelTransform = Level.transform.parent;

        // With no bonus, the level block drops to the lower position so it doesn't leave a gap
        // where the hidden bonus line would be.
        if (p_pointsGotten == 0)
        {
            // Reajust level position.
            p_levelTransform.localPosition = new Vector3(p_levelTransform.localPosition.x, LEVEL_NO_BONUS_Y, p_levelTransform.localPosition.z);

            // Hide bonus text.
            m_guildFightBonus.gameObject.SetActive(false);
        }
        else
        {
            // Reajust level position.
            p_levelTransform.localPosition = new Vector3(p_levelTransform.localPosition.x, LEVEL_WITH_BONUS_Y, p_levelTransform.localPosition.z);

            // Show bonus text.
            m_guildFightBonus.gameObject.SetActive(true);

            // Set bonus points value.
            m_guildFightBonus.SetText("{levelup_guildfightbonus}", "$value", p_pointsGotten.ToString());
        }
    }

    private void ReinitVisuals(GameObject obj)
    {
        // Troop-gatherer images keep their sprite on a "Thumbnail" child; the other types keep it
        // on the object itself, and only their direct children get the parent's layer.
        if (currentLevelBuildingStats.GetType() == BuildingStats.TYPE_TROUP_GATHERER)
        {
            Transform thumbTransform = obj.transform.FindChild("Thumbnail");
            thumbTransform.gameObject.layer = obj.transform.parent.gameObject.layer;
            // The sprite is refreshed from a temporary Building made from the current stats, not
            // from the real building.
            BuildingBehaviour.AdaptVisualBasedOnLevelAndQuantity(thumbTransform.GetComponent<PackedSprite>(), new Building(currentLevelBuildingStats.GetType(), currentLevelBuildingStats.GetLevel(), 1500, 0, 0, 0, 0, 0, false), currentLevelBuildingStats.GetLevel(), false);
        }
        else
        {

            BuildingBehaviour.AdaptVisualBasedOnLevelAndQuantity(obj.GetComponent<PackedSprite>(), new Building(currentLevelBuildingStats.GetType(), currentLevelBuildingStats.GetLevel(), 1500, 0, 0, 0, 0, 0, false), currentLevelBuildingStats.GetLevel(), false);
            for (int i = 0; i < obj.transform.childCount; i++)
                obj.transform.GetChild(i).gameObject.layer = obj.transform.parent.gameObject.layer;
        }
    }


    new void Start()
    {
        // Start and Update hide the base versions with new, so they call base explicitly to keep
        // the base popup logic running.
        base.Start();
    }

    new public void Update()
    {
        float min = 0.8f;
        float max = 1f;
        // The timer moves 0.25 per second and stays within 0.8 to 1, so one sweep takes 0.8 s. It
        // starts at 0, so the first frame clamps it to 0.8 and flips the direction to rising.
        if (switcher)
            timer += Time.deltaTime * 0.25f;
        else
            timer -= Time.deltaTime * 0.25f;

        timer = Mathf.Clamp(timer, min, max);

        if (timer == min || timer == max)
            switcher = !switcher;

        // The two scales run in opposite phase: at timer 0.8, Shining1 is 2 × 1.0 = 2.0 and
        // Shining2 is 1.44; at timer 1, they are 1.6 and 1.8.
        Shining1.transform.localScale = new Vector3(2, 2, 2) * (min + (max - timer));
        Shining2.transform.localScale = new Vector3(1.8f, 1.8f, 1.8f) * timer;

        base.Update();
    }


    public void OnButtonOk(IUIObject button)
    {
        Close();
        // Runs after Close, so the rate prompt comes only once the upgrade popup is dismissed.
        RateGamePopup.ShowOnTowhhallUpgraded();
    }

    void OnDestroy()
    {
        buildingGameObject = null ;
    }

}
