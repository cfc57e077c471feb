/*
 * The effect that stays over a building struck by the death touch special attack. StartAttack
 * makes the attacker hurt the building once per cooldown, counted in fixed frames, for as long as
 * the building lives and the battle runs; then the effect hides itself and goes back to the
 * resource manager's pool.
 */
using System.Collections;
using SOLNOZO.Model;
using UnityEngine;

public class DeathTouchAnimation : MonoBehaviour
{
	private Building target;
	private IAttacker attacker;

	public void StartAttack(Building target, float damageCooldown, IAttacker attacker)
	{
		this.target = target;
		this.attacker = attacker;
		this.StartSecureCoroutine(DamageOverTime(damageCooldown));
	}

	private IEnumerator DamageOverTime(float damageCooldown)
	{
		int framesBetweenHits = Mathf.Max(1, Mathf.RoundToInt(damageCooldown * WorldStats.FRAME_NUMBER_FOR_1000MS));

		while (target != null && target.IsAlive() && GameManager.GetBattleContext() != null && !GameManager.GetBattleContext().IsReplayFinished())
		{
			attacker.Attack(target);

			for (int i = 0; i < framesBetweenHits; ++i)
			{
				yield return YieldExtension.WaitForFixedUpdateOnce;
			}
		}

		target = null;
		attacker = null;
		gameObject.SetActive(false);
		GameManager.Instance.resourceManager.AddToObjectPool(gameObject.name, gameObject);
	}
}
