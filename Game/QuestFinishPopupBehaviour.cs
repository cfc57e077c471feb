/*
 * The popup that tells the player the current quest is finished. RegisterDisplay queues it with the
 * notification manager, which shows it once no other popup is on screen.
 */
using SOLNOZO.Model;
using UnityEngine;

public class QuestFinishPopupBehaviour : GenericPopupBehaviour
{
	private const string POPUP_NAME = "Quest Finish Panel";

	[SerializeField]
	private SpriteText m_questName;

	public static void RegisterDisplay()
	{
		GameManager.Instance.notificationManager.RegisterInQueue(OnScreenIsEmpty);
	}

	private static void OnScreenIsEmpty()
	{
		GameObject popup = GenericPopupBehaviour.GetPopup(POPUP_NAME);
		if (popup != null)
		{
			popup.GetComponent<QuestFinishPopupBehaviour>().DisplayFinishedQuest();
		}
	}

	private void DisplayFinishedQuest()
	{
		Quest quest = WorldStats.GetInstance().CurrentQuest;
		if (quest != null)
		{
			m_questName.Text = quest.GetName();
		}
		Display();
	}
}
