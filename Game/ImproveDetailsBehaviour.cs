/*
 * Fills a details panel for one troop upgrade and then brings the panel in. Show first resets the
 * buttons and price widgets. It then picks one of three price states: locked, already in progress
 * with an acceleration cost, or buyable with the price colored by affordability. Next it picks one
 * of three layouts from the upgrade type code: double arrow rows, ability or icon text, or
 * progress bars. Finally it sets the title, training cost, time and icon. SetAbilityDetailsText
 * and SetUnlockedAtText are helpers that write m_upgradeLabel and m_priceLabel, and Close
 * dismisses the same UIPanel that Show brings in.
 */
using SOLNOZO.Model;
using UnityEngine;

public class ImproveDetailsBehaviour : MonoBehaviour 
{
	[SerializeField]
	private UIProgressBar m_progressBarCurrent;
	[SerializeField]
	private PackedSprite m_shadowBar;
	[SerializeField]
	private UIProgressBar m_progressBarUpgrade;

	[SerializeField]
	private Transform m_accelerateButton;

	[SerializeField]
	private UIButton m_buyButton;
	[SerializeField]
	private SpriteText m_timeLabel;
	[SerializeField]
	private SpriteText m_priceLabel;

	[SerializeField]
	private SpriteText m_discountOldPrice;
	[SerializeField]
	private SpriteText m_discountValue;

	[SerializeField]
	private PackedSprite m_upgradeIcon;
	[SerializeField]
	private SpriteText m_upgradeLabel;
	[SerializeField]
	private SpriteText m_trainingLabel;
	[SerializeField]
	private SpriteText m_newLevelsLabel;

	[SerializeField]
	private SpriteText[] m_singleArrowTexts;
	[SerializeField]
	private SpriteText[] m_firstArrowTexts;
	[SerializeField]
	private SpriteText[] m_secondArrowTexts;
	[SerializeField]
	private SpriteText[] m_doubleArrowTitle;

	/// <summary>
	/// Buy button tint: the active color when no troop upgrade is running, and the locked tint
	/// otherwise; the button stays enabled in both cases.
	/// </summary>
	private Color m_buyUpgradeActiveColor = Color.white;
	private Color m_buyUpgradeLockedColor = new Color(.67f, .66f, 1f);

	/// <summary>
	/// X positions for the time label: centered when the training label is hidden, shifted left
	/// when it is shown.
	/// </summary>
	private const float TIME_LABEL_OFFSET_X = -147f;
	private const float TIME_LABEL_CENTER_X = 13f;

	/// <summary>
	/// The widget resets below run even when selectedUpgrade is null, but nothing else does and the
	/// panel is not brought in.
	/// </summary>
	public void Show(TroopUpgrade troopUpgrade, UpgradeStats selectedUpgrade, TroopStats selectedTroop, Building building)
	{
		// Default state: buy button and price visible, acceleration and discount hidden. The
		// branches below only switch on what they need.
		m_accelerateButton.gameObject.SetActive(false);
		m_buyButton.gameObject.SetActive(true);
		m_priceLabel.gameObject.SetActive(true);
		m_discountOldPrice.gameObject.SetActive(false);
		m_discountValue.gameObject.SetActive(false);

		
		if(selectedUpgrade != null)
		{
			EditMapManager m_editMapManager = ImportantGameObjectHolder.editMapManager;
			// The tavern cap used for the lock checks depends on whether the troop is a nectar
			// tavern unit.
			int m_maxTavernLevel = m_editMapManager.maxTavernLevel;
			bool isNectarTavernUnit = selectedTroop.IsNectarTavernUnit();
			if (isNectarTavernUnit)
			{
				m_maxTavernLevel = m_editMapManager.maxNectarTavernLevel;
			}
			
			bool isUpgradeLocked = troopUpgrade.IsUpgradeLocked(
				selectedUpgrade.GetID(),
				building.GetLevel(),
				m_maxTavernLevel);
			bool isNectarUpgrade = selectedUpgrade.IsNectarUpgrade();
			
			Building.BuildingState buildingState = building.GetState();
			// The three price states are checked in this order and are exclusive, so a locked
			// upgrade never shows the acceleration button.
			if(troopUpgrade != null && isUpgradeLocked)
			{
				m_buyButton.controlIsEnabled = false;

				bool thisLevelIsLocked;
				// thisLevelIsLocked chooses the message: tavern-based unlock text, or forge-level
				// text. A lockedLevel of 0 or below shows the generic locked text in both cases.
				int lockedLevel = troopUpgrade.GetUpgradeNextLevelUnlock(selectedUpgrade.GetID(),
				                                                         building.GetLevel(),
				                                                         m_maxTavernLevel,
				                                                         out thisLevelIsLocked);
				
				if( thisLevelIsLocked)
				{
					SetUnlockedAtText(isNectarTavernUnit, lockedLevel);
				}
				else
				{
					m_priceLabel.Text = lockedLevel <= 0 ? "{improve_locked}" : "{improve_unlock_at_forge} " + lockedLevel;
				}
				
				// Only a lockedLevel of exactly 0 gets the larger 1.2 scale; every other value is
				// shrunk to 0.9.
				m_priceLabel.transform.localScale = lockedLevel == 0 ? new Vector3(1.2f,1.2f,1) : new Vector3(.9f,.9f,1);
			}
			else if((buildingState == Building.BuildingState.UpgradingTroop && building.GetCurrentUpgradeStat() == selectedUpgrade) || 
			        GameManager.GetPlayerData().IsUpgradeInProgress(selectedUpgrade) )
			{
				// The acceleration cost comes from the forge that upgrades this troop type and
				// from that forge's remaining action time.
				Building upgradingForge = GameManager.GetPlayerData().GetForgeUpgradingTroopType(selectedUpgrade.GetTroopType());
				int accelerationCost = WorldStats.GetPriceForAccelerationInSeconds(upgradingForge, upgradingForge.GetCurrentActionTimeLeftInSeconds());

				m_buyButton.controlIsEnabled = false;
				m_buyButton.gameObject.SetActive(false);
				m_priceLabel.gameObject.SetActive(false);
				m_accelerateButton.gameObject.SetActive(true);
				m_accelerateButton.FindChild("control_text").GetComponent<SpriteText>().Text = accelerationCost.ToString();

				EventData cachedDiscount = GameManager.Instance.CachedDiscountEventData;
				// The old price and discount percentage show only for an acceleration discount
				// event. The old price is recomputed with the extra (null, true) arguments and
				// gets a " $ge" suffix.
				if (cachedDiscount != null && cachedDiscount.type == EventData.Type.Discount_Acceleration)
				{
					m_discountOldPrice.gameObject.SetActive(true);
					m_discountOldPrice.Text = WorldStats.GetPriceForAccelerationInSeconds(upgradingForge, upgradingForge.GetCurrentActionTimeLeftInSeconds(), null, true) + " $ge";

					m_discountValue.gameObject.SetActive(true);
					m_discountValue.Text = cachedDiscount.GetDiscountProcent();
				}
			}
			else 
			{
				m_buyButton.controlIsEnabled = true;
				// The tint switches to the locked color while this building upgrades troops or
				// while this troop type is already upgrading.
				m_buyButton.SetColor((buildingState != Building.BuildingState.UpgradingTroop && !GameManager.GetPlayerData().GetTroopsUpgradingNow().Contains(selectedTroop.GetType())) ? m_buyUpgradeActiveColor : m_buyUpgradeLockedColor);
			
				// The cost is compared against nectar for nectar upgrades and against beer
				// otherwise.
				bool cannotAfford = selectedUpgrade.GetUpgradeCost() > (isNectarUpgrade?GameManager.GetPlayerData().GetNectar():GameManager.GetPlayerData().GetBeer());
			
				// The cost is wrapped in a color tag chosen by affordability, followed by a reset
				// tag and the currency character.
				m_priceLabel.Text = (cannotAfford ? "[#FF231DFF]" : "[#FFFFFFFF]") + selectedUpgrade.GetUpgradeCost() + "[#FFFFFFFF] " + (!isNectarUpgrade?WorldStats.GetCurrencyCharacter(ShopStats.Currency.Beer) : WorldStats.GetCurrencyCharacter(ShopStats.Currency.Nectar));

				m_priceLabel.transform.localScale = new Vector3(1.2f,1.2f,1);
			}
			

			// The three code sets do not overlap. Any of them hides the bars, and any other code
			// falls through to the bar layout.
			bool isDoubleDetails = selectedUpgrade.GetUpgradeType() == "CRI" || selectedUpgrade.GetUpgradeType() == "ROR";
			bool isAbilityDetail = selectedUpgrade.GetUpgradeType() == "DMU" || selectedUpgrade.GetUpgradeType() == "EVA";
			bool isIconDetail = selectedUpgrade.GetUpgradeType() == "BER" || selectedUpgrade.GetUpgradeType() == "TAR";
			m_progressBarCurrent.Hide(isDoubleDetails || isAbilityDetail || isIconDetail);
			m_progressBarUpgrade.Hide(isDoubleDetails || isAbilityDetail || isIconDetail);
			m_shadowBar.Hide(isDoubleDetails || isAbilityDetail || isIconDetail);

			m_upgradeLabel.Hide(isDoubleDetails);
			// The single arrow row is hidden for the double and icon layouts and shown for the
			// ability and bar layouts.
			m_singleArrowTexts[0].transform.parent.gameObject.SetActive(!(isDoubleDetails || isIconDetail));
			m_doubleArrowTitle[0].gameObject.SetActive(isDoubleDetails);

			float curUpgradeValue = troopUpgrade.GetCurrentValue(selectedUpgrade.GetID());
			float curChanceValue = troopUpgrade.GetCurrentChance(selectedUpgrade.GetID());

			if (isDoubleDetails)
			{
				m_doubleArrowTitle[0].Text = "{"+selectedUpgrade.GetUpgradeType()+"_atr_1}";
				m_doubleArrowTitle[1].Text = "{"+selectedUpgrade.GetUpgradeType()+"_atr_2}";

				// The chance is turned into a rounded percentage, for example 0.123 becomes "12%".
				m_firstArrowTexts[0].Text = Mathf.Round(curChanceValue*100) + "%";
				m_firstArrowTexts[1].Text = selectedUpgrade.GetChanceText();

				m_secondArrowTexts[0].Text = selectedUpgrade.GetUpgradeValueTextExtended(curUpgradeValue);
				// The first row passes the current value and the second row passes -1 to the same
				// formatter.
				m_secondArrowTexts[1].Text = selectedUpgrade.GetUpgradeValueTextExtended(-1);
			}
			else if (isAbilityDetail || isIconDetail)
			{
				// DMU and TAR set their text here. In this branch only EVA and BER reach
				// SetAbilityDetailsText.
				if (selectedUpgrade.GetUpgradeType() == "DMU")
				{
					m_upgradeLabel.Text = ImprovePopupBehaviour.GetUpgradeTitle(selectedUpgrade, troopUpgrade) + "\n" + ImprovePopupBehaviour.GetUpgradeValue(selectedUpgrade);
				}
				else if (selectedUpgrade.GetUpgradeType() == "TAR")
				{
					m_upgradeLabel.Text = LanguageDictionary.Instance.GetText(selectedUpgrade.GetUpgradeType());
				}
				else
				{
					SetAbilityDetailsText(selectedUpgrade, selectedTroop);
				}

				if (selectedUpgrade.GetUpgradeType() == "EVA")
				{
					m_singleArrowTexts[0].Text = Mathf.Round(curChanceValue*100) + "%";
					m_singleArrowTexts[1].Text = selectedUpgrade.GetChanceText();
				}
				else
				{
					m_singleArrowTexts[0].Text = selectedUpgrade.GetUpgradeValueTextExtended(curUpgradeValue);
					m_singleArrowTexts[1].Text = selectedUpgrade.GetUpgradeValueTextExtended(-1);
				}
			}
			else
			{
				// Both bars are fractions of the max, for example current 30, upgrade 10 and max
				// 120 give 0.25 and about 0.083. The upgrade bar holds only the upgrade's own
				// value.
				float maxValue = troopUpgrade.GetMaxValue(selectedUpgrade.GetID());
				float upgradeValue = selectedUpgrade.GetUpgradeValue();

				m_progressBarCurrent.Value = curUpgradeValue / maxValue;
				m_progressBarUpgrade.Value = upgradeValue / maxValue;
			
				m_upgradeLabel.Text = LanguageDictionary.Instance.GetText(selectedUpgrade.GetUpgradeType()) + " ("+ selectedUpgrade.GetUpgradeValueText()+")";

				m_singleArrowTexts[0].Text = selectedUpgrade.GetUpgradeValueTextExtended(curUpgradeValue);
				m_singleArrowTexts[1].Text = selectedUpgrade.GetUpgradeValueTextExtended(-1);
			}

			transform.FindChild("Title").GetComponent<SpriteText>().Text = ImprovePopupBehaviour.GetUpgradeTitle(selectedUpgrade, troopUpgrade);

			
			// This is the highest level the upgrade's line allows for this troop type. A gap above
			// the actual level means extra training is needed.
			int troopCurrentMaxLevel = TroopLevelStats.GetUpgradeLevel(WorldStats.GetInstance().GetTroopLevelStatsForType(troopUpgrade.GetTroopType()),
			                                                           selectedUpgrade.GetLine());
			int troopActualLevel = troopUpgrade.Level;

			m_trainingLabel.gameObject.SetActive(troopCurrentMaxLevel > troopActualLevel);
			m_timeLabel.transform.localPosition = new Vector3(troopCurrentMaxLevel <= troopActualLevel ? TIME_LABEL_CENTER_X :TIME_LABEL_OFFSET_X, m_timeLabel.transform.localPosition.y, m_timeLabel.transform.localPosition.z);

			if(troopCurrentMaxLevel > troopActualLevel)
			{
				System.Collections.Generic.List<TroopLevelStats.Level> troopStats = WorldStats.GetInstance().GetTroopLevelStatsForType(troopUpgrade.GetTroopType());
				// Level entries are indexed directly by level number, for example actual 2 and max
				// 4 give cost[4] minus cost[2], shown with "+2" new levels.
				m_trainingLabel.Text = "[#F4EE8E]{improve_detail_cost} [#FFFFFF]+" + (troopStats[troopCurrentMaxLevel].Cost - troopStats[troopActualLevel].Cost) + " " + (!isNectarUpgrade?WorldStats.GetCurrencyCharacter(ShopStats.Currency.Beer) : WorldStats.GetCurrencyCharacter(ShopStats.Currency.Nectar));
				m_newLevelsLabel.Text = "+" + (troopCurrentMaxLevel - troopActualLevel);
			}

			int upgradeTime = selectedUpgrade.GetUpgradeTimeInSeconds();
			// The time text takes the active acceleration artifact into account.
			m_timeLabel.Text = AccelerationArtifact.GetTimeText(AccelerationArtifact.AccType.Upgrade, GameManager.GetPlayerData().Artifacts.GetActiveAcceleration(), upgradeTime);

			ImprovePopupBehaviour.SetUpgradeIcon(m_upgradeIcon, selectedUpgrade, false, false);
			
			// The panel is brought in only after all fields are filled.
			GetComponent<UIPanel>().BringIn();
		}
	}
	
	public void Close()
	{
		GetComponent<UIPanel>().Dismiss();
	}
	
	/// <summary>
	/// Builds the key "{Forge_&lt;type&gt;}" and fills its placeholders. CRI gets $p as chance text
	/// and $m as "x" plus the value. EVA gets $p. ROR gets $p as value text and $t as the chance.
	/// Any other type gets $hl as the berserk activation level times 100, for example 0.5 becomes
	/// "50%".
	/// </summary>
	private void SetAbilityDetailsText(UpgradeStats selectedUpgrade, TroopStats selectedTroop)
	{
		SpriteText label = m_upgradeLabel;
		string label_ref = "{Forge_"+selectedUpgrade.GetUpgradeType()+"}";
		if (selectedUpgrade.GetUpgradeType() == "CRI")
		{
			System.Collections.Generic.Dictionary<string, string> replacements = new System.Collections.Generic.Dictionary<string, string>();
			replacements.Add("$p", selectedUpgrade.GetChanceText());
			replacements.Add("$m", "x"+selectedUpgrade.GetUpgradeValue());
			label.SetText(label_ref, replacements, false);
		}
		else 
		if (selectedUpgrade.GetUpgradeType() == "EVA")
		{
			label.SetText(label_ref, "$p", selectedUpgrade.GetChanceText(), false);
		}
		else if (selectedUpgrade.GetUpgradeType() == "ROR")
		{
			System.Collections.Generic.Dictionary<string, string> replacements = new System.Collections.Generic.Dictionary<string, string>();
			replacements.Add("$p", selectedUpgrade.GetUpgradeValueText());
			replacements.Add("$t", selectedUpgrade.GetChance().ToString());
			label.SetText(label_ref, replacements, false);
		}
		else
		{
			label.SetText(label_ref, "$hl", (selectedTroop.GetBerserkActivationLevel() * 100) + "%", false);
		}
	}
	
	
	
	/// <summary>
	/// A positive level shows the tavern or nectar tavern unlock text with the level, while 0 or
	/// below shows the generic locked text.
	/// </summary>
	private void SetUnlockedAtText(bool isNectarUnit, int lockedLevel)
	{
		m_priceLabel.Text = lockedLevel > 0 ? (!isNectarUnit?"{improve_unlock_at_tavern} " + lockedLevel :  "{improve_unlock_at_nectar_tavern} " + lockedLevel ) : "{improve_locked}";
	}
}
