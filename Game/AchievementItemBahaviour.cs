/*
 * Fills one row of the achievements list from per-achievement tables indexed by ID and level, and
 * wires its Show Me and Collect buttons. Display is the only entry point: it hides every star and
 * shadow, re-shows the reward widgets, then picks between a progress bar and the Show Me button.
 * It then sets the name, goal text and rewards, and finally applies looks that depend on the
 * status. Star placement goes through SetStars and SetStarsEmpty, which read the
 * oneLevelAchievement flag that Display sets on each call, so the flag must be set before any star
 * call meant for the current achievement. Display also writes back into the caller's
 * achievementsUnlocked list.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using SOLNOZO.Model;


public class AchievementItemBahaviour : MonoBehaviour
{	
	// prefab parts with tween animations
	public GameObject stamp;
	public GameObject[] specialStars;
	public GameObject[] specialStarEmpty;	

	// changing data
	public UIProgressBar progress;
	public UIButton showMe;
	public UIButton collect;

	// change color
	public PackedSprite XP;
	public PackedSprite Gem;

	
	public SpriteText ProgressLabel;
	public SpriteText nameLabel;
	public SpriteText description;
	public SpriteText GemReward;
	public SpriteText XpReward;
	public SpriteText lockLabel;
	public SpriteText completed;	
	public SpriteText reward;

	/// <summary>
	/// Set by Display when the achievement has exactly one level; it shifts every star index by one
	/// in SetStars and SetStarsEmpty.
	/// </summary>
	private bool oneLevelAchievement = false;
	
	public Color lockedBackgroundColor = new Color(0,0,0,0.9f);
	public Color completedAchievementColor = new Color(1f,1f,0.5f,1f);
	public Color lockedCol = new Color(0.5f,0.5f,0.5f,0.25f);
	
	
	public void Display (int ID, int level, int status,
		List<List<AchievementStats>> achievementsStats, List<List<int>> currentAchievementProgression, 
		List<short> achievementsUnlocked,
		EZValueChangedDelegate OnShowMeButton, EZValueChangedDelegate CollectCallback )
	{				
		// Cleared before the reset calls so they hide indices 0 to 4 unshifted; a value left over
		// from the previous row would shift them to 1 to 5.
		oneLevelAchievement = false;

		// opacity stars/shaddows
		SetStarsEmpty(false, 1,5);
		SetStars(false, 1, 5);
	
		if (achievementsStats[ID].Count == 1)
		{	
			oneLevelAchievement = true;	
		}
		
		if (achievementsStats[ID].Count == 2) {

			// Two-level achievements use the last two slots, indices 3 and 4.
			SetStarsEmpty(true, 4,5);			
							
		}
		else
		{
			// Shows one shadow per level, starting at the first slot; a single-level achievement
			// already has the flag set, so (1,1) becomes (2,2) and only index 1 appears.
			SetStarsEmpty(true, 1, achievementsStats[ID].Count);
		}
		// end opacity stars/shaddows


		MakeVisable();						// make it visable
		gameObject.GetComponent<PackedSprite>().Color = Color.white;
		
		// Show Me button only appear when the achievement is active, not when you can level it up
		if (level == 0 && status > 0 &&
			((ID >= AchievementStats.ACHIEVEMENT_UNLOCK_TOWNHALL_LEVEL_X && ID <= AchievementStats.ACHIEVEMENT_HAVE_X_BEER_FACTORY+1) || // Factory
			ID == AchievementStats.ACHIEVEMENT_REPAIR_GUILD_HOUSE)) { // Scientist
			// Hide progress bar
			progress.gameObject.SetActive(false);
			// Set callback on show me button
			showMe.gameObject.SetActive(true);
			// The ID travels in Data so the shared callback can tell which achievement was tapped.
			showMe.SetValueChangedDelegate(OnShowMeButton);
			showMe.Data = ID;
		}
		else if (status > 0 && ID > AchievementStats.ACHIEVEMENT_CLEAR_TREES && ID != AchievementStats.ACHIEVEMENT_WIN_ADVENTURE_MODE && ID != AchievementStats.ACHIEVEMENT_WIN_X_PVP_BATTLES) {
			// Hide progress bar
			progress.gameObject.SetActive(false);
			// Set callback on show me button
			showMe.gameObject.SetActive(true);
			showMe.SetValueChangedDelegate(OnShowMeButton);
			showMe.Data = ID;
		}
		else
		{
			// Hide show me button -- normal behaviour
			showMe.gameObject.SetActive(false);
			
			progress.gameObject.SetActive( achievementsStats[ID][level].GetDisplayProgressBar() );
			if (achievementsStats[ID][level].GetDisplayProgressBar())
			{
				// The stored progression is one above the count shown: a stored 6 with goal 10
				// gives a bar of 0.5 and the label '5 / 10'.
				progress.Value 			= (currentAchievementProgression[ID][level] - 1) / 
												(float) achievementsStats[ID][level].GetGoals()[0];
				ProgressLabel.Text 		= (currentAchievementProgression[ID][level] - 1).ToString() + " / " + 
												achievementsStats[ID][level].GetGoals()[0].ToString();
			}
		}
		
		
		string extraSpaces = string.Empty;
		
		stamp.gameObject.SetActive( achievementsUnlocked[ID] > 0 );
		if (achievementsUnlocked[ID] > 0)
        {
            // Writes into the caller's list, so the entry is marked as seen once it has been
            // displayed.
            achievementsUnlocked[ID] = AchievementStats.ACHIEVEMENT_SEEN;
            // Pads the name with five spaces whenever the stamp is shown.
            extraSpaces = "     ";
        }
        	
		// Localization keys are one-based: ID 0 reads {Ach_1_name}.
		nameLabel.SetText( extraSpaces + "{Ach_"+(ID+1).ToString()+"_name}" );
		
		string[] description_text_str = AchievementStats.GetGoalText( ID, level, achievementsStats[ID][level].GetGoals()[0] );
		// GetGoalText returns a template and a value; the value replaces $q in the template.
		description.SetText( description_text_str[0],"$q",description_text_str[1] );
		
		// The char 'x' joined with a string gives text such as x25.
		GemReward.Text = 'x' + achievementsStats[ID][level].GetGemsReward().ToString();
		XpReward.Text = 'x' + achievementsStats[ID][level].GetXpReward().ToString();
		
		// display collect button
		collect.gameObject.SetActive( status == (int) AchievementStatus.COMPLETED ); 

		// register collect callback
		if ( status == (int) AchievementStatus.COMPLETED ) {
			collect.SetValueChangedDelegate( CollectCallback );
			// As with Show Me, the ID in Data tells the collect callback which achievement to pay
			// out.
			collect.Data =  ID;
		}
		
		// display collected message
		completed.Text = String.Empty;
		
		switch(status)
		{
			case (int) AchievementStatus.NOT_STARTED:
				break; // nothing to do here ... default looks
				
			case (int) AchievementStatus.COMPLETED: // AchievementsIDs.COMPLETED
									
				// show progress bar as unavailable
				progress.gameObject.SetActive( false );
				
				// highlight achievement
				gameObject.GetComponent<PackedSprite>().Color = completedAchievementColor;
			
				// stars
				if ( achievementsStats[ID].Count != 2 ) {
					// Lights stars up to and including the completed level: level 2 of a
					// five-level achievement lights indices 0 to 2, while a two-level one at level
					// 0 lights index 3 only.
					SetStars(true, 1, level+1 );
				} else {
					SetStars(true, 4, level+4 );
				}
			
				break;
				
			case (int) AchievementStatus.COLLECTED: // Achievements.ACHIEVEMENT_COLLECTED
				// show collected message
				MakeCollected();
					
				// set stars
				if (achievementsStats[ID].Count == 2 )
				{
					// A collected two-level achievement always shows both of its stars.
					SetStars(true, 4, 5);
				}
				else
				{
					SetStars(true, 1, level+1 );
				}
				
				// hide progress bar
				progress.gameObject.SetActive( false );
				
				break;
				
			default:
				// get level representing for stars
				if ( level > 0 ) {
					// Here level counts only finished levels, so level 2 lights indices 0 and 1,
					// and a two-level achievement at level 1 lights index 3.
					if ( achievementsStats[ID].Count != 2 ) {
						SetStars(true, 1, level);
					} else {
						SetStars(true, 4, level+3);
					}
				}
				break;
		}
	}
	
	/// <summary>
	/// Greys texts, reward icons and shadows with lockedCol, hides the progress bar, the collect
	/// button and the filled stars, and shows the unlock text over a dark background.
	/// </summary>
	private void MakeLocked(string unlockConditions)
	{
		description.Color 		= lockedCol;
		nameLabel.Color 		= lockedCol;
		reward.Color			= lockedCol;
		
		Gem.Color 				= lockedCol;
		GemReward.Color 		= lockedCol;
		
		XP.Color 				= lockedCol;
		XpReward.Color 			= lockedCol;
		
		for (int i = 0; i < specialStarEmpty.Length; i++)
		{
			specialStarEmpty[i].GetComponent<PackedSprite>().Color = lockedCol;
		}
		
		progress.gameObject.SetActive( false );
		collect.gameObject.SetActive( false );
		SetStars(false, 1, 5);
				
		lockLabel.Text 						= unlockConditions;
		
		gameObject.GetComponent<PackedSprite>().Color = lockedBackgroundColor;
	}
	
	
	/// <summary>
	/// Hides every reward widget and the progress bar and shows the localized completed message;
	/// MakeVisable undoes the hiding on the next Display.
	/// </summary>
	private void MakeCollected()
	{
		// Make these invisable
		reward.gameObject.SetActive( false );
		Gem.gameObject.SetActive( false );
		GemReward.gameObject.SetActive( false );
		XP.gameObject.SetActive( false );
		XpReward.gameObject.SetActive( false );
		progress.gameObject.SetActive( false );
		
		completed.Text 						= "{achievements_completed}!";
	}


	/// <summary>
	/// Builds the localized unlock text: the first uncollected parent achievement by name, how many
	/// parents follow it, then any town hall level requirement.
	/// </summary>
	[Obsolete]
	private string GenerateUnlockConditionsString( List<List<AchievementStats>> achievements, List<List<int>> progression, int ID, int level )
	{
		string unlockConditions 			= string.Empty;
		
		// A first parent entry of 0 means there is no parent condition.
		if ( achievements[ID][level].GetUnlockParentCondition()[0] != 0 )
		{
			unlockConditions 				+= "{achievements_unlock_after}:$n";

			// find no-collected achievement
			int conditionToShow = 0;
			// Stops at the first parent not yet collected, or at the last one: parents [5,7,9]
			// with 5 collected stop at index 1.
			while( achievements[ID][level].GetUnlockParentCondition().Length - 1 > conditionToShow && 
					progression[ achievements[ID][level].GetUnlockParentCondition()[ conditionToShow ] ][ 0 ] == Achievements.ACHIEVEMENT_COLLECTED  ) conditionToShow++;
			
			unlockConditions 				+= "'" + LanguageDictionary.Instance.GetText("Ach_"+achievements[ID][level].GetUnlockParentCondition()[ conditionToShow ].ToString()+"_name" ) + "'";
			
			// Append N   N [...]
			if ( achievements[ID][level].GetUnlockParentCondition().Length > 1 ) {
				// Counts the parents after the one named; in that example N is 1.
				int N = achievements[ID][level].GetUnlockParentCondition().Length - 1 - conditionToShow;
				string condition = N.ToString();
				unlockConditions 			+= LanguageDictionary.Instance.ConvertText("{achievements_and_more}",	new Dictionary<string, string>{{"$condition",condition}} );
			}
		}
		
		if (achievements[ID][level].GetUnlockLevelCondition() != 0)
		{
			// The town hall requirement has its own wording when it is the only condition.
			if (unlockConditions == string.Empty)
			{
				int condition = achievements[ID][level].GetUnlockLevelCondition();
				unlockConditions 			+= LanguageDictionary.Instance.ConvertText("{achievements_unlock_after_townhall}",		new Dictionary<string, string>{{"$condition",condition.ToString()}} );
			}
			else
			{
				string condition = achievements[ID][level].GetUnlockLevelCondition().ToString();
				unlockConditions			+= LanguageDictionary.Instance.ConvertText("{achievements_and_after_townhall}",			new Dictionary<string, string>{{"$condition",condition}} );
			}
		}
		
		return unlockConditions;
	}




	// STARS, SHADOWS
	private void SetStars(bool enabled, int form, int to)
	{
		// fix difference
		if ( oneLevelAchievement ) {
			// form and to are one-based and inclusive; a single-level achievement uses the next
			// slot, so (1,1) toggles index 1 instead of 0.
			form++;
			to++;
		}
		
		for (int i = form-1; i < to; i++)
		{
			specialStars[i].gameObject.SetActive(enabled);	
		}
	}
	private void SetStarsEmpty(bool enabled, int form, int to)
	{
		// fix difference
		if ( oneLevelAchievement ) {
			// Same shift as SetStars, so shadows and stars line up.
			form++;
			to++;
		}
		
		for (int i = form-1; i < to; i++)
		{
			specialStarEmpty[i].gameObject.SetActive(enabled);	
		}
	}
	
	/// <summary>
	/// Re-shows what MakeCollected hides, so a row reused for another achievement starts with its
	/// rewards visible.
	/// </summary>
	private void MakeVisable()
	{
		reward.gameObject.SetActive( true );
		Gem.gameObject.SetActive( true );
		GemReward.gameObject.SetActive( true );
		XP.gameObject.SetActive( true );
		XpReward.gameObject.SetActive( true );
		progress.gameObject.SetActive( true );
	}
}
