/*
 * Extends FadingSprite so each appearance lands at a random local position within ±xSpread and
 * ±ySpread, with a random uniform size and fade time between the given bounds.
 */
using UnityEngine;

/// <summary>
/// Randomized fading sprite. Add it to a separate object and disable it when not in use.
/// </summary>
public class RandomizedFadingSprite : FadingSprite {
	
	public float xSpread;
	public float ySpread;
	
	public float minScale;
	public float maxScale;
	
	public float minFadeTime;
	public float maxFadeTime;
	
	private Transform cachedTransform;
	
	/// <summary>
	/// StartAppear writes through cachedTransform, so it must not run before this assignment.
	/// </summary>
	protected void Start(){
	cachedTransform = transform;
	base.Start();
	}
	
	public override void StartAppear ()
	{
		base.StartAppear();
		cachedTransform.localPosition = new Vector3((Random.value-0.5f)*2*xSpread, (Random.value-0.5f)*2*ySpread, 0);
		float scale = Mathf.Lerp(minScale, maxScale, Random.value);
		cachedTransform.localScale = new Vector3(scale, scale, 1);
		timeItTakesToFade = Mathf.Lerp(minFadeTime, maxFadeTime, Random.value);
	}
}
