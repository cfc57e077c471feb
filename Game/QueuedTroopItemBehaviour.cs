/*
 * Shows one troop-type row in a training queue. UpdateData sets the thumbnail and the count, and
 * stores the troop type in the Data of both buttons, so the shared remove delegate can tell which
 * type was clicked. The progress bar stays hidden until UpdateTimeLeft is called for the row that
 * is training.
 */
using System;
using SOLNOZO.Model;
using SOLNOZO.Helpers;
using UnityEngine;

public class QueuedTroopItemBehaviour : MonoBehaviour
{
	public SpriteText TroopCountLabel;
	public SpriteText TimeLeft;
	
	public UIProgressBar ProgressBar;
	public PackedSprite SmallThumb;
	public UIButton ButtonRemoveTroop;
	public UIButton Frame;
	
	private int troopCount;
	
	public TroopStats troopStats;
	
	public void UpdateData(ITroopBulk troopInfo)
	{
		// Packs the troop type at index 0 and the amount at index 1, the layout the array overload
		// reads.
		UpdateData(new IntProtected[]{new IntProtected(troopInfo.Troop), new IntProtected(troopInfo.Amount)});
	}
	
	public void UpdateData(IntProtected[] troopInfo)
	{
		troopCount = troopInfo[1].Get();
		
		gameObject.SetActive(true);
		
		// Troop types start at 1 and frames start at 0.
		SmallThumb.SetFrame(0, troopInfo[0].Get() - 1);
	
		ButtonRemoveTroop.Data = troopInfo[0].Get();
		Frame.Data = troopInfo[0].Get();
		
		TroopCountLabel.Text = "x" + troopCount;
		
		// Clears the progress bar and timer, so a reused row does not keep a stale countdown.
		ProgressBar.Hide(true);
		TimeLeft.Text = String.Empty;
	}
	
	public void SetRemoveDelegate(EZValueChangedDelegate removeTroopDelegate)
	{
		ButtonRemoveTroop.SetValueChangedDelegate(removeTroopDelegate);
		Frame.SetValueChangedDelegate(removeTroopDelegate);
	}
	
	public void UpdateTimeLeft(Building building)
	{
		ProgressBar.Hide(false);
		ProgressBar.Value = building.GetCurrentActionProgress();
		
		 // During the no-training-time event, the row shows "ready" once no milliseconds remain,
		 // and a truncated percentage otherwise, so a progress of 0.456 shows "45 %".
		 if(WorldStats.GetInstance().IsNoTraingTimeEvent()){
			TimeLeft.Text = building.GetCurrentActionTimeLeftInMilliSeconds() == 0? "{training_ready}" : ((int)(building.GetCurrentActionProgress()*100)).ToString()+" %";
		 }else{
			TimeLeft.Text = WorldStats.ConvertSecondsToString(building.GetCurrentActionTimeLeftInSeconds());
		 }
	}
}
