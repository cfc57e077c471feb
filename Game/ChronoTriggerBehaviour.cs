/*
 * Runs a timed hero attack. Pulsing circles appear at the hero and a clock appears at the resolved
 * target. About 1.75 s later a beam and lightning play, and 0.25 s after that each live troop
 * found in releasedTroops inside an oval around the hero's starting spot is moved next to the
 * target, has its target reset and gets the ChronoTriggered effect for freezeDuration frames.
 * Start reads the stats and caches the circle and light sprites, so it must run before Execute.
 * Execute paces the gameplay steps with fixed-update waits, while the visual coroutines it starts
 * advance on frame time by themselves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DalviVan.SecureTypes;
using SOLNOZO.Model;

public class ChronoTriggerBehaviour : SpecialAttackBehaviour
{
    //! Game designers defined parameters
    private const int EFFECT_RANGE = 0;
    /// <summary>
    /// Indices into stats. The FREEZE_DURATION value is read in seconds and converted to frames in
    /// Start.
    /// </summary>
    private const int FREEZE_DURATION = 1;

    /// <summary>
    /// Half of the width used for targeting; it is doubled both for DetermineTarget and for the
    /// screen-oval test.
    /// </summary>
    private SecureFloat effectRange;
    private SecureFloat freezeDuration; //! Number of game frames

    public GameObject m_aura;

    /// <summary>
    /// One pulse per entry. Start fills circlesSprites in the same order, and AnimateCircle uses
    /// the same index into both arrays.
    /// </summary>
    public GameObject[] m_circles;
    public GameObject m_clockHands;
    public GameObject m_light;
    public PackedSprite lightning;
    public PackedSprite[] clockHandsSprites;

    private PackedSprite[] circlesSprites;
    private PackedSprite lightSprite;

    /// <summary>
    /// Each circle fades in to alpha 0.3 while growing from 1.5 to 1.8 over 0.2 s, then shrinks to
    /// zero over 0.8 s.
    /// </summary>
    private float circleStartDuration = 0.2f;
    private float circleEndDuration = 0.8f;
    private float circleMaxAlpha = 0.3f;
    private Vector3 circleStartScale = new Vector3(1.5f, 1.5f, 1);
    private Vector3 circleEndScale = new Vector3(1.8f, 1.8f, 1);

    /// <summary>
    /// The beam stretches to 300 times its height over 1 s.
    /// </summary>
    private float lightDuration = 1f;
    private Vector3 lightScale = new Vector3(1, 300, 1);

    /// <summary>
    /// Lightning runs in two phases of 0.35 s each, 0.7 s in total.
    /// </summary>
    private float lightningDuration = 0.35f;
    private Vector3 lightningStartScale = new Vector3(0.5f, 2f, 1);
    private Vector3 lightningEndScale = new Vector3(2f, 0.5f, 1);

    private float arrowsStartDuration = 0.5f;
    private float arrowsEndDuration = 1f;
    private Vector3 arrowsStartScale = new Vector3(2, 2, 1);
    private Vector3 arrowsEndScale = new Vector3(4, 4, 1);
    /// <summary>
    /// Per-hand peak alpha, indexed like clockHandsSprites, so it needs at least as many entries as
    /// there are hands.
    /// </summary>
    private float[] arrowsMaxAlpha = new float[] { 1, 1, 0.4f, 0.4f, 0.2f};

    public ChronoTriggerBehaviour() : base((int)SpecialAttackStats.Id.CHRONO_TRIGGER, true)
    {

    }

    public void Start()
    {
        base.Start();
        effectRange = (float)stats.GetValue(EFFECT_RANGE);
        // Seconds times frames per second, rounded to the nearest whole frame.
        freezeDuration = Mathf.RoundToInt((float)stats.GetValue(FREEZE_DURATION) * WorldStats.FRAME_NUMBER_FOR_1000MS);
        // With this object at zero, the screen positions written into the children's localPosition
        // are not shifted by this object's own offset.
        transform.localPosition = Vector3.zero;

        circlesSprites = new PackedSprite[m_circles.Length];
        for (int i = 0; i < m_circles.Length; ++i)
        {
            // Each circle must hold a three-level chain of first children with a PackedSprite at
            // the bottom; if a level is missing, GetChild throws.
            circlesSprites[i] = m_circles[i].transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<PackedSprite>();
        }
        lightSprite = m_light.transform.GetComponent<PackedSprite>();
    }

    private bool AssertHeroAlive(TroopAttackBehaviour hero)
    {
        // A destroyed component compares equal to null under Unity's overloaded operator, so this
        // returns false instead of letting later code touch a dead hero, a missing map or an ended
        // battle.
        return this != null && ImportantGameObjectHolder.attackMapManager != null && GameManager.GetBattleContext() != null && hero != null && hero.troop != null && hero.troop.IsAlive();
    }

    public override bool CanActivate(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        if(!AssertHeroAlive(hero))
        {
            return false;
        }
        SOLNOZO.Model.Point heroTarget = hero.GetHeroTargetBuilding() != null ? hero.GetHeroTargetBuilding().GetMapPosition() : hero.GetHeroTarget() != null ? ((Troop)hero.GetHeroTarget()).GetMapPosition() : hero.DestinationPoint;
        // A wall target is refused, with failureReason set, unless heroFinalDestination exists; in
        // that case Execute lands on that destination instead.
        if (base.CanActivate(mapManager,hero))
        {
            if (hero.heroFinalDestination == null && hero.GetHeroTargetBuilding() != null && hero.GetHeroTargetBuilding().GetType() == BuildingStats.TYPE_WALL)
            {
                failureReason = "{HERO_SPECIAL_ATTACK-Mining Tunnel Incorrect Target}";
                return false;
            }
            return true;
        }
        return false;
    }

    public override IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        Hero heroTroop = hero.troop as Hero;

        if (!AssertHeroAlive(hero))
        {
            yield break;
        }

        Vector3 startingPosition = hero.troop.screenPosition;
        // The target is resolved in this order: the target building, then the target troop, then
        // DestinationPoint. The screen position follows the same order, and the bare destination
        // point is converted with MapToScreen.
        SOLNOZO.Model.Point finalPoint = hero.GetHeroTargetBuilding() != null ? hero.GetHeroTargetBuilding().GetMapPosition() : hero.GetHeroTarget() != null ? ((Troop)hero.GetHeroTarget()).GetMapPosition() : hero.DestinationPoint;
        Vector3 finalPosition = (hero.GetHeroTargetBuilding() == null ? (hero.GetHeroTarget() == null ? WorldStats.MapToScreen(finalPoint.X, finalPoint.Y, 1) : ((Troop)hero.GetHeroTarget()).GetScreenPosition()) : hero.GetHeroTargetBuilding().GetScreenPosition());

        if (hero.heroFinalDestination != null && hero.GetHeroTargetBuilding() != null && hero.GetHeroTargetBuilding().GetType() == BuildingStats.TYPE_WALL)
        {
            finalPoint = hero.heroFinalDestination;
            finalPosition = WorldStats.MapToScreen(finalPoint.X, finalPoint.Y, 1);
        }

        // For a building target more than 50 screen units away, the landing spot is lowered by
        // width/√2 × 32. For example, width 3 gives a gap of about 2.12, so y drops by about 67.9
        // and z by 0.05.
        if (hero.GetHeroTarget() != null && hero.GetHeroTarget() is global::SOLNOZO.Model.Building)
        {
            Vector3 diff = finalPosition - startingPosition;
            if (diff.magnitude > 50)
            {
                int buildingWidth = ((SOLNOZO.Model.Building)hero.GetHeroTarget()).GetWidth();
                float gap = Mathf.Sqrt(0.5f * buildingWidth * buildingWidth);
                diff = new Vector3(0, gap * 32, 0.05f);
                finalPosition = finalPosition - diff;
            }
        }

        SOLNOZO.Model.Point startingMapPos = hero.troop.GetMapPosition();
        Vector3 startingScreenPos = hero.troop.GetScreenPosition();
        // Taken before any wait, so the effect centres on where the hero stood at activation, even
        // if the hero moves during the animation.
        Vector2 attackMapPos = WorldStats.ScreenToMapVector(startingScreenPos);

        MonoBehaviorExt.StartSecureCoroutine(this, AnimateClock(finalPosition), null);

        // All circles start now; AnimateCircle staggers them by 0.5 s per index.
        for (int i = 0; i < m_circles.Length; i++)
        {
            MonoBehaviorExt.StartSecureCoroutine(this, AnimateCircle(startingScreenPos, i), null);
        }

        // Waits 1000 + 500 + 250 ms of fixed frames before the beam.
        for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_1000MS + WorldStats.FRAME_NUMBER_FOR_500MS + WorldStats.FRAME_NUMBER_FOR_250MS; i++)
        {
            yield return new WaitForFixedUpdate();
        }


        // The hero may die or the battle may end during the wait, so the check is repeated after
        // every pause.
        if (!AssertHeroAlive(hero))
        {
            yield break;
        }
        MonoBehaviorExt.StartSecureCoroutine(this, AnimateBeam(startingScreenPos), null);
        MonoBehaviorExt.StartSecureCoroutine(this, AnimateLightning(finalPosition), null);


        for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_250MS; i++)
        {
            yield return new WaitForFixedUpdate();
        }

        if (!AssertHeroAlive(hero))
        {
            yield break;
        }
        
        // Read once, so every affected troop's effect starts on the same frame.
        int currentFrame = GameManager.GetBattleContext().frameNumber;

        GameManager.GetBattleContext().DetermineTarget(Mathf.RoundToInt(effectRange * 2), new Point(Mathf.RoundToInt(attackMapPos.x), Mathf.RoundToInt(attackMapPos.y)), false,
        delegate(SOLNOZO.Model.Troop[][] troopsStack, int[] troppStackLengths, int troopStackCount)
        {
            for (int stackIndex = 0; stackIndex < troopStackCount; ++stackIndex)
            {
                // The reported counts can exceed the array sizes; these guards skip the extra
                // indexes instead of throwing.
                if (stackIndex < troopsStack.Length)
                {
                    SOLNOZO.Model.Troop[] troopsInStack = troopsStack[stackIndex];
                    for (int troopIndex = 0; troopIndex < troppStackLengths[stackIndex]; ++troopIndex)
                    {
                        if (troopIndex < troopsInStack.Length)
                        {
                            SOLNOZO.Model.Troop troop = troopsInStack[troopIndex];
                            // The oval is measured in screen space around the starting position
                            // with the same doubled range, so DetermineTarget's map query only
                            // narrows the candidates.
                            if (troop != null && troop.hp > 0 && WorldStats.IsInScreenOval(startingScreenPos, effectRange * 2, troop.GetScreenPosition()))
                            {
                                // Only troops matched by ID in releasedTroops are moved; other
                                // troops in the oval are left alone.
                                TroopAttackBehaviour releasedTrrop = mapManager.releasedTroops.Find(delegate(TroopAttackBehaviour o) { return o.troop.ID == troop.ID; });
                                if (releasedTrrop != null)
                                {
                                    float randomX = (float)troop.GetNextRandom(Troop.RandType.General);
                                    float randomY = (float)troop.GetNextRandom(Troop.RandType.General);
                                    // The offsets are drawn from each troop's own random sequence.
                                    // If the values lie in 0..1, x falls in −25..25 and y in
                                    // −20..20; for example, 0.5 and 0.5 give no offset.
                                    Vector3 offset = new Vector3(randomX * 50f - 25f, randomY * 40f - 20f, 0);
                                    releasedTrrop.troop.screenPosition = finalPosition + offset;
                                    // The map position is recomputed from the new screen position
                                    // so the two agree, and smoothing gets that same position as
                                    // both arguments.
                                    releasedTrrop.troop.UpdateMapPosition(releasedTrrop.troop.screenPosition);
                                    releasedTrrop.SmoothePosition(releasedTrrop.troop.screenPosition, releasedTrrop.troop.screenPosition);
                                    releasedTrrop.HardResetTarget();
                                    // The freeze lasts freezeDuration frames, counted from
                                    // currentFrame.
                                    releasedTrrop.troop.Effects.Activate(TroopEffectType.ChronoTriggered, currentFrame, (float)freezeDuration);
                                }
                            }
                        }
                    }
                }
            }
            return false;
        });

        m_aura.transform.localPosition = heroTroop.screenPosition;
        yield return null;
    }

    public void ShowRange(bool show, TroopAttackBehaviour hero = null)
    {
        // Showing with a hero starts the follow loop only if it is not already running. Hiding, or
        // passing no hero, clears the flag, and the loop then exits on its next frame.
        if (show && hero != null && !isAuraActive)
        {
            MonoBehaviorExt.StartSecureCoroutine(this, AnimateMovement(hero), null);
        }
        else if (!show || hero == null)
        {
            isAuraActive = false;
        }
        
    }

    private void AnimateDisappearing(Vector3 screenPosition)
    {
        for (int i = 0; i < m_circles.Length; i++)
        {
            MonoBehaviorExt.StartSecureCoroutine(this, AnimateCircle(screenPosition, i), null);
        }
        
    }

    private IEnumerator AnimateCircle(Vector3 screenPosition, int index)
    {
        // Staggers the circles by index. For example, index 2 waits about 1 s of frame time.
        for (float currentTime = 0; currentTime < index * 0.5f; currentTime += Time.deltaTime)
        {
            yield return new WaitForEndOfFrame();
        }

        SoundManager.Instance.PlaySound(155);

        Color color = new Color(1, 1, 1, 0);
        circlesSprites[index].SetColor(color);
        m_circles[index].transform.localPosition = screenPosition + new Vector3(0, 0, 0.6f);
        m_circles[index].transform.localScale = circleStartScale;
        m_circles[index].SetActive(true);

        for (float currentTime = 0; currentTime < circleStartDuration; currentTime += Time.deltaTime)
        {
            m_circles[index].transform.localScale = Vector3.Lerp(circleStartScale, circleEndScale, currentTime / circleStartDuration);
            color.a = circleMaxAlpha * currentTime / circleStartDuration;
            circlesSprites[index].SetColor(color);
            yield return new WaitForEndOfFrame();
        }

        for (float currentTime = 0; currentTime < circleEndDuration; currentTime += Time.deltaTime)
        {
            // The shrink eases quadratically. At 0.4 s of 0.8 the factor is 0.25, so the scale is
            // 1.35. The alpha stays where the fade-in left it.
            m_circles[index].transform.localScale = Vector3.Lerp(circleEndScale, Vector3.zero, currentTime * currentTime / (circleEndDuration * circleEndDuration));
            yield return new WaitForEndOfFrame();
        }

        m_circles[index].SetActive(false);
        yield return null;
    }

    private IEnumerator AnimateBeam(Vector3 screenPosition)
    {
        SoundManager.Instance.PlaySound(139);

        Color color = new Color(1, 1, 1, 1);
        lightSprite.SetColor(color);
        m_light.transform.localPosition = screenPosition + new Vector3(0, 0, -1);
        m_light.transform.localScale = Vector3.one;
        m_light.SetActive(true);

        for (float currentTime = 0; currentTime < lightDuration; currentTime += Time.deltaTime)
        {
            m_light.transform.localScale = Vector3.Lerp(Vector3.one, lightScale, currentTime / lightDuration);
            // The alpha falls quadratically; at 0.5 s it is 0.75.
            color.a = 1 - currentTime * currentTime / (lightDuration * lightDuration);
            lightSprite.SetColor(color);
            yield return new WaitForEndOfFrame();
        }

        m_light.SetActive(false);
        yield return null;
    }

    private IEnumerator AnimateLightning(Vector3 screenPosition)
    {
        Color color = new Color(1, 1, 1, 0);
        lightning.SetColor(color);
        lightning.transform.localPosition = screenPosition + new Vector3(0, 0, -1);
        lightning.transform.localScale = lightningStartScale;
        lightning.gameObject.SetActive(true);

        for (float currentTime = 0; currentTime < lightningDuration; currentTime += Time.deltaTime)
        {
            // The first phase grows the lightning to full size and fades it in. The second phase
            // squashes it to the end scale and fades it out.
            lightning.transform.localScale = Vector3.Lerp(lightningStartScale, Vector3.one, currentTime / lightningDuration);
            color.a = currentTime / lightningDuration;
            lightning.SetColor(color);
            yield return new WaitForEndOfFrame();
        }

        for (float currentTime = 0; currentTime < lightningDuration; currentTime += Time.deltaTime)
        {
            lightning.transform.localScale = Vector3.Lerp(Vector3.one, lightningEndScale, currentTime / lightningDuration);
            color.a = 1 - currentTime / lightningDuration;
            lightning.SetColor(color);
            yield return new WaitForEndOfFrame();
        }

        lightning.gameObject.SetActive(false);
        yield return null;
    }


    /// <summary>
    /// The clock fades in for 0.5 s, holds for 0.75 s, then grows from 2 to 4 while fading out over
    /// 1 s. That is 2.25 s in total, so it outlasts the 2 s until troops are moved.
    /// </summary>
    private IEnumerator AnimateClock(Vector3 screenPosition)
    {
        Color color = new Color(1, 1, 1, 0);
        
        for (int i = 0; i < clockHandsSprites.Length; i++)
        {
            clockHandsSprites[i].SetColor(color);
        }
        
        m_clockHands.transform.localPosition = screenPosition + new Vector3(0, 0, -1);
        m_clockHands.transform.localScale = arrowsStartScale;
        m_clockHands.SetActive(true);

        for (float currentTime = 0; currentTime < arrowsStartDuration; currentTime += Time.deltaTime)
        {
            for (int i = 0; i < clockHandsSprites.Length; i++)
            {
                // For example, hand 2 peaks at 0.4, so at 0.25 s into the fade-in its alpha is
                // 0.2.
                color.a = arrowsMaxAlpha[i] * currentTime / arrowsStartDuration;
                clockHandsSprites[i].SetColor(color);
            }
            yield return new WaitForEndOfFrame();
        }

        for (float currentTime = 0; currentTime < 0.75f; currentTime += Time.deltaTime)
        {
            yield return new WaitForEndOfFrame();
        }

        for (float currentTime = 0; currentTime < arrowsEndDuration; currentTime += Time.deltaTime)
        {
            m_clockHands.transform.localScale = Vector3.Lerp(arrowsStartScale, arrowsEndScale, currentTime / arrowsEndDuration);
            for (int i = 0; i < clockHandsSprites.Length; i++)
            {
                color.a = arrowsMaxAlpha[i] * (1 - currentTime / arrowsEndDuration);
                clockHandsSprites[i].SetColor(color);
            }
            yield return new WaitForEndOfFrame();
        }

        m_clockHands.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// Set only by AnimateMovement and cleared by ShowRange or by the loop's exit; it keeps a
    /// second follow loop from starting.
    /// </summary>
    bool isAuraActive = false;
    private IEnumerator AnimateMovement(TroopAttackBehaviour hero)
    {
        if (!AssertHeroAlive(hero))
        {
            yield break;
        }

        isAuraActive = true;

        m_aura.transform.localPosition = hero.transform.localPosition;
        m_aura.transform.localScale = new Vector3(2.2f, 2.2f, 1);
        m_aura.gameObject.SetActive(true);

        // The aura tracks the hero every frame until ShowRange clears the flag, the hero dies or
        // the battle finishes. Clearing the flag afterwards lets a later ShowRange start the loop
        // again.
        while (isAuraActive && AssertHeroAlive(hero) && !GameManager.GetBattleContext().isBattleFinished())
        {
            m_aura.transform.localPosition = hero.transform.localPosition;
            yield return null;
        }

        m_aura.gameObject.SetActive(false);
        isAuraActive = false;

        yield return null;
    }

}
