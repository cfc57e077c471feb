/*
 * Drives the online bonus button and the boost tower buttons of the edit screen. A new bonus
 * arrives through StartNewBonusCountdown, which stores BonusCurrentStats and sets
 * isWaitingForBonus. UpdateOnlineBonusLogic then counts down to the player's last bonus timestamp
 * plus the cooldown, updates the button label and the popup, and lights the shine once the bonus
 * can be taken. Clicks go through CollectOnlineBonus or CollectOnlineTroopBonus, which recheck the
 * bonus id and the cooldown before the Player model collects; a collect animation or a player data
 * refresh follows. For the selected tower, PrepareBoostButtons builds three secondary buttons, and
 * each opens a confirmation whose yes runs ValidateSwitching. ValidateSwitching may detour through
 * a Nectar transaction and runs again after that transaction succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using SOLNOZO.Model;

/* Here is the UI for the "main" screen when the player is playing.
 * It will take care of the buttons and menu of the game.
 * It will link the UI event with the corresponding logic in the map manager.
 */
public partial class EditUIManager : MonoBehaviour
{
	public const int SideActivityButtonCount = 4; // 2 rows x 2 columns

	private long bonusCurrentStateTimestamp; // before every redraw("Update" method) we save the timestamp
											 // of the current BonusCurrentState. This method should be changed.

	private bool isWaitingForBonus = false; // if "true" then bonus is already in use or is on a cooldown

	/// <summary>
	/// Null means no bonus is left, and StartNewBonusCountdown then shows the tomorrow label
	/// instead of a countdown; otherwise it holds the bonus that the collect and drop handlers act
	/// on.
	/// </summary>
	public SOLNOZO.Model.OnlineBonusStats BonusCurrentStats { get; private set; } // information about the current bonus

	/// <summary>
	/// Backing field for OnlineBonusPopup, filled on first read.
	/// </summary>
	private OnlineBonusPopupBehaviour m_onlineBonusPopup;
	private Vector3 m_buildingNamePositionSecondaryBoostOffset = Vector3.zero;

	private OnSceenIsEmpty notificationOnScreenIsEmpty;
	private bool giftsAcknowledged;
	private bool m_questDurationCalculated;
	private int m_questTotalDuration;
	public bool QuestIconDownloaded;
	public TabbedPopupBehaviour ActivitiesPanel;
	public RotateActivities RotateActivities;
	private Dictionary<SideActivityButton, bool> _activeActivities;
	public GameObject AtWarBackground;
	public PackedSprite AtWarGuildEmblem;
	public long nextUIUpdateTimestamp;
	public long nextWarScoreUpdateTimestamp;
	public UIProgressBar BeerProgressBar;
	public UIProgressBar GoldProgressBar;
	public UIProgressBar NectarProgressBar;
	public UIProgressBar RubyProgressBar;
	public UIProgressBar ExperienceProgressBar;
	public SpriteText BeerProgressBarMax;
	public SpriteText GoldProgressBarMax;
	public SpriteText NectarProgressBarMax;
	public SpriteText Level;
	public static bool SHOW_PROMO;
	public static bool SHOW_REDEEM_CODE;
	private int processRefreshButtons;
	public UIButton GuildButton;
	public UIButton LeaguesButton;
	public UIButton AttackButton;
	public UIButton BuyButton;
	private GameObject BuyStamp;
	public UIButton EventsButton;
	public UIButton OrganizeButton;
	public UIButton OnlineBonusButton;
	public UIButton AchievementButton;
	public UIButton CrossPromoButton;
	public UIButton RedeemCodeButton;
	public QuestInfoCloudBehaviour QuestCloud;
	public GameObject NotificationStamp;
	public SpriteText PlayerLabel;
	public SpriteText CrownsLabel;
	public SpriteText ProtectionLabel;
	public SpriteText WorkersLabel;
	public SpriteText BuildingNameLabel;
	public SpriteText ArchitectLabel;
	public SpriteText BuyModeLabel;
	private SpriteText accelerateButtonPriceLabel;
	private GameObject accelerateButtonDiscountLabel;
	private GameObject accelerateButtonOldPriceLabel;
	/// <summary>
	/// Text under the bonus button: a countdown, the new-bonus text or the tomorrow text. Every
	/// write to it in this class checks it for null first.
	/// </summary>
	private SpriteText m_onlineBonusButtonTimeLabel;
	private UIPanel m_onlineBonusIcon;
	/// <summary>
	/// Glow on the bonus button, switched on and off by ActivateOnlineBonusShine.
	/// </summary>
	private UIPanel m_onlineBonusShiny;
	/// <summary>
	/// Parent of the bonus resource icons; ShowOnlineBonusBar toggles the renderers of its direct
	/// children, not the objects themselves.
	/// </summary>
	private GameObject m_onlineBonusBar;
	public GameObject AccelerateButtonPrefab;
	public GameObject CollectBeerButtonPrefab;
	public GameObject CollectGoldButtonPrefab;
	public GameObject CollectNectarButtonPrefab;
	public GameObject CancelButtonPrefab;
	public GameObject DeleteButtonPrefab;
	public GameObject UpgradeButtonPrefab;
	public GameObject InfoButtonPrefab;
	public GameObject TrainButtonPrefab;
	public GameObject ImproveButtonPrefab;
	public GameObject ShowImprovesButtonPrefab;
	public GameObject MailButtonPrefab;
	public GameObject TroopButtonPrefab;
	public GameObject RepairButtonPrefab;
	public GameObject GuildButtonPrefab;
	public GameObject HeroButtonPrefab;
	public GameObject CraftButtonPrefab;
	public GameObject TrainHeroButtonPrefab;
	public GameObject AsgardButtonPrefab;
	public GameObject SummonHeroButtonPrefab;
	public GameObject SelectRowOfWallPrefab;
	public GameObject RearmButtonPrefab;
	public GameObject AutoRearmButtonPrefab;
	public GameObject BoostButtonPrefab;
	public GameObject RearmAllButtonPrefab;
	public GameObject RearmMenuButtonPrefab;
	public GameObject ArtifactsButtonPrefab;
	public GameObject BoostCritButtonPrefab;
	public GameObject BoostDmgButtonPrefab;
	public GameObject BoostProtButtonPrefab;
	public UIButton AMSelectRowButton;
	public UIButton AMFlipRowButton;
	public UIButton AMSaveButton;
	public UIButton AMRemoveModeButton;
	public UIButton AMRemoveAllButton;
	public UIButton AMContinuousPuttingButton;
	private Transform AMZoomIn;
	private Transform AMZoomOut;
	public GameObject AMLeftButtons;
	public GameObject AMRightButtons;
	public GameObject ButtonHolderPrefab;
	public UIPanel ButtonHolder;
	public UIPanel SecondaryButtonHolder;
	public GameObject BottomUIPanel;
	public GameObject TopUIPanel;
	public GameObject TopCenterUIPanel;
	public GameObject ArchitectUIPanel;
	public GameObject BuyUIPanel;
	public GameObject MissionButtonPanel;
	public GameObject BottomCenterUIPanel;
	public SaleOfferPopupBehaviour specialOfferPopup;
	public HeroTrainPopupBehaviour heroTrainingPopup;
	public HeroInfoPopupBehaviour heroInfoPopup;
	public ItemCraftMenuPopupBehaviour craftingPopup;
	public HeroHotelPopupBehaviour asgardGatePopup;
	public SummonHeroPopupBehaviour summonHeroPopup;
	public ShopMenuPopupBehaviour shopMenuPopup;
	public UberInfoPopupBehaviour uberInfoPopup;
	public ArtifactCraftingPopupBehaviour artifactCraftingPopup;
	public GameObject VikingsMapManager;
	public GameObject UndeadMapManager;
	public GameObject SettingsPanel;
	private bool blockPanelForTutorial;
	private bool nectarShown;
	public Transform SecondaryPanelArrow;
	private Vector3 m_buildingNamePositionPrimary;
	private Vector3 m_buildingNamePositionSecondary;
	private GameObject[][] buttonsPerType;
	/// <summary>
	/// Building whose buttons are shown; the boost handlers read its level and current boost, and
	/// the three dialog handlers return early when it or its data is null.
	/// </summary>
	private BuildingEditBehaviour currentBuilding;
	private List<BuildingEditBehaviour> currentMultiselection;
	private bool autoShowChangelog;
	public SideOfferButtonObject[] SideOfferButtonList;
	public SideButtonActivityObject[] SideActivityButtonList;
	private bool architectMode;
	private bool mapModified;
	private bool isRemoveMode;
	private bool moveMode;
	private bool continuousPuting;
	public bool IsTutoTrainTroops;
	private bool isRefreshCurrentButtonsQueued;
	private bool buyMode;
	private bool waitingForAcknowledge;
	private static bool joinedPopupShownAtStart;
	public GameObject OrganizeModeBuildingItemPrefab;
	public UIScrollList OrganizeModeBuildingList;
	public PackedSprite OrganizeModeListBackground;
	private static Action<int> intCallback;
	private int guildEmblemId = -1;
	private bool m_hideSecondaryButtons = true;
	private List<GameObject> DisplayedButtons = new List<GameObject>();
	/// <summary>
	/// Secondary buttons that are currently built; PrepareBoostButtons appends its three boost
	/// buttons here.
	/// </summary>
	private List<GameObject> DisplayedSecondaryButtons = new List<GameObject>();
	private List<SOLNOZO.Model.Gift> rewardsToAcknowledge = new List<SOLNOZO.Model.Gift>();
	private Dictionary<int, GemTreeAnimationBehaviour> gemTreeAnimationDictionary = new Dictionary<int, GemTreeAnimationBehaviour>();
	/// <summary>
	/// Button tints exposed in the Inspector; these initial values are only defaults that a
	/// serialized value on the component replaces.
	/// </summary>
	[SerializeField]
	private Color m_buttonColorGreen = new Color(0.631f, 0.792f, 0.286f);
	[SerializeField]
	private Color m_buttonColorRed = new Color(0.824f, 0.502f, 0.408f);
	[SerializeField]
	private Color m_buttonColorNormal = new Color(0.875f, 0.714f, 0.549f);
	[SerializeField]
	private Color m_buttonColorInactive = new Color(0.547f, 0.446f, 0.343f);
	private Dictionary<string, List<BuildingEditBehaviour>> buildingStash = new Dictionary<string, List<BuildingEditBehaviour>>();
	private Dictionary<string, BuildingStashItemBehaviour> buildingStashKeyToListItem = new Dictionary<string, BuildingStashItemBehaviour>();
	private bool saveMap = true;
	private string[] levelUpMessages = new string[] { "{fb_levelup_msg1}", "{fb_levelup_msg2}", "{fb_levelup_msg3}" };
	private string[] levelUpImages = new string[] { "level/Levelup.png" };
	private string[] WarEndMessages = new string[] { "{fb_warend_msg1}", "{fb_warend_msg2}", "{fb_warend_msg3}" };
	private string[] WarEndImages = new string[] { "attack/Epic.png" };

	/// <summary>
	/// Finds the popup by name once and caches its component. Unity's null comparison is also true
	/// for a destroyed object, so a destroyed popup is looked up again.
	/// </summary>
	private OnlineBonusPopupBehaviour OnlineBonusPopup
	{
		get
		{
			if (m_onlineBonusPopup == null)
			{
				m_onlineBonusPopup = GenericPopupBehaviour.GetPopup("Online Bonus Panel").GetComponent<OnlineBonusPopupBehaviour>();
			}

			return m_onlineBonusPopup;
		}
	}

	/// <summary>
	/// Started by StartNewBonusCountdown only when the cooldown has already passed at the moment
	/// the bonus arrives.
	/// </summary>
	private IEnumerator TriggerShinyAnimationWithDelay()
	{
		// if updating Shiny Animation is done right after the first load, then it can be missed(because of some resource updates)
		// therefore we should give some time to catch up (for safetity).
		yield return new WaitForSeconds(2.0f);

		// just extra safety to check that onlineBonusShiny is still there.
		if (m_onlineBonusShiny != null)
			ActivateOnlineBonusShine(true);
	}

	// if new info about bonus arrived from FB then we update all variables and logic
	public void StartNewBonusCountdown(SOLNOZO.Model.OnlineBonusStats newBonus)
	{
		// Stored before any check so that the countdown and the collect handlers read the new
		// bonus. The shine is cleared here and lit again only when this bonus is ready.
		BonusCurrentStats = newBonus;
		ActivateOnlineBonusShine(false);

		if (BonusCurrentStats != null) // all bonus is in use
		{
			// Hands the countdown to UpdateOnlineBonusLogic, which clears the flag when the
			// cooldown ends.
			isWaitingForBonus = true;

			// The cooldown is in minutes: 30 gives 30 * 60 * 1000 = 1,800,000 ms added to the last
			// bonus timestamp. If now is already past that, the bonus is ready at once and the
			// shine follows after the delay.
			if (GameManager.GetTimeNowInMiliseconds() >= GameManager.GetPlayerData().BonusTimestampInMiliseconds + newBonus.Cooldown * 60 * 1000)
				MonoBehaviorExt.StartSecureCoroutine(this, TriggerShinyAnimationWithDelay(), null);
		}
		else if (m_onlineBonusButtonTimeLabel != null)
			m_onlineBonusButtonTimeLabel.Text = "{tomorrow}!";
	}

	/// <summary>
	/// Collect path after any confirmation. The Player model decides whether collection succeeds,
	/// with Boats as the troop choice. For a currency bonus, only the first entry of Bonuses is
	/// animated, starting from the clicked object's position; other bonus types only refresh the
	/// player data.
	/// </summary>
	private void FinalizeCollect(IUIObject obj)
	{
		SOLNOZO.Model.OnlineBonusStats bonusStats = BonusCurrentStats;
		SOLNOZO.Model.Player player = GameManager.GetPlayerData();

		if (player.CollectOnlineBonus(bonusStats, SOLNOZO.Model.Bonus.TroopChoice.Boats))
		{
			if (bonusStats.Bonuses[0] is SOLNOZO.Model.CurrencyBonus)
			{
				SOLNOZO.Model.CurrencyBonus cb = bonusStats.Bonuses[0] as SOLNOZO.Model.CurrencyBonus;
				// The animated amount is computed by the Player model from the bonus entry, not
				// read straight from it.
				int amount = player.GetCurrencyAmountFromBonus(cb);

				MonoBehaviorExt.StartSecureCoroutine(this, TriggerCollectAnimationWithUpdateData(
					obj.transform.position,
					SOLNOZO.Model.BuildingStats.CastToProductionType(cb.Currency),
					amount,
					"GUI",
					false
				), null);
			}
			else
				UpdatePlayerData();
		}
	}

	// this function is called when the player clicks on the bonus icon
	public void CollectOnlineBonus(IUIObject obj)
	{
		SOLNOZO.Model.Player player = GameManager.GetPlayerData();

		// Three guards: a bonus exists, it is still the player's current bonus, and its cooldown
		// is over. If any fails, the click does nothing.
		if (BonusCurrentStats != null
			&& BonusCurrentStats.Id == player.BonusCurrent // ( this condition can be false only if the user has the game opened from 2 browser tabs)
			&& CanCollectBonus())
		{
			// Collects at once when the whole bonus can be claimed; otherwise a confirmation runs
			// FinalizeCollect only on yes, and no closes it with no action.
			if (player.IsAbleToClaimWholeBonus(BonusCurrentStats.Bonuses))
				FinalizeCollect(obj);
			else
				GenericPopupBehaviour
					.GetPopupWithoutActivation("ConfirmationPanel")
					.GetComponent<ConfirmationPopupBehaviour>()
					.Display(
						"{newconfirm_title}",
						"{online_bonus_confirmation}",
						"{yes}", "{no}",
						FinalizeCollect,
						null, null, null
					);
		}
	}

	// this function is called when the player clicks on "Drop bonus" button after trying to claim the "Claim All" bonus
	public void DropOnlineBonus(IUIObject obj)
	{
		SOLNOZO.Model.Player player = GameManager.GetPlayerData();

		// Same guards as CollectOnlineBonus. The drop itself is left to the Player model, and
		// nothing is redrawn here. The troop choice panel also receives this method as its drop
		// callback.
		if (BonusCurrentStats != null
			&& BonusCurrentStats.Id == player.BonusCurrent // ( this condition can be false only if the user has the game opened from 2 browser tabs)
			&& CanCollectBonus())
		{
			player.DropOnlineBonus(BonusCurrentStats);
		}
	}

	// checks the cooldown time for the bonus
	private bool CanCollectBonus()
	{
		// BonusCurrentStats must not be null, and every caller checks it first. Ready once now
		// reaches the last timestamp plus the cooldown: a timestamp of 1,000,000 with a 600,000 ms
		// cooldown is ready from 1,600,000 on.
		return (GameManager.GetTimeNowInMiliseconds() >= GameManager.GetPlayerData().BonusTimestampInMiliseconds + BonusCurrentStats.GetCooldownInMilis());
	}

	// Turn the bonus resource icons visibility. We call this function only 2 time (or less):
	// 1. When bonus type is "currency" we show these icons for a few seconds after bonus is accepted.
	// 2. In Update() if the player has the game window open at the exact moment the bonus cooldown happens, then these icons will appear(instead of bonus timer).
	// These icons will disapear once another bonus is nearing the collection time
	public void ShowOnlineBonusBar(bool tf)
	{
		// Only renderers are switched, so the children stay active. Showing plays the panel's
		// bring-in; hiding plays no transition out.
		foreach (Transform child in m_onlineBonusBar.transform)
		{
			child.renderer.enabled = tf;
		}

		UIPanel onlineBonusBarPanel = m_onlineBonusBar.GetComponent<UIPanel>();

		// BringIn is skipped while a transition is running, so repeated calls do not restart the
		// animation.
		if (tf && !onlineBonusBarPanel.IsTransitioning)
			onlineBonusBarPanel.BringIn();
	}

	// this method handles the button event
	public void OnOnlineBonusButton()
	{
		// Clears the hint arrow before opening the popup for the current bonus, which is passed
		// even when it is null.
		HideButtonArrow(OnlineBonusButton);
		OnlineBonusPopup.Display(BonusCurrentStats);
	}

	/// <summary>
	/// On turns the object back on and plays its bring-in unless a transition is running; off
	/// deactivates it at once with no animation.
	/// </summary>
	private void ActivateOnlineBonusShine(bool trigger)
	{
		if (trigger)
		{
			m_onlineBonusShiny.gameObject.SetActive(true);

			if (!m_onlineBonusShiny.IsTransitioning)
				m_onlineBonusShiny.BringIn();
		}
		else
			m_onlineBonusShiny.gameObject.SetActive(false);
	}

	// this method updates bonus logic. Is called every frame(60-ish) to constantly check for changes.
	private void UpdateOnlineBonusLogic()
	{
		// Read once, so the countdown, the ready test and the stored second all use the same
		// instant.
		long timeNowInMiliseconds = GameManager.GetTimeNowInMiliseconds();
		SOLNOZO.Model.Player player = GameManager.GetPlayerData();

		// When the last bonus time is not today, the day has rolled over: an open popup is closed
		// and the Player model refreshes the bonus.
		if (!GameManager.IsToday(player.BonusTimestampInMiliseconds))
		{
			if (OnlineBonusPopup.isVisible)
				OnlineBonusPopup.Close();

			player.UpdateOnlineBonus();
		}

		// When not waiting and a bonus exists, the bonus icon is brought in if it is active and
		// not already transitioning.
		if (isWaitingForBonus)
		{
			// Recomputed on each call from the stored timestamp, so a newer timestamp after a
			// collect moves the target with no extra bookkeeping.
			long timeWhenBonusWillBeNextTime = player.BonusTimestampInMiliseconds + BonusCurrentStats.GetCooldownInMilis(); // bonus can be collected if we passed this timestamp

			if (OnlineBonusPopup.isVisible)
				OnlineBonusPopup.UpdateTimeText(timeWhenBonusWillBeNextTime);

			// Once ready, the label and the shine switch to the new-bonus state and the flag
			// clears, so this branch runs once per countdown. Until then the label shows the
			// remaining time; 90,000 ms left is formatted by WorldStats.
			if (timeNowInMiliseconds >= timeWhenBonusWillBeNextTime)
			{
				if (m_onlineBonusButtonTimeLabel != null)
					m_onlineBonusButtonTimeLabel.Text = "{edit_ui_new_bonus}";

				if (m_onlineBonusShiny != null)
					ActivateOnlineBonusShine(true);

				isWaitingForBonus = false;
			}
			else if (m_onlineBonusButtonTimeLabel != null)
				m_onlineBonusButtonTimeLabel.Text = SOLNOZO.Model.WorldStats.ConvertMilisecondsToString(timeWhenBonusWillBeNextTime - timeNowInMiliseconds);
		}
		else if (BonusCurrentStats != null && m_onlineBonusIcon.gameObject.activeSelf && !m_onlineBonusIcon.IsTransitioning)
			m_onlineBonusIcon.BringIn();

		// The day text refreshes on every call while the popup is visible, whether or not a
		// countdown is running.
		if (OnlineBonusPopup.isVisible)
			OnlineBonusPopup.UpdateDayText();

		// Kept in whole seconds: 12,345,678 ms becomes 12,345, the value CheckForNewBonusSeconds
		// compares against.
		bonusCurrentStateTimestamp = timeNowInMiliseconds / 1000; // timestamp is in miliseconds. We divide it by 1000 for "per second" check.
	}

	// this method checks for delta "1 second" since previous frame.(Used inside Update().
	private bool CheckForNewBonusSeconds()
	{
		// True when the current whole second differs from the stored one. With 12,345 stored and
		// now at 12,346,010 ms, the second is 12,346, so the result is true. Before the first
		// UpdateOnlineBonusLogic the stored value is 0, so it returns true.
		return (bonusCurrentStateTimestamp == GameManager.GetTimeNowInMiliseconds() / 1000) ? false : true; // devision without remainder
	}

	#region Troops Choice Panel after bonus is collected
	// this function is called when the player clicks on the bonus icon
	public void CollectOnlineTroopBonus(IUIObject obj)
	{
		SOLNOZO.Model.Player player = GameManager.GetPlayerData();

		// Same three guards as a direct collect, but this opens the troop choice panel. Its five
		// callbacks each handle one answer: boats, taverns, resources, drop or cancel.
		if (BonusCurrentStats != null
			&& BonusCurrentStats.Id == player.BonusCurrent // ( this condition can be false only if the user has the game opened from 2 browser tabs)
			&& CanCollectBonus())
		{
			GenericPopupBehaviour.GetPopupWithoutActivation("Bonus Troops Panel").GetComponent<BonusTroopChoicePanel>().Display(
					BonusCurrentStats,
					OnlineTroopBonusBoats, OnlineTroopBonusTaverns, OnlineTroopBonusResources, DropOnlineBonus, OnlineTroopBonusCancel
				);
		}
	}

	/// <summary>
	/// Each troop handler collects the current bonus with its own troop choice and refreshes player
	/// data only when the Player model reports success.
	/// </summary>
	private void OnlineTroopBonusBoats(IUIObject obj)
	{
		bool hasCollectedBonus = GameManager.GetPlayerData().CollectOnlineBonus(BonusCurrentStats, Bonus.TroopChoice.Boats);

		if (hasCollectedBonus)
			UpdatePlayerData();
	}

	private void OnlineTroopBonusTaverns(IUIObject obj)
	{
		bool hasCollectedBonus = GameManager.GetPlayerData().CollectOnlineBonus(BonusCurrentStats, Bonus.TroopChoice.Taverns);

		if (hasCollectedBonus)
			UpdatePlayerData();
	}

	/// <summary>
	/// Resources choice: a version of the bonus with its troops turned into currency is built.
	/// After a successful collect, the last entry of that version gives the currency type and the
	/// amount for the animation.
	/// </summary>
	private void OnlineTroopBonusResources(IUIObject obj)
	{
		SOLNOZO.Model.Player player = GameManager.GetPlayerData();
		SOLNOZO.Model.OnlineBonusStats bonusStats = SOLNOZO.Model.OnlineBonusStats.ChangeTroopsToCurrency(BonusCurrentStats, GameManager.GetPlayerData());

		bool hasCollectedBonus = player.CollectOnlineBonus(BonusCurrentStats, Bonus.TroopChoice.Resources);

		if (hasCollectedBonus)
		{
			SOLNOZO.Model.CurrencyBonus cb = bonusStats.Bonuses[bonusStats.Bonuses.Length - 1] as SOLNOZO.Model.CurrencyBonus;
			int amount = player.GetCurrencyAmountFromBonus(cb);
			MonoBehaviorExt.StartSecureCoroutine(this, TriggerCollectAnimationWithUpdateData(
				obj.transform.position,
				SOLNOZO.Model.BuildingStats.CastToProductionType(cb.Currency),
				amount,
				"GUI",
				false
			), null);
		}
	}

	/// <summary>
	/// Cancel goes back to the online bonus popup rather than simply closing the panel.
	/// </summary>
	private void OnlineTroopBonusCancel(IUIObject obj)
	{
		OnOnlineBonusButton();
	}
	#endregion
	#region Boost Tower

	// * BOOST TOWER BUTTON EVENTS *

	// Critical Boost
	private void OnBoostCrit()
	{
		// Shows no dialog when no building or building data is selected.
		if (currentBuilding == null || currentBuilding.GetBuildingData() == null)
			return;

		// Fetch the boost price data
		SOLNOZO.Model.BoostStats boostStats = SOLNOZO.Model.WorldStats.GetInstance().GetBoostStats(currentBuilding.GetBuildingData().GetLevel());

		// Fill a confirmation dialog with semi-dynamic strings
		string description = (currentBuilding.GetBuildingData().GetBoostType() == SOLNOZO.Model.Building.BoostType.None)
			? "{BoostCritActivate}"
			: "{BoostCritSwitch}";

		// Placeholders for the dialog text: $color and $white switch the numbers to the critical
		// color and back to white, while $chance and $multi come from the tower level's
		// BoostStats. The activate text is used when the tower has no boost, the switch text
		// otherwise.
		Dictionary<string, string> boostNumbers = new Dictionary<string, string>();
		boostNumbers.Add("$color", SOLNOZO.Model.BoostStats.TEXT_COLORS[(int)SOLNOZO.Model.Building.BoostType.Critical]);
		boostNumbers.Add("$white", "[#FFFFFF]");
		boostNumbers.Add("$chance", boostStats.GetCritChanceString());
		boostNumbers.Add("$multi", boostStats.GetCritMultiplierString());

		// Display the confirmation
		GenericPopupBehaviour
			.GetPopupWithoutActivation("ConfirmationPanel")
			.GetComponent<ConfirmationPopupBehaviour>()
			.Display(
				"{Boost Tower}", description,
				"{yes}", "{no}",
				(IUIObject o) =>
				{
					// Runs only on yes; no is given no callback.
					ValidateSwitching(SOLNOZO.Model.Building.BoostType.Critical);
				},
				null, boostNumbers
			);
	}

	// Damage Boost
	private void OnBoostDmg()
	{
		// Same flow as the critical boost, with damage texts and color.
		if (currentBuilding == null || currentBuilding.GetBuildingData() == null)
			return;

		// Fetch the boost price data
		SOLNOZO.Model.BoostStats boostStats = SOLNOZO.Model.WorldStats.GetInstance().GetBoostStats(currentBuilding.GetBuildingData().GetLevel());

		// Fill a confirmation dialog with semi-dynamic strings
		string description = (currentBuilding.GetBuildingData().GetBoostType() == SOLNOZO.Model.Building.BoostType.None)
			? "{BoostDmgActivate}"
			: "{BoostDmgSwitch}";

		// Unlike the critical dialog there is no $chance, since the damage text only takes a
		// multiplier.
		Dictionary<string, string> boostNumbers = new Dictionary<string, string>();
		boostNumbers.Add("$color", SOLNOZO.Model.BoostStats.TEXT_COLORS[(int)SOLNOZO.Model.Building.BoostType.Damage]);
		boostNumbers.Add("$white", "[#FFFFFF]");
		boostNumbers.Add("$multi", boostStats.GetDmgMultiplierString());

		// Display the confirmation
		GenericPopupBehaviour
			.GetPopupWithoutActivation("ConfirmationPanel")
			.GetComponent<ConfirmationPopupBehaviour>()
			.Display(
				"{Boost Tower}", description,
				"{yes}", "{no}",
				(IUIObject o) =>
				{
					ValidateSwitching(SOLNOZO.Model.Building.BoostType.Damage);
				},
				null, boostNumbers
			);
	}

	// Protection Boost
	private void OnBoostProt()
	{
		// Same flow again, with protection texts and color.
		if (currentBuilding == null || currentBuilding.GetBuildingData() == null)
			return;

		// Fetch the boost price data
		SOLNOZO.Model.BoostStats boostStats = SOLNOZO.Model.WorldStats.GetInstance().GetBoostStats(currentBuilding.GetBuildingData().GetLevel());

		// Fill a confirmation dialog with semi-dynamic strings
		string description = (currentBuilding.GetBuildingData().GetBoostType() == SOLNOZO.Model.Building.BoostType.None)
			? "{BoostProtActivate}"
			: "{BoostProtSwitch}";

		Dictionary<string, string> boostNumbers = new Dictionary<string, string>();
		boostNumbers.Add("$color", SOLNOZO.Model.BoostStats.TEXT_COLORS[(int)SOLNOZO.Model.Building.BoostType.Protection]);
		boostNumbers.Add("$white", "[#FFFFFF]");
		boostNumbers.Add("$multi", boostStats.GetProtMultiplierString());

		// Display the confirmation
		GenericPopupBehaviour
			.GetPopupWithoutActivation("ConfirmationPanel")
			.GetComponent<ConfirmationPopupBehaviour>()
			.Display(
				"{Boost Tower}", description,
				"{yes}", "{no}",
				(IUIObject o) =>
				{
					ValidateSwitching(SOLNOZO.Model.Building.BoostType.Protection);
				},
				null, boostNumbers
			);
	}

	// * PROPAGATES TO CLIENT, SERVER AND UI *		
	private void ValidateSwitching(SOLNOZO.Model.Building.BoostType nextBoost)
	{
		// Notify the client
		int error = currentBuilding.StartChangingBoost(nextBoost);

		// StartChangingBoost returns a code: -1 opens the builder purchase and -2 the currency
		// purchase. After a successful purchase, each purchase handler calls this method again to
		// retry the switch. Any other code skips both purchases.
		if (error == -1)
		{
			ProposeToBuyBuilder(nextBoost);
		}
		else if (error == -2)
		{
			ProposeToBuyCurrency(nextBoost);
		}

		// Make sure our EditMapManager knows about it
		ImportantGameObjectHolder.editMapManager.UpdateBoostEffects();

		// Gray the upcoming boost button
		RefreshCurrentButtons();

		// Update the ranges
		currentBuilding.ShowRange();
		// The map effects, buttons, range and visuals refresh on every path, including the -1 and
		// -2 paths, so the screen redraws even while the switch waits on a purchase.
		currentBuilding.UpdateBoostTowerVisuals();
	}

	public void ProposeToBuyBuilder(SOLNOZO.Model.Building.BoostType nextBoost)
	{
		SoundManager.Instance.PlaySound(31);

		// The level falls back to 1 when no building is selected. The price is 0 for a tower's
		// first boost and the level's switch cost when replacing a boost.
		var level = (currentBuilding != null) ? currentBuilding.GetBuildingData().GetLevel() : 1;
		SOLNOZO.Model.BoostStats boostStats = SOLNOZO.Model.WorldStats.GetInstance().GetBoostStats(level);
		var price = (currentBuilding.GetBuildingData().GetBoostType() == SOLNOZO.Model.Building.BoostType.None) ? 0 : boostStats.GetSwitchCost();
		// nextBoost travels as the transaction data, so the finished handler knows which boost to
		// retry.
		TransactionsHelper.StartTransaction(
			ShopStats.Currency.Nectar,
			price,
			OnBoostTowerTransactionBuilderFinishedHandler,
			nextBoost,
			TransactionsHelper.TransactionType.Builder);
	}

	public void OnBoostTowerTransactionBuilderFinishedHandler(TransactionsHelper helper)
	{
		// On success the data is converted back to a BoostType and the switch is retried; on
		// failure nothing happens.
		if (helper.Success)
			ValidateSwitching((SOLNOZO.Model.Building.BoostType)(int)helper.Data);
	}

	public void ProposeToBuyCurrency(SOLNOZO.Model.Building.BoostType nextBoost)
	{
		// Same level and price rule as ProposeToBuyBuilder, but it starts a currency transaction,
		// reports to its own handler and plays no sound.
		var level = (currentBuilding != null) ? currentBuilding.GetBuildingData().GetLevel() : 1;
		SOLNOZO.Model.BoostStats boostStats = SOLNOZO.Model.WorldStats.GetInstance().GetBoostStats(level);
		var price = (currentBuilding.GetBuildingData().GetBoostType() == SOLNOZO.Model.Building.BoostType.None) ? 0 : boostStats.GetSwitchCost();
		TransactionsHelper.StartTransaction(
			ShopStats.Currency.Nectar,
			price,
			OnTransactionCurrencyFinishedHandler,
			nextBoost,
			TransactionsHelper.TransactionType.Currencies);

	}

	public void OnTransactionCurrencyFinishedHandler(TransactionsHelper helper)
	{
		// Same retry as the builder handler: success converts the data back to a BoostType and
		// runs ValidateSwitching again.
		if (helper.Success)
			ValidateSwitching((SOLNOZO.Model.Building.BoostType)(int)helper.Data);

	}

	// * UI DISPLAYING CODE *
	private void DisplayBoostButtons()
	{
		// Opens the secondary button panel in its boost layout.
		DisplaySecondaryButtons(true, SecondaryPanelType.BoostPanel);
	}

	private void PrepareBoostButtons()
	{
		// Each button's label is the level's string with a plus sign; its icon and price state are
		// set below.
		var level = (currentBuilding != null) ? currentBuilding.GetBuildingData().GetLevel() : 1;
		SOLNOZO.Model.BoostStats boostStats = SOLNOZO.Model.WorldStats.GetInstance().GetBoostStats(level);

		// Create new buttons for this particular boost tower and set their events to those
		GameObject btnCritHitChance = InstantiateBoostButton(BoostCritButtonPrefab, boostStats.GetCritChanceString());
		GameObject btnDmgMultiplier = InstantiateBoostButton(BoostDmgButtonPrefab, boostStats.GetDmgMultiplierString());
		GameObject btnProtMultiplier = InstantiateBoostButton(BoostProtButtonPrefab, boostStats.GetProtMultiplierString());
		// Added to the secondary list so they are tracked with the other displayed secondary
		// buttons.
		DisplayedSecondaryButtons.Add(btnCritHitChance);
		DisplayedSecondaryButtons.Add(btnDmgMultiplier);
		DisplayedSecondaryButtons.Add(btnProtMultiplier);

		// Add the buff icons
		GameObject boostPrefab = null;
		bool isPrefabRequired = true;
		GameManager.Instance.resourceManager.GetBoostIconPrefab(ref boostPrefab, ref isPrefabRequired);
		// The resource manager fills both values by ref. Icons are added only when it reports no
		// further load is needed and returns a prefab; otherwise the buttons show with no icons.
		if (!isPrefabRequired && boostPrefab != null)
		{
			Camera gui = Device.GetCamera(Device.Cameras.Gui);
			GameObject iconCrit = Instantiate(boostPrefab) as GameObject;
			GameObject iconDmg = Instantiate(boostPrefab) as GameObject;
			GameObject iconProt = Instantiate(boostPrefab) as GameObject;

			// One prefab serves all three icons; the second SetFrame argument, 0, 1 or 2, picks a
			// frame per boost. Each icon uses the GUI camera and sits at the centre of the
			// button's IconPosition child at unit scale.
			iconCrit.GetComponent<PackedSprite>().SetFrame(0, 0);
			iconCrit.GetComponent<PackedSprite>().SetCamera(gui);
			iconCrit.transform.parent = btnCritHitChance.transform.FindChild("IconPosition");
			iconCrit.transform.localPosition = Vector3.zero;
			iconCrit.transform.localScale = Vector3.one;

			iconDmg.GetComponent<PackedSprite>().SetFrame(0, 1);
			iconDmg.GetComponent<PackedSprite>().SetCamera(gui);
			iconDmg.transform.parent = btnDmgMultiplier.transform.FindChild("IconPosition");
			iconDmg.transform.localPosition = Vector3.zero;
			iconDmg.transform.localScale = Vector3.one;

			iconProt.GetComponent<PackedSprite>().SetFrame(0, 2);
			iconProt.GetComponent<PackedSprite>().SetCamera(gui);
			iconProt.transform.parent = btnProtMultiplier.transform.FindChild("IconPosition");
			iconProt.transform.localPosition = Vector3.zero;
			iconProt.transform.localScale = Vector3.one;
		}

		// Update the button statuses
		int price = (currentBuilding.GetBuildingData().GetBoostType() == SOLNOZO.Model.Building.BoostType.None) ? 0 : boostStats.GetSwitchCost();
		// Price and time are both 0 when the tower has no boost yet, so every button then shows
		// the free text and no timer.
		int time = (currentBuilding.GetBuildingData().GetBoostType() == SOLNOZO.Model.Building.BoostType.None) ? 0 : boostStats.GetSwitchTime();
		UpdateBoostActive(btnCritHitChance, SOLNOZO.Model.Building.BoostType.Critical, price, time);
		UpdateBoostActive(btnDmgMultiplier, SOLNOZO.Model.Building.BoostType.Damage, price, time);
		UpdateBoostActive(btnProtMultiplier, SOLNOZO.Model.Building.BoostType.Protection, price, time);
	}

	private GameObject InstantiateBoostButton(GameObject prefab, string boostPercent)
	{
		// Points the button at this class for its click method and writes the value with a leading
		// plus, so a string of 15% shows as +15%.
		GameObject result = Instantiate(prefab) as GameObject;
		UIButton button = result.GetComponent<UIButton>();
		button.scriptWithMethodToInvoke = this;

		result.transform.FindChild("BoostPercent").GetComponent<SpriteText>().Text = "+" + boostPercent;

		return result;
	}

	private void UpdateBoostActive(GameObject button, SOLNOZO.Model.Building.BoostType boostType, int switchCost, int switchTime)
	{
		// Button of the active boost: badge on, price and timer off, icon moved 15 units left into
		// the freed space, then the whole button is faded and disabled.
		if (currentBuilding.GetBuildingData().GetBoostType() == boostType)
		{
			button.transform.FindChild("BoostActive").gameObject.SetActive(true);
			button.transform.FindChild("BoostPrice").gameObject.SetActive(false);
			button.transform.FindChild("TimeCircle").gameObject.SetActive(false);
			button.transform.FindChild("IconPosition").transform.localPosition += new Vector3(-15, 0, 0);

			FadeBoostTowerButton(button);
			button.GetComponent<UIButton>().SetControlState(UIButton.CONTROL_STATE.DISABLED, true);
		}
		else
		{
			// Other boosts show the cost with the $ne suffix, or the free text when it is 0. The
			// timer shows the trimmed short switch time; when the time is 0, the timer is hidden
			// and the icon gets the same 15-unit shift.
			button.transform.FindChild("BoostPrice").GetComponent<SpriteText>().Text = (switchCost != 0) ? switchCost + "$ne" : "{FREE} !";
			if (switchTime > 0)
			{
				button.transform.FindChild("TimeCircle").GetChild(0).GetComponent<SpriteText>().Text
					= (SOLNOZO.Model.WorldStats.ConvertSecondsToShortString(switchTime)).Trim();
			}
			else
			{
				button.transform.FindChild("TimeCircle").gameObject.SetActive(false);
				button.transform.FindChild("IconPosition").transform.localPosition += new Vector3(-15, 0, 0);
			}
		}
	}

	/// <summary>
	/// Recursively sets alpha to 0.7 on the sprite, button and text of the object and of every
	/// descendant, keeping the other color channels. Text on an object named BoostActive keeps its
	/// alpha.
	/// </summary>
	private void FadeBoostTowerButton(GameObject obj)
	{
		PackedSprite sprite = obj.GetComponent<PackedSprite>();
		if (sprite != null)
		{
			Color populateColor = sprite.Color;
			populateColor.a = 0.7f;
			sprite.SetColor(populateColor);
		}

		UIButton button = obj.GetComponent<UIButton>();
		if (button != null)
		{
			Color buttonColor = button.Color;
			buttonColor.a = 0.7f;
			button.SetColor(buttonColor);
		}

		SpriteText text = obj.GetComponent<SpriteText>();
		if (obj.name != "BoostActive" && text != null)
		{
			Color populateColor = text.Color;
			populateColor.a = 0.7f;
			text.SetColor(populateColor);
		}

		for (int i = 0; i < obj.transform.childCount; i++)
		{
			Transform child = obj.transform.GetChild(i);
			FadeBoostTowerButton(child.gameObject);
		}
	}
	#endregion
}
