/*
 * Sends player experience and level-up events to the UI. Init subscribes to the player data's
 * events and replays a level-up already flagged there. Experience gains go to the edit UI when
 * scene index 1 is loaded, and to the attack UI otherwise. A level-up outside the tutorial is
 * stored in levelPending and shown by ShowLevelUp in one of three ways: at once, through
 * OnScreenIsEmpty when the notification queue calls it, or through OnLevelLoaded when scene 1
 * loads.
 */
using UnityEngine;
using SOLNOZO.Model;

public class ExperienceHelper : MonoBehaviour
{
	/// <summary>
	/// A value of zero or less means no level-up is waiting to be shown.
	/// </summary>
	private int levelPending = -1;
	
	public void Init()
	{
		RegisterExperienceEvents();
		
		if(GameManager.GetPlayerData().leveledUp)
		{
			OnLevelUp(GameManager.GetPlayerData().GetLevel());
		}
	}
	
	private void RegisterExperienceEvents()
	{
		GameManager.GetPlayerData().LevelUpEvent += OnLevelUp;
		GameManager.GetPlayerData().ExperienceGainedEvent += new OnExperienceGained(OnExperienceGained);
	}
	
	private void OnExperienceGained(Building building, int exp)
	{
		if(Application.loadedLevel == 1)
		{
			ImportantGameObjectHolder.editUIManager.CollectExperience(building, exp);
		}
		else
		{
			ImportantGameObjectHolder.attackUIManager.CollectExperience(building, exp);
		}
	}
	
	private void OnLevelUp(int level)
	{
		//While in tutorial we don't want to show level up popups.
		if(!GameManager.GetPlayerData().IsInTutorial())
		{
			levelPending = level;
			if(Application.loadedLevel == 1)
			{
				ImportantGameObjectHolder.editUIManager.UpdateLevel();
				
				if(!ShowLevelUp())
				{
					GameManager.Instance.notificationManager.RegisterInQueue(OnScreenIsEmpty);
				}
			}
		}
	}
	
	public void OnLevelLoaded(int level)
	{
		if(level == 1 && levelPending > 0)
		{
			ShowLevelUp();
		}
	}
	
	/*
	 * Callback for `GameManager.Instance.notificationManager.RegisterInQueue`
	 */
	public void OnScreenIsEmpty()
	{
		ShowLevelUp();
	}
	
	private bool ShowLevelUp()
	{
		if(levelPending > 0 && GenericPopupBehaviour.GetPopupWithoutActivation("Level Up Panel"))
		{
			LevelUpPopupBehaviour levelUpPopup = GenericPopupBehaviour.GetPopupWithoutActivation("Level Up Panel").GetComponent<LevelUpPopupBehaviour>();
			levelUpPopup.Display(levelPending);
			// Cleared so that a later queue callback or scene load does not show the same level
			// again.
			levelPending = -1;
			
			return true;
		}
		
		return false;
	}
}
