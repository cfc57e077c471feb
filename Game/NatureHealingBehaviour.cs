/*
 * Heals troops around a hero when the skill fires. Start reads the healing range and the minimum
 * and maximum heal percentages from the skill stats, and Execute relies on those values. Execute
 * centres the effect on the hero and runs the circle animation and the hero's hop at the same
 * time. It waits a short fixed-step delay, then asks the battle context for nearby troops and
 * heals every one whose screen position falls inside the oval around the hero.
 */
using SOLNOZO.Model;
using UnityEngine;
using System.Collections;
using DalviVan.SecureTypes;

public class NatureHealingBehaviour : SpecialAttackBehaviour
{
    private const int HEALING_RANGE = 0;
	private const int MIN_HP_PERCENT_HEALED = 1;
	private const int MAX_HP_PERCENT_HEALED = 2;
	public Transform circlesContainer;
	public UIPanel[] circles;

    private SecureFloat healingRange;
	private SecureFloat minHpHealed;
	private SecureFloat maxHpHealed;

	public NatureHealingBehaviour() : base(2, false)
    {
    }
	
	public void Start()
	{
        base.Start();
        healingRange = (float)stats.GetValue(HEALING_RANGE);
        minHpHealed = (float)stats.GetValue(MIN_HP_PERCENT_HEALED);
        maxHpHealed = (float)stats.GetValue(MAX_HP_PERCENT_HEALED);
	}

	public override IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero)
	{
	    Hero heroTroop = hero.troop as Hero;
        Vector3 heroPosition = heroTroop.GetScreenPosition();
        // Level 1 gives the minimum and level 200 the maximum. For example, min 10, max 30 and
        // level 100 give t = 99/199 ≈ 0.497, so about 19.9. Mathf.Lerp clamps t to [0,1], so
        // levels outside 1..200 stay at the bounds.
        float hpPercentHealed = Mathf.Lerp(minHpHealed, maxHpHealed, (GetLevel(heroTroop) - 1f) / 199f);
		transform.localPosition = heroPosition;
		this.StartSecureCoroutine(AnimateCircles(hero));
		this.StartSecureCoroutine(AnimateFlyingHero(hero.packedSprite.transform));
		SoundManager.Instance.PlaySound(SoundList.SID_HERO_HEALING_EXPLOSION);
		// The delay is counted in fixed-update steps rather than seconds, so healing lands on the
		// battle's fixed tick after the visuals have started.
		for(int i=0; i < WorldStats.FRAME_NUMBER_FOR_100MS; i++)
		{
		    yield return new WaitForFixedUpdate();
		}
        // The search size is the diameter rounded to an int, so a range of 2.3 asks for 5. The
        // oval test below then trims the candidates with the same unrounded diameter.
        GameManager.GetBattleContext().DetermineTarget(Mathf.RoundToInt(healingRange * 2), heroTroop.GetMapPosition(), false,
                delegate (Troop[][] troopsStack, int[] troppStackLengths, int troopStackCount)
				{
                    for (int i = 0; i < troopStackCount; i++)
                    {
                        // The reported stack count and the per-stack lengths can exceed the real
                        // array sizes, so both indices are checked before reading.
                        if (i < troopsStack.Length)
                        {
                            Troop[] troops = troopsStack[i];
                            for (int j = 0; j < troppStackLengths[i]; j++)
                            {
                                if (j >= troops.Length)
                                {
                                    break;
                                }
                                Troop targetTroop = troops[j];
                                if (targetTroop != null && WorldStats.IsInScreenOval(heroPosition, healingRange * 2, targetTroop.GetScreenPosition()))
                                {
                                    // The second argument is true only when the target is the
                                    // casting hero itself.
                                    targetTroop.Heal(hpPercentHealed, (object)targetTroop == (object)heroTroop);
                                }
                            }
                        }
                    }
					return false;
				}
			);
	}

	private IEnumerator AnimateCircles(TroopAttackBehaviour hero)
	{
		// Circle size scales linearly with the range, so a range of 5 gives a scale of 0.97.
		float circlesScale = healingRange * 0.194f;
		circlesContainer.localScale = new Vector3(circlesScale, circlesScale, 1);
		this.StartSecureCoroutine(hero.FadeHeroRing());
        // Circles appear one after another, 0.1 s apart, so with three circles the last one
        // appears at 0.3 s.
        foreach (UIPanel circle in circles)
        {
            yield return new WaitForSeconds(0.1f);
            circle.gameObject.SetActive(true);
            circle.GetComponent<PackedSprite>().SetColor(Color.white);
            circle.BringIn();
        }
		yield return new WaitForSeconds(2f);
        foreach (UIPanel circle in circles)
        {
            circle.gameObject.SetActive(false);   
        }
		// The hero ring is restored only if the hero survived the 2 s display.
		if (hero != null && hero.troop != null && hero.troop.IsAlive())
		{
			hero.ShowHeroRing();
		}
	}

	private IEnumerator AnimateFlyingHero(Transform heroSpriteTransform)
	{
		yield return new WaitForSeconds(0.1f);
		Vector3 currentPos = heroSpriteTransform.localPosition;
		// The hop follows half a sine wave over 1.5 s and peaks at 100 units at 0.75 s. The last
		// frame step rarely lands exactly on 1.5 s, so y is reset to 0 afterwards.
		for (float time = 0f; time <= 1.5f; time += Time.deltaTime)
		{
			currentPos.y = 100f * Mathf.Sin(time * 3.14159274f / 1.5f);
			heroSpriteTransform.localPosition = currentPos;
			yield return null;
		}
		currentPos.y = 0;
		heroSpriteTransform.localPosition = currentPos;
	}
}
