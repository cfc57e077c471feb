/*
 * Shows a crosshair, with an optional hero face, at the current target of a hero's attack
 * behaviour. SetHero subscribes OnHeroTargetChanged to the behaviour's target event. Each change
 * moves the marker and restarts a grow-in, after which Update pulses it and Hide shrinks it away.
 * isPositionTarget selects move positions or building targets, and mismatched events hide the
 * marker. If a DeathTouch special attack accepts the hero's target building, the marker is hidden
 * after a second.
 */
using UnityEngine;

public class HeroTargetBehaviour : MonoBehaviour
{
    public PackedSprite crosshairSprite;
    public PackedSprite faceSprite;
    public bool isPositionTarget = false;

    /// <summary>
    /// z stays 1 while x and y run between 0 and 1 for growing and shrinking.
    /// </summary>
    private Vector3 currScale = new Vector3(0.0f, 0.0f, 1.0f);

    private TroopAttackBehaviour heroBehaviour;
    private Vector3 targetPosition;

    private Transform cachedTransform;

    private bool appearing = false;
    private bool fading = false;
    private bool visible = false;

    private float timer = 0.0f;

    private bool selectedBuildingHaveSpecialEffect = false;
    private float timeToHideMarker = 0.0f;

	// Use this for initialization
	void Start ()
    {
        crosshairSprite.Hide(true);

        if (faceSprite != null)
        {
            faceSprite.Hide(true);
        }

        cachedTransform = transform;

        selectedBuildingHaveSpecialEffect = false;
	}

    void Update()
    {
        if (appearing)
        {
            // At 3.3 per second the grow-in takes about 0.3 seconds, and fading uses the same
            // rate.
            currScale.x += Time.deltaTime * 3.30f;
            if (currScale.x >= 1.0f)
            {
                 appearing = false;
                 visible = true;
            }

            currScale.y = currScale.x;

            cachedTransform.localScale = currScale;
        }
        else if (fading)
        {
            currScale.x -= Time.deltaTime * 3.30f;

            if (currScale.x <= 0.0f)
            {
                // The sprites are hidden only once the scale reaches 0.
                fading = false;
                crosshairSprite.Hide(true);
                if (faceSprite != null)
                {
                    faceSprite.Hide(true);
                }
            }

            currScale.y = currScale.x;

            cachedTransform.localScale = currScale;
        }
        else if (visible)
        {
            // Each two-second cycle holds two quick beats. The scale rises to 1.3 over 0 to 0.05
            // and 0.1 to 0.15, falls back over 0.05 to 0.1 and 0.15 to 0.2, then holds. Example:
            // timer 0.12 gives (0.12 - 0.1) * 20 = 0.4, a scale of 1.12.
            if (timer <= 0.05f || (timer <= 0.15f && timer > 0.1f))
            {
                currScale.x = currScale.y = Mathf.Lerp(1.0f, 1.3f, (timer > 0.1f ? (timer - 0.1f) : timer) * 20.0f);
                cachedTransform.localScale = currScale;
            }
            else if (timer <= 0.1f || (timer <= 0.2f && timer > 0.15f))
            {
                currScale.x = currScale.y = Mathf.Lerp(1.3f, 1.0f, (timer > 0.15f ? (timer - 0.15f) : (timer - 0.05f)) * 20.0f);
                cachedTransform.localScale = currScale;
            }
            if (timer > 2.0f)
            {
                timer = 0.0f;
            }
            else
            {
                timer += Time.deltaTime;
            }
        }
        if (selectedBuildingHaveSpecialEffect)
        {
            // Counts down the second set by CheckBuildingHaveSpecialEffect, then hides the
            // sprites.
            timeToHideMarker -= Time.deltaTime;
            if (timeToHideMarker <= 0.0f)
            {
                crosshairSprite.Hide(true);
                if (faceSprite != null)
                {
                    faceSprite.Hide(true);
                }
                timeToHideMarker = 1.0f;
                selectedBuildingHaveSpecialEffect = true;
            }
        }
    }

    public void SetHero(TroopAttackBehaviour heroAttackBehaviour, SOLNOZO.Model.Hero hero)
    {
        if (faceSprite != null)
        {
            faceSprite.SetFrame(0, (int)hero.GetHeroType());
        }

        heroBehaviour = heroAttackBehaviour;
        heroBehaviour.TargetChangedEvent += OnHeroTargetChanged;
        // A zero TargetPosition counts as no target. An existing target is applied at once as a
        // building target, not a move position.
        if (heroBehaviour.TargetPosition != Vector3.zero)
        {
            OnHeroTargetChanged(heroBehaviour.TargetPosition, false);
        }
    }

    public void OnHeroTargetChanged(Vector3 targetPosition, bool isMovePosition)
    {
        if (isMovePosition != isPositionTarget)
        {
            crosshairSprite.Hide(true);
            if (faceSprite != null)
            {
                faceSprite.Hide(true);
            }
            return;
        }

        crosshairSprite.Hide(false);
        if (faceSprite != null)
        {
            faceSprite.Hide(false);
        }

        // The marker is placed 2 units lower in z than the target.
        cachedTransform.localPosition = new Vector3(targetPosition.x, targetPosition.y, targetPosition.z - 2.0f);
        cachedTransform.localScale = currScale = new Vector3(0.0f, 0.0f, 1.0f);

        fading = false;
        appearing = true;
        visible = false;

        CheckBuildingHaveSpecialEffect();
    }

    public void Hide()
    {
        fading = true;
        appearing = false;
        visible = false;
    }

    public bool IsVisible()
    {
        // A marker still growing counts as visible; a fading one does not.
        return visible || appearing;
    }

    private void CheckBuildingHaveSpecialEffect()
    {
        AttackMapManager attackMapManager = ImportantGameObjectHolder.attackMapManager;
        if (attackMapManager != null && heroBehaviour != null && attackMapManager.specialAttackBehaviour != null)
        {
            if (attackMapManager.specialAttackBehaviour is DeathTouchBehaviour)
            {
                DeathTouchBehaviour deathTouchBehaviour = (DeathTouchBehaviour)attackMapManager.specialAttackBehaviour;
                // Only a DeathTouch special attack that accepts the hero's current target building
                // arms the one-second hide.
                if (deathTouchBehaviour.CheckBuildingToAttack(heroBehaviour.GetHeroTargetBuilding()))
                {
                    timeToHideMarker = 1.0f;
                    selectedBuildingHaveSpecialEffect = true;
                    return;
                }
            }
        }
        selectedBuildingHaveSpecialEffect = false;
    }

    void OnDestroy()
    {
        heroBehaviour = null;
    }
}
