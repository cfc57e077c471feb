/*
 * Delays a tower's shot so it lines up with its attack animation. FireBullet starts the animation,
 * then a coroutine waits FRAME_NUMBER_FOR_1000MS fixed steps and fires through the base class, but
 * only if this object, its GameObject and the building are still alive. While no animation plays,
 * RotateToTargetSmooth shows the first frame of the matching animation instead of rotating.
 */
using System.Collections;
using UnityEngine;

public class GrendelTowerBehaviour : BuildingAttackBehaviour
{
	protected override void FireBullet(int index)
	{
		if (CanPlayAttackAnim())
		{
			((AutoSpriteBase)packedSprite).PlayAnim(8 + targetOrientations[index] / 6);
		}
		MonoBehaviorExt.StartSecureCoroutine(this, FireBulletWithDelay(index), null);
	}

	private IEnumerator FireBulletWithDelay(int index)
	{
		for (int i = 0; i < SOLNOZO.Model.WorldStats.FRAME_NUMBER_FOR_1000MS; i++)
		{
			yield return new WaitForFixedUpdate();
		}
		// The Unity null comparisons detect a tower destroyed during the wait.
		if (!(this == null) && !(base.gameObject == null) && building != null && building.IsAlive())
		{
			CallBaseFireBullet(index);
		}
	}

	private void CallBaseFireBullet(int index)
	{
		base.FireBullet(index);
	}

	protected override void RotateToTargetSmooth(int index)
	{
		if (CanPlayAttackAnim() && !((SpriteBase)packedSprite).IsAnimating())
		{
			((AutoSpriteBase)packedSprite).SetFrame(8 + targetOrientations[index] / 6, 0);
		}
	}

	private bool CanPlayAttackAnim()
	{
		if (packedSprite != null && ((AutoSpriteBase)packedSprite).animations.Length >= 16)
		{
			return true;
		}
		return false;
	}
}
