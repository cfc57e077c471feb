/*
 * Shows the guild bonus attached to one special offer option and tracks whether the player has it
 * selected. Display picks one of two frames from the type of the first bonus. One frame shows a
 * fixed currency amount on a banner tinted by SaleOfferPopupBehaviour.ColorizeBanner; the other
 * shows a reward icon listing every bonus. The claim buttons toggle a selection flag, Unselect
 * clears it, AdjustClaimButton mirrors it on the visible frame's "Select" child, and
 * IsGuildmateBonusSelected reports it.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuildmateBonusFrameBehaviour : MonoBehaviour
{
	[SerializeField] private GameObject m_resourcesFrame;
	[SerializeField] private GameObject m_noResourcesFrame;
	[SerializeField] private SpriteText  m_resourcesValue;
	[SerializeField] private GameObject m_rewardIconPrefab;
	[SerializeField] private Transform   m_rewardIconHolder;
	[SerializeField] private UIButton    m_resourcesClaimButton;
	[SerializeField] private UIButton    m_noResourcesClaimButton;
	[SerializeField] private UIButton    m_helpButton;

	private QuestRewardBehaviour m_rewardIcon;
	private bool m_isResourcesBonus = true;
	private bool m_isGuildmateBonusSelected = true;
	
	void Start()
	{
		// Makes this component the object on which the three buttons invoke their methods.
		m_resourcesClaimButton.scriptWithMethodToInvoke = this;
		m_noResourcesClaimButton.scriptWithMethodToInvoke = this;
		m_helpButton.scriptWithMethodToInvoke = this;
	}
	
	public void Display(SpecialOffer.Option option)
	{
		// With no option or no bonuses the whole frame is hidden, and the earlier frame and
		// selection state are left as they were.
		if (option == null || option.GuildBonuses == null || option.GuildBonuses.Length == 0)
		{
			this.gameObject.SetActive(false);
			return;
		}

		// Only the first bonus decides the layout, so when a currency bonus comes first, any
		// further bonuses are not shown.
		m_isResourcesBonus = (option.GuildBonuses[0] is SOLNOZO.Model.FixedCurrencyBonus);
		
		m_resourcesFrame.SetActive(m_isResourcesBonus);
		m_noResourcesFrame.SetActive(!m_isResourcesBonus);

		if (m_isResourcesBonus)
		{
			DisplayResources(option.GuildBonuses[0] as SOLNOZO.Model.FixedCurrencyBonus);
		}
		else
		{
			// Copies the array into a list because the reward icon takes a list, and it receives
			// every bonus, not just the first.
			List<SOLNOZO.Model.Bonus> guildBonuses = new List<SOLNOZO.Model.Bonus>(option.GuildBonuses);
			DisplayNoResources(guildBonuses);
		}
	}

	private void DisplayResources(SOLNOZO.Model.FixedCurrencyBonus bonus)
	{
		int amount = bonus.Amount;

		SaleOfferPopupBehaviour.ColorizeBanner(gameObject.GetComponent<PackedSprite>(), bonus);

		// Spaces act as group separators: 1500 gives "1 500", and from one million the longer
		// pattern adds a group, so 2500000 gives "2 500 000". The currency character follows after
		// a space.
		m_resourcesValue.Text = (amount >= 1000000 ? amount.ToString("# ### ##0") : amount.ToString("### ##0")) + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter(bonus.Currency);
	}
	
	private void DisplayNoResources(List<SOLNOZO.Model.Bonus> bonusList)
	{
		// The icon is created only when the holder is empty, so later calls reuse m_rewardIcon
		// instead of stacking icons.
		if (m_rewardIconHolder.transform.childCount < 1)
		{
			GameObject icon = (GameObject)Instantiate(m_rewardIconPrefab);
			icon.transform.parent = m_rewardIconHolder;
			icon.transform.localPosition = Vector3.zero;
			icon.transform.localScale = Vector3.one;
			m_rewardIcon = icon.GetComponent<QuestRewardBehaviour>();
		}
		
		if (m_rewardIcon != null)
		{	
			m_rewardIcon.Display(bonusList, null);
		}
	}

	void OnClaimButton()
	{
		// The flag starts true, so the first press clears the selection.
		m_isGuildmateBonusSelected = !m_isGuildmateBonusSelected;
		AdjustClaimButton();
	}

	public void Unselect()
	{
		m_isGuildmateBonusSelected = false;
		AdjustClaimButton();
	}

	private void AdjustClaimButton()
	{
		if (m_isResourcesBonus)
		{
			// Only the visible frame's button is updated, so this must run after Display has set
			// m_isResourcesBonus for the frame now shown.
			m_resourcesClaimButton.transform.FindChild("Select").gameObject.SetActive(m_isGuildmateBonusSelected);
		}
		else
		{
			m_noResourcesClaimButton.transform.FindChild("Select").gameObject.SetActive(m_isGuildmateBonusSelected);
		}
	}

	void OnGuildmateHelp()
	{
		DetailsPopupBehaviour.DisplayDetails("{guildmate_bonus_description}", false);
	}

	public bool IsGuildmateBonusSelected()
	{
		return m_isGuildmateBonusSelected;
	}
}
