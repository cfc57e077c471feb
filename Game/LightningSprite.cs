/*
 * Fires bursts of flashes on a timer: once idleTime has passed, Update starts AnimateLightning,
 * which restarts the inherited fade from white several times in a row.
 */
using UnityEngine;
using System.Collections;

public class LightningSprite: FadingSprite
{
	public bool randomBlink = true;
	public bool fadeAfterBlink = true;
	
	private bool isBlinking = false;
	private float blinkTime;
	
	public float idleTime;
	
	public int minBlinks;
	public int maxBlinks;
	
	// Use this for initialization
	void Start ()
	{
		base.Start();
		isBlinking = true;
		// Starts the clock part-way: with idleTime 10 the first burst comes after about 5 s, or
		// after 1 to 10 s when randomBlink picks a value from 9 to 0.
		blinkTime = idleTime * 0.1f * ((randomBlink == false) ? 5 : Random.Range(0,10));
	}
	
	IEnumerator AnimateLightning()
	{
		StopToNormal();
		StartFade();
		
		int blinkCount = Random.Range(minBlinks, maxBlinks);
		for(int i = 0; i < blinkCount; i++)
		{
			yield return new WaitForSeconds(timeItTakesToFade);
			StopToNormal();
			StartFade();
		}
		
		if(fadeAfterBlink == false)
		{
			yield return new WaitForSeconds(timeItTakesToFade);
			StopToNormal();
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(isBlinking)
		{
			blinkTime += Time.deltaTime;
			
			if(blinkTime > idleTime)
			{
				this.StartSecureCoroutine(AnimateLightning(), null);
				blinkTime = 0;
			}
		}
		
		base.Update();
	}
}
