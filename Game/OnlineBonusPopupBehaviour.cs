/*
 * The popup of the online bonus: the bonuses of the current step (one BonusItem row each), the time
 * left until they can be collected and the time left in the day, when the day's bonuses start again.
 * Its collect button goes to the village UI's collect handler for troop or other bonuses.
 */
using SOLNOZO.Model;
using UnityEngine;

public class OnlineBonusPopupBehaviour : GenericPopupBehaviour
{
	private const long MILLISECONDS_IN_DAY = 24L * 60L * 60L * 1000L;

	[SerializeField]
	private GameObject m_bonusItemPrefab;
	[SerializeField]
	private VerticalLayout m_bonusContainer;
	[SerializeField]
	private SpriteText m_timeText;
	[SerializeField]
	private SpriteText m_dayText;
	[SerializeField]
	private UIButton m_collectButton;

	private OnlineBonusStats m_bonusStats;

	public void Display(OnlineBonusStats bonusStats)
	{
		m_bonusStats = bonusStats;

		for (int i = m_bonusContainer.transform.childCount - 1; i >= 0; i--)
		{
			Transform child = m_bonusContainer.transform.GetChild(i);
			child.parent = null;
			Destroy(child.gameObject);
		}

		if (bonusStats != null)
		{
			for (int i = 0; i < bonusStats.Bonuses.Length; i++)
			{
				GameObject item = (GameObject)Instantiate(m_bonusItemPrefab);
				item.GetComponent<BonusItem>().Fill(bonusStats.Bonuses[i], bonusStats.Bonuses.Length > 1);
				item.transform.parent = m_bonusContainer.transform;
				item.transform.localScale = Vector3.one;
			}
			m_bonusContainer.Refresh();

			EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
			if (Bonus.IsTroopBonusPresent(new System.Collections.Generic.List<Bonus>(bonusStats.Bonuses), false))
				m_collectButton.SetValueChangedDelegate(editUIManager.CollectOnlineTroopBonus);
			else
				m_collectButton.SetValueChangedDelegate(editUIManager.CollectOnlineBonus);
			UpdateTimeText(GameManager.GetPlayerData().BonusTimestampInMiliseconds + bonusStats.GetCooldownInMilis());
		}
		else
		{
			m_collectButton.controlIsEnabled = false;
			m_timeText.Text = "{tomorrow}!";
		}
		UpdateDayText();

		Display();
	}

	/// <summary>
	/// The time left until the bonus can be collected, or that it can be collected now.
	/// </summary>
	public void UpdateTimeText(long timeWhenBonusIsAvailable)
	{
		long timeLeft = timeWhenBonusIsAvailable - GameManager.GetTimeNowInMiliseconds();
		m_collectButton.controlIsEnabled = timeLeft <= 0;
		m_timeText.Text = timeLeft <= 0 ? "{edit_ui_new_bonus}" : WorldStats.ConvertMilisecondsToString(timeLeft);
	}

	/// <summary>
	/// The time left until the day's bonuses start again.
	/// </summary>
	public void UpdateDayText()
	{
		long now = GameManager.GetTimeNowInMiliseconds();
		long timeLeft = MILLISECONDS_IN_DAY - now % MILLISECONDS_IN_DAY;
		m_dayText.Text = WorldStats.ConvertSecondsToLongString((int)(timeLeft / 1000));
	}
}
