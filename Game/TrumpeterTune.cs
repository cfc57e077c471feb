/*
 * Plays a one-off pop-in for a tune sprite: after a random delay it grows and rises, dips, then
 * springs back. The coroutine edits currScale and currPos, and Update copies them onto the
 * transform every frame.
 */
using System;
using System.Collections;
using UnityEngine;

public class TrumpeterTune : MonoBehaviour
{
	public FadingSprite fadingSprite;

	public PackedSprite packedSprite;

	private Vector3 currScale;

	private Vector3 currPos;

	private void Start()
	{
		MonoBehaviorExt.StartSecureCoroutine(this, this.AnimateTune());
	}

	private IEnumerator AnimateTune()
	{
		// Waits 0 to 0.99 s, then picks a random frame from 0 to 3.
		yield return new WaitForSeconds(0.01f * UnityEngine.Random.Range(0, 100));
		this.packedSprite.SetFrame(0, UnityEngine.Random.Range(0, 4));
		this.currScale = new Vector3(0f, 0f, 1f);
		this.currPos = new Vector3(0f, 95f, 0.01f);
		base.transform.localScale = this.currScale;
		this.fadingSprite.StartAppear();
		float growTime = 0f;
		// Grows by 2 per second for about 0.5 s to a scale near 1 while rising from y 95 to about
		// 170. The next two phases shrink and then regrow by 5 per second for 0.2 s each.
		while (growTime < 0.5f)
		{
			this.currScale.x += Time.deltaTime * 2f;
			this.currScale.y += Time.deltaTime * 2f;
			this.currPos.y += 150f * Time.deltaTime;
			yield return null;
			growTime += Time.deltaTime;
		}
		float dropTime = 0f;
		while (dropTime < 0.2f)
		{
			this.currScale.x -= Time.deltaTime * 5f;
			this.currScale.y -= Time.deltaTime * 5f;
			this.currPos.y -= 100f * Time.deltaTime;
			yield return null;
			dropTime += Time.deltaTime;
		}
		float riseTime = 0f;
		while (riseTime < 0.2f)
		{
			this.currScale.x += Time.deltaTime * 5f;
			this.currScale.y += Time.deltaTime * 5f;
			this.currPos.y += 100f * Time.deltaTime;
			yield return null;
			riseTime += Time.deltaTime;
		}
		yield return new WaitForSeconds(0.5f);
		yield break;
	}

	private void Update()
	{
		// Both vectors are zero until the coroutine sets them, so the sprite stays invisible
		// during the delay.
		base.transform.localPosition = this.currPos;
		base.transform.localScale = this.currScale;
	}
}
