/*
 * Runs a timed area-damage zone on the battle map. Init derives the zone's duration and per-frame
 * damage from the attacking building, registers the zone with the map manager and starts the grow,
 * hold and shrink animation. While fixed frames remain, each FixedUpdate damages living troops
 * inside the oval around the target. Once the frames are spent and the animation has finished, the
 * zone unregisters itself and returns its object to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using SOLNOZO.Pathfinder;

public class RadiationZone : MonoBehaviour
{
    private const float RADIATION_ZONE_LIFE_TIME_TO_SHOOTING_SPEED = 2.5f;


    public PackedSprite zoneSprite;

    [HideInInspector]
    public Vector3 targetScreenPos;

    private Point targetMapPos;

    private float lifeTime;

    private int lifeTimeInFixedFrames;

    private int damagePerFixedFrame;

    private int zoneRange;

    private bool animationFinished;

    private AttackMapManager mapManager;


	public void Init (AttackMapManager mapManager, Building attacker, Vector3 targetScreenPos, Point targetMapPos)
	{
        this.targetScreenPos = targetScreenPos;

        this.targetMapPos = targetMapPos;

        // Shooting speed in frames divided by frames per second gives seconds, scaled by 2.5; a
        // speed of 40 at 50 frames per second gives 0.8 s × 2.5 = 2 s.
        lifeTime = attacker.GetShootingSpeed() / (float)WorldStats.FRAME_NUMBER_FOR_1000MS * RADIATION_ZONE_LIFE_TIME_TO_SHOOTING_SPEED;

        // Converts the duration back to whole fixed frames, e.g. 2 s × 50 = 100 frames of damage.
        lifeTimeInFixedFrames = Mathf.RoundToInt(lifeTime * WorldStats.FRAME_NUMBER_FOR_1000MS);
        
        // Spreads the total damage evenly over the frame budget and rounds it to a whole number,
        // so the summed damage can differ slightly from the total.
        damagePerFixedFrame = Mathf.RoundToInt((attacker.GetShootingDamages() * attacker.GetDamageOverTime()) / lifeTimeInFixedFrames);

        zoneRange = attacker.GetDamageRange();

        animationFinished = false;

        this.mapManager = mapManager;

        // Destroy removes this entry again, so the list holds only live zones.
        mapManager.GetActiveRadiationZones().Add(this);

        this.StartSecureCoroutine(AnimateZone());
	}

    private void FixedUpdate()
    {
		if(lifeTimeInFixedFrames > 0)
        {
            BattleContext context = GameManager.GetBattleContext();
			// The callback walks every reported stack, and the bounds checks below stop at the
			// real array sizes if a reported length is larger.
			context.DetermineTarget(zoneRange, targetMapPos, false, (troopsStack, troppStackLengths, troopStackCount) => {
                
				for(int stackIndex = 0 ;stackIndex < troopStackCount; ++stackIndex)
				{
					if (stackIndex < troopsStack.Length)
					{
						Troop[] stack = troopsStack[stackIndex];
						
						for(int i = 0 ; i < troppStackLengths[stackIndex]; ++i)
						{
							if (i >= stack.Length)
							{
								break;
							}

							Troop troop = stack[i];
                            // Skips dead or missing troops, troops outside the oval, a finished
                            // battle and troops with active radiation protection.
                            if(    troop != null
                                && troop.hp > 0
                                && WorldStats.IsInScreenOval(targetScreenPos.x, targetScreenPos.y, zoneRange, troop.screenPosition.x, troop.screenPosition.y)
                                && !context.isBattleFinished()
                                && !troop.Effects.IsActive(TroopEffectType.RadiationProtection, context.frameNumber))
                            {
                                // Heroes take triple damage per frame.
                                troop.ReceiveDamageFromRadiationZone(damagePerFixedFrame * (troop is Hero ? 3 : 1), context.frameNumber);
                            }
						}
					}

                    
				}

                return false;

			});

            // Damage stops when this reaches zero, but destruction also waits for the animation
            // flag, so the object stays until both are done.
            lifeTimeInFixedFrames--;
        }
        else if(animationFinished)
        {
            Destroy();
        }
    }

    private IEnumerator AnimateZone()
    {
        transform.localPosition = targetScreenPos;

        zoneSprite.Hide(false);

        zoneSprite.transform.localScale = new Vector3(0, 0, 1);

        yield return this.StartSecureCoroutine(AnimationManager.SetToScale(zoneSprite.gameObject, 0.25f, new Vector3(zoneRange, zoneRange, 1)));

        // Holds for lifeTime minus the two 0.25 s scale tweens, so the visible zone lasts about
        // lifeTime in total.
        yield return new WaitForSeconds(lifeTime - 0.5f);

        yield return this.StartSecureCoroutine(AnimationManager.SetToScale(zoneSprite.gameObject, 0.25f, new Vector3(0, 0, 1)));

        zoneSprite.Hide(true);

        animationFinished = true;
    }

    private void Destroy()
    {
        // Destroy sets mapManager to null, so a later call through OnDisable skips this removal.
        if(mapManager != null)
        {
            mapManager.GetActiveRadiationZones().Remove(this);
        }

        GameManager.Instance.resourceManager.AddToObjectPool(gameObject.name, gameObject, transform.parent);

        mapManager = null;
    }

    private void OnDisable()
    {
        Destroy();
    }

    private void OnDestroy()
    {
        mapManager = null;
    }
}
