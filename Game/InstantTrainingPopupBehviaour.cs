/*
 * Shows a notice during the no-training-time world event and counts down its remaining time.
 * Update starts the picture download once per run through the static shownAtStart flag, when the
 * player is at level 1 or above and out of the tutorial. OnPictureDownloaded places a copy of the
 * picture and queues OnScreenIsEmpty, which displays the popup once the notification queue reaches
 * it. While visible, the timer text refreshes each frame and the popup closes once the remaining
 * time is negative.
 */
using UnityEngine;
using SOLNOZO.Model;

public class InstantTrainingPopupBehviaour : GenericPopupBehaviour 
{	
	/// <summary>
	/// Static, so the notice is set up once for the whole run rather than once per popup instance.
	/// </summary>
	public static bool shownAtStart = false;
	
	public SpriteText pageText;
	public SpriteText timer;
	public GameObject picture;
	public PackedSprite downloadedPicture;
	public UIButton showMe;
	
	void Awake()
	{
		desactivateOnClose = false;
		base.Awake();
	}
	
	public void Display(int page)
	{
		showMe.SetValueChangedDelegate(PressShowMe);
		Display();
	}
	
	public void OnScreenIsEmpty()
	{
		Display(0);
		SoundManager.Instance.PlaySound(SoundList.Eggmelt);
	}
	
	public void Update()
	{
		if (WorldStats.GetInstance().IsNoTraingTimeEvent() && 
			!shownAtStart && 
			GameManager.GetPlayerData() != null && 
			GameManager.GetPlayerData().GetLevel() >= 1 && 
			!GameManager.GetPlayerData().IsInTutorial() && 
			!GameManager.Instance.isPlayedInAdminTool)
		{
			shownAtStart = true;
	
			GameManager.Instance.resourceManager.RegisterSpriteToUpdate(picture, "InstanceTrainingPicture", OnPictureDownloaded);
		}
		
		if (isVisible)
		{
			int timeInSlots = WorldStats.GetInstance().GetTimeInSecondsTillTheEndOfNoTrainingTimeEvent();
			if (timeInSlots >= 0)
			{
				timer.SetText("{(time)_left}", "$time", WorldStats.ConvertSecondsToShortString(timeInSlots), false);
			}
			else 
			{
				Close ();
			}
		}
		
		base.Update();
	}
	
	public void OnPictureDownloaded(GameObject oldSprite, GameObject newSprite)
	{
		if (downloadedPicture == null)
		{
			// Only the first download creates a copy at the picture's spot, while every call
			// queues the display again.
			downloadedPicture = (GameObject.Instantiate(newSprite) as GameObject).GetComponent<PackedSprite>();			
			downloadedPicture.transform.parent = picture.transform.parent;
			downloadedPicture.transform.localPosition = picture.transform.localPosition;
			downloadedPicture.transform.localScale = picture.transform.localScale;
		}
		GameManager.Instance.notificationManager.RegisterInQueue(OnScreenIsEmpty);
	}
	
	void PressShowMe(IUIObject obj)
	{
		Close();
		
		EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
		editUIManager.DisplayAnyTavern(false);
	}
	
	public void OnDestroy()
	{
		// Drops any pending queued display of this popup.
		GameManager.Instance.notificationManager.UnregisterFromQueue(OnScreenIsEmpty);
	}
}
