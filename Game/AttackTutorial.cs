/*
 * The hint shown over the battle screen during the tutorial attack: a caption with the tutorial's
 * text and the hand sprite acting out the gesture of the current phase. PlaySequence puts the hint
 * on the given layer, writes the text, plays the phase's animation and runs until the tutorial
 * engine removes the caption when the player taps.
 */
using System.Collections;
using UnityEngine;

public class AttackTutorial : MonoBehaviour
{
	public SpriteText Caption;

	public IEnumerator PlaySequence(int layer, int phase, string message)
	{
		MapManager.ChangeLayer(gameObject, layer);

		if (Caption != null)
		{
			Caption.Text = message;
		}

		PackedSprite gesture = GetComponentInChildren<PackedSprite>();
		if (gesture != null && phase >= 0 && phase < gesture.animations.Length)
		{
			gesture.PlayAnim(phase);
		}

		while (Caption != null)
		{
			yield return null;
		}
	}
}
