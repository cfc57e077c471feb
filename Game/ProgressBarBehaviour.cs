/*
 * Animates a UIProgressBar's text and fill toward a player resource chosen by resourceType. The
 * bar's own text stands for its current value: GetCurrentValueFromBar parses it back, and the
 * coroutine steps each frame until that value equals the player's. The animating flag stops a
 * second animation from starting while one runs.
 */
using System;
using System.Collections;
using SOLNOZO.Model;
using static SOLNOZO.Model.BuildingStats;
using UnityEngine;

public class ProgressBarBehaviour : MonoBehaviour
{
	public BuildingStats.BuildingProductionType resourceType;

	private UIProgressBar progressBar;

	private bool animating;

	private void Start()
	{
		this.progressBar = base.GetComponent<UIProgressBar>();
	}

	public void UpdateToNewValue()
	{
		float currentValueFromBar = this.GetCurrentValueFromBar();
		// Any type other than beer, gold, nectar or experience uses the gem count.
		float currentValue = (this.resourceType != BuildingStats.BuildingProductionType.Beer) ? ((this.resourceType != BuildingStats.BuildingProductionType.Gold) ? ((this.resourceType != BuildingStats.BuildingProductionType.Nectar) ? ((this.resourceType != BuildingStats.BuildingProductionType.Experience) ? this.GetGemsToDisplay() : GameManager.GetPlayerData().GetSubstractedExp()) : GameManager.GetPlayerData().GetNectar()) : GameManager.GetPlayerData().GetGold()) : GameManager.GetPlayerData().GetBeer();
		if (currentValue != currentValueFromBar && !this.animating)
		{
			MonoBehaviorExt.StartSecureCoroutine(this, this.AnimateIncrease());
		}
	}

	private IEnumerator AnimateIncrease()
	{
		this.animating = true;
		int currentValueOnBar = this.GetCurrentValueFromBar();
		int currentValue = (this.resourceType != BuildingStats.BuildingProductionType.Beer) ? ((this.resourceType != BuildingStats.BuildingProductionType.Gold) ? ((this.resourceType != BuildingStats.BuildingProductionType.Nectar) ? ((this.resourceType != BuildingStats.BuildingProductionType.Experience) ? this.GetGemsToDisplay() : GameManager.GetPlayerData().GetSubstractedExp()) : GameManager.GetPlayerData().GetNectar()) : GameManager.GetPlayerData().GetGold()) : GameManager.GetPlayerData().GetBeer();
		// valueToShow keeps the fractional progress that the integer text drops, so small steps
		// each frame still add up.
		float valueToShow = currentValueOnBar;
		while (currentValue != currentValueOnBar)
		{
			currentValueOnBar = this.GetCurrentValueFromBar();
			currentValue = ((this.resourceType != BuildingStats.BuildingProductionType.Beer) ? ((this.resourceType != BuildingStats.BuildingProductionType.Gold) ? ((this.resourceType != BuildingStats.BuildingProductionType.Nectar) ? ((this.resourceType != BuildingStats.BuildingProductionType.Experience) ? this.GetGemsToDisplay() : GameManager.GetPlayerData().GetSubstractedExp()) : GameManager.GetPlayerData().GetNectar()) : GameManager.GetPlayerData().GetGold()) : GameManager.GetPlayerData().GetBeer());
			// When the experience on the bar is above the target, the bar jumps straight to it
			// instead of easing down.
			if (this.resourceType == BuildingStats.BuildingProductionType.Experience && currentValueOnBar > currentValue)
			{
				valueToShow = currentValue;
			}
			else
			{
				// Closes the gap at twice its size per second. For example, bar 100, target 200
				// and deltaTime 0.02 add 4 this frame, and the step shrinks as the gap does.
				valueToShow += (currentValue - currentValueOnBar) * Time.deltaTime * 2f;
			}
			// Experience text shows what remains to the next level, while other types show the
			// value itself, with spaces added for large numbers.
			this.progressBar.Text = WorldStats.AddSpacesForBigNumbers(((this.resourceType != BuildingStats.BuildingProductionType.Experience) ? ((int)valueToShow) : (GameManager.GetPlayerData().GetSubstractedExpForNextLevel() - (int)valueToShow)).ToString());
			this.progressBar.Value = (float)((int)valueToShow / ((this.resourceType != BuildingStats.BuildingProductionType.Beer) ? ((this.resourceType != BuildingStats.BuildingProductionType.Gold) ? ((this.resourceType != BuildingStats.BuildingProductionType.Nectar) ? ((this.resourceType != BuildingStats.BuildingProductionType.Experience) ? this.GetGemsToDisplay() : GameManager.GetPlayerData().GetSubstractedExpForNextLevel()) : GameManager.GetPlayerData().GetNectarCapacity()) : GameManager.GetPlayerData().GetGoldCapacity()) : ((float)GameManager.GetPlayerData().GetBeerCapacity())));
			yield return null;
		}
		this.animating = false;
		yield break;
	}

	private int GetCurrentValueFromBar()
	{
		// Empty text counts as 0 and spaces are stripped before parsing. For experience, the text
		// of what remains is converted back into progress.
		return (!string.IsNullOrEmpty(this.progressBar.Text)) ? ((this.resourceType != BuildingStats.BuildingProductionType.Experience) ? int.Parse(this.progressBar.Text.Replace(" ", string.Empty)) : (GameManager.GetPlayerData().GetSubstractedExpForNextLevel() - int.Parse(this.progressBar.Text.Replace(" ", string.Empty)))) : 0;
	}

	private int GetGemsToDisplay()
	{
		Player playerData = GameManager.GetPlayerData();
		// While gems are set to animate on start, the amount is the event-gift total minus those
		// pending gems, otherwise it is hard currency. Uncollected gems are subtracted in both
		// cases.
		int gems = (playerData.gemsToAnimateOnStart <= 0) ? playerData.GetHardCurrency() : (playerData.gemsTotalWithEventGift - playerData.gemsToAnimateOnStart);
		return gems - playerData.GetUncollectedGems();
	}
}
