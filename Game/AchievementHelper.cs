/*
 * Drives the town achievements button and its effects. OnPlayerDataUpdate refreshes every
 * achievement category on the player data, then passes the counts to AchievementButtonUpdate,
 * which brings the button in, starts the shine and arrow coroutines, or hides them. The
 * achievementsCompleted flag makes the bring-in and hide sequences run only when the state changes
 * between "something to collect" and "nothing to collect". Init and OnBattleFinish clear it, so
 * the next update with collectables replays the bring-in. arrowRunId lets HideGreenArrow end an
 * arrow loop that is already running.
 */
using System.Collections;
using UnityEngine;
using SOLNOZO;
using SOLNOZO.Model;

public class AchievementHelper : MonoBehaviour 
{
	/// <summary>
	/// True while the button is shown as having achievements to collect, so repeated updates don't
	/// restart the bring-in or hide sequence.
	/// </summary>
	private bool achievementsCompleted;
	/// <summary>
	/// Run counter: each ShowAchievementArrow run captures it at start and stops pulsing once
	/// HideGreenArrow has incremented it.
	/// </summary>
	private int arrowRunId;
	
	public void Init()
	{
		achievementsCompleted = false;
	}
	
	/// <summary>
	/// Any selected building is deselected first; the popup is shown only if a popup with that name
	/// is found.
	/// </summary>
	private void DisplayAchievements()
	{
		EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
	
	    BuildingEditBehaviour building = editUIManager.GetSelectedBuilding();
	    if (building != null)
	    {
	        editUIManager.UnSelectBuilding();
	    }
		
		if (GenericPopupBehaviour.GetPopup("Achievements Panel"))
		{
			GenericPopupBehaviour.GetPopup("Achievements Panel").GetComponent<AchievementPopupBehaviour>().Display();
		}
	}
	
	public void OnPlayerDataUpdate()
	{
		Player playerData = GameManager.GetPlayerData();
		playerData.UpdateCurrencyAchievements();
		// Both adventure achievements are fed the same value, the last reached mission level.
		playerData.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_ADVENTURES, GameManager.Instance.MissionsData.GetLastLevel(), true);
		playerData.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_ADVENTURES_ADVANCED, GameManager.Instance.MissionsData.GetLastLevel(), true);
		playerData.UpdateBuildingAchievements();
		playerData.UpdateTechTreeAchievements();
		playerData.RefreshAchievementsWithTownHallLevel(playerData.GetTownhallLevel());
		playerData.UpdateGuildAchievement();
		playerData.UpdateHeroAchievements();
		playerData.UpdateCrownsAchievement();
		playerData.UpdateUnlockUnitAchievement();
		// Runs last, so the button reflects the counts after every category above has been
		// refreshed.
		AchievementButtonUpdate(playerData.GetAchievementsNumberToCollect(), playerData.GetNumberOfNewAchievements());
	}
	
	public void OnBattleFinish()
	{
		BattleContext battleContext = GameManager.GetBattleContext();
		if (battleContext.isMission)
		{
			battleContext.Attacker.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_ADVENTURES, GameManager.Instance.MissionsData.GetLastLevel(), true);
			battleContext.Attacker.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_ADVENTURES_ADVANCED, GameManager.Instance.MissionsData.GetLastLevel(), true);			
		}
		// Cleared so the next AchievementButtonUpdate with collectables plays the bring-in
		// sequence again.
		achievementsCompleted = false;
	}
	
	/// <summary>
	/// Nothing changes during the tutorial. Example: counts going from 0 to 2 start
	/// AchievementCompleted once plus the shine; a later call with 3 only restarts the shine; a
	/// drop back to 0 starts the hide and clears the flag. The stamp is updated on every call
	/// outside the tutorial.
	/// </summary>
	public void AchievementButtonUpdate(int achievementsToCollect, int newAchievements)
	{
		if (!GameManager.GetPlayerData().IsInTutorial())
		{
			if (achievementsToCollect > 0)
			{
				if (!achievementsCompleted)
				{
					achievementsCompleted = true;	
					this.StartSecureCoroutine(AchievementCompleted());
				}
				
				this.StartSecureCoroutine(AchievementCompletedRotateShining());	
			}
			else
			{
				if (achievementsCompleted)
				{
					this.StartSecureCoroutine(AchievementCompletedHide());
					achievementsCompleted = false;
				}
			}
			
			ImportantGameObjectHolder.editUIManager.DisplayAchievementsStamp(achievementsToCollect, newAchievements);		
		}
	}
	
	/// <summary>
	/// After one second, brings in the completed banner and moves the messages button to y -240;
	/// AchievementCompletedHide puts it back at -180. If the banner or the achievements button is
	/// not found, the sequence stops before the arrow is shown.
	/// </summary>
	public IEnumerator AchievementCompleted ()
	{
		yield return new WaitForSeconds (1f);
		
		GameObject achievementCompleted = GameObject.Find("AchievementCompleted");
		if (achievementCompleted != null)
		{
			achievementCompleted.GetComponent<UIPanel>().BringIn();	
		}
		else
		{
			yield break;
		}
		
		yield return new WaitForSeconds ( 0.02f );
		
		GameObject facebookMessagesButton = GameObject.Find("FacebookMessagesButton");
		if (facebookMessagesButton != null)
		{
			facebookMessagesButton.transform.localPosition = new Vector3 (facebookMessagesButton.transform.localPosition.x, -240f, facebookMessagesButton.transform.localPosition.z);
		}
		
		GameObject achievementsButtonObject = GameObject.Find("AchievementsButton");
		if (achievementsButtonObject != null)
		{
			achievementsButtonObject.GetComponent<UIPanel>().BringIn();	
		}
		else
		{
			yield break;
		}
		
		this.StartSecureCoroutine(ShowAchievementArrow());
		
		yield return new WaitForSeconds (0.5f);
	}
	
	/// <summary>
	/// Brings in the shining background one second after the call; if that object is not found, the
	/// coroutine does nothing.
	/// </summary>
	public IEnumerator AchievementCompletedRotateShining ()
	{
		yield return new WaitForSeconds (1f);
		
		GameObject unlockedShining = GameObject.Find("AchievementUnlockedBackgroundShining");
		if (unlockedShining != null)
		{
			unlockedShining.GetComponent<UIPanel>().BringIn();
			yield return new WaitForSeconds ( 0.5f );
		}
	}
	
	/// <summary>
	/// Reverses AchievementCompleted: both panels are dismissed only if both exist, then after half
	/// a second the messages button returns to y -180 and the arrow is hidden.
	/// </summary>
	public IEnumerator AchievementCompletedHide ()
	{
		yield return new WaitForSeconds (1f);
		
		GameObject achievementsButton = GameObject.Find("AchievementsButton");
		GameObject achievementCompleted = GameObject.Find("AchievementCompleted");
		if (achievementsButton != null && achievementCompleted != null)
		{
			achievementsButton.GetComponent<UIPanel>().Dismiss();	
			achievementCompleted.GetComponent<UIPanel>().Dismiss();
		}
		else
		{
			yield break;
		}
		
		yield return new WaitForSeconds ( 0.5f );
		
		GameObject facebookMessagesButton = GameObject.Find("FacebookMessagesButton");
		if (facebookMessagesButton != null)
		{
			facebookMessagesButton.transform.localPosition = new Vector3 (facebookMessagesButton.transform.localPosition.x, -180f, facebookMessagesButton.transform.localPosition.z);	
		}
		
		HideGreenArrow();
	}
	
	public void HideGreenArrow()
	{
		GameObject achievementsButton = GameObject.Find("AchievementsButton");
		
		StopCoroutine("ShowAchievementArrow");
		// Stopping by name may not reach a run started through StartSecureCoroutine, so bumping
		// the run id also ends any arrow loop at its next step.
		arrowRunId++;
		if (achievementsButton != null)
		{
			Transform arrow = achievementsButton.transform.FindChild("ArrowForTutorial");
			if (arrow != null)
			{
				arrow.GetComponent<PackedSprite>().Hide(true);	
			}
		}
	}
	
	/// <summary>
	/// Shows the arrow only when the offer button is inactive and no promo is shown, then pulses it
	/// up to 10 times, 0.7 seconds apart (about 7 seconds), stopping early once arrowRunId changes.
	/// </summary>
	private IEnumerator ShowAchievementArrow ()
	{
		int runId = arrowRunId;
		if (!ImportantGameObjectHolder.editUIManager.IsOfferButtonActive() && !EditUIManager.SHOW_PROMO)
		{
			GameObject achievementTutorialArrow = GameObject.Find ("AchievementsButton/ArrowForTutorial");
			if ( achievementTutorialArrow != null )
			{
				UIPanel arrowPanel =  achievementTutorialArrow.GetComponent<UIPanel>();	
				PackedSprite arrowSprite = achievementTutorialArrow.GetComponent<PackedSprite>();	
				
				arrowSprite.Hide(false);
				arrowSprite.renderer.enabled = true;
				
				for ( int i = 0; i < 10; i++ )
				{
					if ( arrowPanel != null && runId == arrowRunId )
					{	
						arrowPanel.BringIn();
						yield return new WaitForSeconds ( 0.7f );			
					}
					else
					{
						yield break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Activates the button and refreshes achievements, then pulses the arrow once a second with no
	/// count limit until the achievements popup reports it is displayed. After that, the arrow is
	/// hidden.
	/// </summary>
	public IEnumerator ShowAchievementArrowSequence(GameObject achievementButton)
	{	
		achievementButton.gameObject.SetActive(true);
		OnPlayerDataUpdate();
		Transform arrow = achievementButton.transform.FindChild("ArrowForTutorial");
		if (arrow != null)
		{
			UIPanel AchievementTutorialArrow = arrow.GetComponent<UIPanel>();
			PackedSprite arrowSprite = arrow.GetComponent<PackedSprite>();	
			
			arrowSprite.Hide(false);
			arrowSprite.renderer.enabled = true;
			
			while (AchievementTutorialArrow != null && !AchievementPopupBehaviour.displayed)
			{	
				AchievementTutorialArrow.BringIn();
				yield return new WaitForSeconds ( 1f );			
			}
			
			arrowSprite.Hide(true);
		}
	}
}
