/*
 * Celebrates a level-up. Display(int) sets the level text and queues OnScreenIsEmpty with the
 * notification manager. That callback shows the popup, hides sharing when not logged in to
 * Facebook and brings in five stars one after another. Update pulses three shine sprites
 * continuously, and Close stops the star coroutine.
 */
using UnityEngine;
using System.Collections;

public class LevelUpPopupBehaviour : GenericPopupBehaviour
{
	public UIButton ButtonOk;
	public SpriteText Level;
	
	public PackedSprite Shining1;
	public PackedSprite Shining2;
	public PackedSprite Shining3;
	
	public UIPanel Star1;
	public UIPanel Star2;
	public UIPanel Star3;
	public UIPanel Star4;
	public UIPanel Star5;
	
	private Vector3 ShiningSize1;
	private Vector3 ShiningSize2;
	private Vector3 ShiningSize3;
	private bool switcher = false;
	private float timer = 0.0f;

	public UIButton ButtonShare;
	
	public void Display(int level)
	{
		// Does nothing in the admin tool; otherwise the popup appears only when the queue calls
		// OnScreenIsEmpty.
		if (!GameManager.Instance.isPlayedInAdminTool)
		{
			GameManager.Instance.notificationManager.RegisterInQueue(OnScreenIsEmpty);		
			Level.Text = level.ToString();
			
			EventsManager.Instance.LogPlayerLevelUp(level);
		}
	}
	
	public void OnScreenIsEmpty()
	{
		if (!FB.IsLoggedIn)
		{
			ButtonShare.gameObject.SetActive(false);
			// With the share button hidden, the OK button moves to a fixed position.
			ButtonOk.transform.localPosition = new Vector3(-5, -223, ButtonOk.transform.localPosition.z);
		}

		Display();
		
		// Stars start at zero scale, so each stays invisible until BringIn reaches it.
		Star1.transform.localScale = Vector3.zero;
		Star2.transform.localScale = Vector3.zero;
		Star3.transform.localScale = Vector3.zero;
		Star4.transform.localScale = Vector3.zero;
		Star5.transform.localScale = Vector3.zero;
		
		this.StartSecureCoroutine(AnimateStars());

        ButtonOk.SetValueChangedDelegate(OnButtonOk);
		ButtonShare.SetValueChangedDelegate(OnShareButton);
		
		SoundManager.Instance.PlaySound(SoundList.Eggmelt);
	}

	public IEnumerator AnimateStars()
	{
		// Delays shrink from 0.4 to 0.1 seconds, so the stars appear at about 0.4, 0.7, 0.9, 1.0
		// and 1.1 seconds.
		yield return new WaitForSeconds(0.4f);
		Star1.BringIn();
		Star1.gameObject.GetComponent<ParticleGenerator>().InstantiateNewParticleCloud();
		yield return new WaitForSeconds(0.3f);
		Star2.BringIn();
		Star2.gameObject.GetComponent<ParticleGenerator>().InstantiateNewParticleCloud();
		yield return new WaitForSeconds(0.2f);
		Star3.BringIn();
		Star3.gameObject.GetComponent<ParticleGenerator>().InstantiateNewParticleCloud();
		yield return new WaitForSeconds(0.1f);
		Star4.BringIn();
		Star4.gameObject.GetComponent<ParticleGenerator>().InstantiateNewParticleCloud();
		yield return new WaitForSeconds(0.1f);
		Star5.BringIn();
		Star5.gameObject.GetComponent<ParticleGenerator>().InstantiateNewParticleCloud();
		yield return new WaitForSeconds(0.3f);
	}

	void Start()
	{
		// Starting scales are captured once and serve as the base the pulse multiplies.
		ShiningSize1 = Shining1.transform.localScale;
		ShiningSize2 = Shining2.transform.localScale;
		ShiningSize3 = Shining3.transform.localScale;
		
		base.Start();
	}
	
	public void Update()
	{
		float minClamp = 0.8f;
		float maxClamp = 1.0f;
		if (switcher)
		{
			// The timer moves 0.25 per second between 0.8 and 1.0, so each sweep takes 0.8
			// seconds; its initial 0 is clamped to 0.8 on the first frame, which flips it to
			// rising.
			timer += Time.deltaTime * .25f;
		}
		else
		{
			timer -= Time.deltaTime * .25f;
		}
		timer = Mathf.Clamp(timer, minClamp, maxClamp);
		
		if (timer == minClamp || timer == maxClamp)
		{
			switcher = !switcher;
		}
		
		// Shining2 scales with the timer while Shining1 and Shining3 use the mirror value 0.8 +
		// (1.0 - timer): at timer 0.8 they are 0.8 and 1.0, at 1.0 they are 1.0 and 0.8, and
		// Shining3's alpha is half, 0.5 down to 0.4.
		Shining1.transform.localScale = ShiningSize1 * (minClamp + (maxClamp - timer));
		Shining2.transform.localScale = ShiningSize2 * timer;
		Shining3.transform.localScale = ShiningSize3 * (minClamp + (maxClamp - timer));
		
		Shining3.Color = new Color(1f,1f,1f,(minClamp + (maxClamp - timer)) * .5f);
		
		base.Update();
	}
	
	public void OnButtonOk(IUIObject button)
	{
		RateGamePopup.ShowDuringGameplay();
		Close();
	}
	
	public void OnShareButton(IUIObject button)
	{
		EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
		editUIManager.PostLevelUpToWall();
	}
	
	public override void Close()
	{
		// Stops the star animation so a popup closed early does not keep bringing in stars.
		StopAllCoroutines();
		base.Close();
	}
	
	private void OnDestroy()
	{
		// Unregisters only when the notification manager is still present.
		if (GameManager.Instance.notificationManager)
		{
			GameManager.Instance.notificationManager.UnregisterFromQueue(OnScreenIsEmpty);
		}
	}
}
