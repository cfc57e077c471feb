/*
 * Shows a floating text marker for random-ability triggers and XP gains. ShowAbility or ShowXp
 * sets the text and colour. Appear then starts a rise, grow and fade-in, which Update drives frame
 * by frame before shrinking and fading the marker out. Berserk and Roar are lasting effects: they
 * stay up and pulse until cancelled. A transient marker shown over a lasting one stashes the
 * lasting text and colour, and these are restored after the transient one hides.
 */
using SOLNOZO.Model;
using UnityEngine;

public class AbilityMarker : MonoBehaviour
{
    /// <summary>
    /// Appear uses the regular values for ability markers and the extended ones for XP markers.
    /// </summary>
    public float regularYDelta;
    public float extendedYDelta;
    public float regularScaleDelta;
    public float extendedScaleDelta;
    public float regularMoveTime;
    public float extendedMoveTime;
    public float regularFadeTime;
    public float extendedFadeTime;

    private float moveTime;
    private float fadeTime;
    private Vector3 maxPos;
    private Vector3 minPos;

    private Vector3 minScale;
    private Vector3 maxScale;

    private Transform cachedTransform;
    private SpriteText textSprite;
    private bool appearing = false;
    private bool hiding = false;
    private float currTime = 0.0f;
    private Color currColor;

    /// <summary>
    /// lastingText is non-null only while a lasting marker is stashed behind a transient one, and
    /// RestoreLastingEffect uses it as its flag.
    /// </summary>
    private bool lastingEffect;
    private string lastingText;
    private Color lastingColor;
    private Troop.RandomAbility lastingAbility;
    /// <summary>
    /// The scale the hide shrink starts from: maxScale after a normal appear, or the mid-pulse
    /// scale when a lasting effect is cancelled.
    /// </summary>
    private Vector3 staringScale;

    // {ability_marker_evaded}
    // {ability_marker_critical}
    // {ability_marker_roar}
    // {ability_marker_berserk}
    // {ability_marker_bloodrage}
    private readonly string[] abilityTexts = new string[] { "{ability_marker_evaded}", "{ability_marker_critical}", "{ability_marker_roar}", "{ability_marker_berserk}", "{ability_marker_bloodrage}" };

    /// <summary>
    /// Entries 0 to 4 are indexed by (int)ability, like abilityTexts, so both arrays follow the
    /// enum order. Entry 5 is the XP colour used by ShowXp.
    /// </summary>
    public Color[] abilityColors = new Color[6];


	// Use this for initialization
	void Start ()
    {
        cachedTransform = transform;
        minPos = cachedTransform.localPosition;
        minScale = new Vector3(1.0f, 1.0f, 1.0f);
        currColor.a = 0.0f;
        textSprite = GetComponent<SpriteText>();
        textSprite.Color = currColor;
        gameObject.SetActive(false);
	}


    void Update()
    {
        if (appearing)
        {
            // If this frame would pass moveTime, the marker snaps to its exact end values rather
            // than interpolating. A lasting effect then stays up, and anything else switches to
            // hiding with the timer reset.
            if (currTime + Time.deltaTime > moveTime)
            {
                appearing = false;
                if (lastingEffect)
                {
                    hiding = false;
                }
                else
                {
                    hiding = true;
                }
                currTime = 0.0f;
                cachedTransform.localPosition = maxPos;
                cachedTransform.localScale = maxScale;
                currColor.a = 1.0f;
                staringScale = maxScale;
            }
            else
            {
                currTime += Time.deltaTime;
                cachedTransform.localPosition = Vector3.Lerp(minPos, maxPos, currTime / moveTime);
                cachedTransform.localScale = Vector3.Lerp(minScale, maxScale, currTime / moveTime);
                currColor.a = Mathf.Lerp(0.0f, 1.0f, currTime / moveTime);
            }
            textSprite.Color = currColor;
        }
        else if (hiding)
        {
            if (currTime + Time.deltaTime > moveTime)
            {
                hiding = false;
                currTime = 0.0f;
                cachedTransform.localPosition = minPos;
                cachedTransform.localScale = minScale;
                currColor.a = 0.0f;
                gameObject.SetActive(false);
                // This runs after deactivation, so a stashed lasting marker reactivates through
                // its own Appear.
                RestoreLastingEffect();
            }
            else
            {
                currTime += Time.deltaTime;
                cachedTransform.localPosition = Vector3.Lerp(maxPos, minPos, currTime / moveTime);
                cachedTransform.localScale = Vector3.Lerp(staringScale, minScale, currTime / moveTime);
                // Alpha runs over fadeTime while position and scale run over moveTime. Mathf.Lerp
                // clamps, so a fadeTime shorter than moveTime leaves the text transparent for the
                // rest of the descent.
                currColor.a = Mathf.Lerp(1.0f, 0.0f, currTime / fadeTime);
            }
            textSprite.Color = currColor;
        }
        else if (lastingEffect)
        {
            // currTime wraps in a one-second cycle. The scale shrinks from maxScale to 1 in the
            // first half and grows back in the second; at currTime 0.25 it is midway.
            if ((currTime += Time.deltaTime) > 1.0f)
            {
                currTime -= 1.0f;
            }
            if (currTime <= 0.5f)
            {
                cachedTransform.localScale = Vector3.Lerp(maxScale, minScale, currTime * 2.0f);
            }
            else
            {
                cachedTransform.localScale = Vector3.Lerp(minScale, maxScale, (currTime - 0.5f) * 2.0f);
            }
        }
    }


    private void Appear(bool extended)
    {
        // Unity's overloaded equality reports a destroyed component as null, so calls that arrive
        // after destruction return here.
        if (this == null)
            return;

        if(!gameObject.activeSelf)
            gameObject.SetActive(true);
        appearing = true;
        currTime = 0.0f;
        currColor.a = 0.0f;
        textSprite.Color = currColor;
        moveTime = extended ? extendedMoveTime : regularMoveTime;
        fadeTime = extended ? extendedFadeTime : regularFadeTime;
        maxPos = new Vector3(minPos.x, minPos.y + (extended ? extendedYDelta : regularYDelta), minPos.z);
        // Only x and y grow: a regularScaleDelta of 0.5 gives a peak scale of (1.5, 1.5, 1).
        maxScale = new Vector3(1.0f + (extended ? extendedScaleDelta : regularScaleDelta), 1.0f + (extended ? extendedScaleDelta : regularScaleDelta), 1.0f);
    }


    public void ShowAbility(Troop.RandomAbility ability)
    {
        if (IsLastingEffect(ability))
        {
            lastingEffect = true;
            lastingAbility = ability;
        }
        else
        {
            // A transient marker first stashes any running lasting effect so it can come back once
            // this one hides.
            SaveLastingEffect();
        }
        textSprite.Text = abilityTexts[(int)ability];
        currColor = abilityColors[(int)ability];
        Appear(false);
    }


    private bool IsLastingEffect(Troop.RandomAbility ability)
    {
        return ability == Troop.RandomAbility.Berserk || ability == Troop.RandomAbility.Roar;
    }


    public void ShowXp(int xpGained)
    {
        SaveLastingEffect();
        textSprite.Text = "+" + xpGained + " {xp}";
        currColor = abilityColors[5];
        Appear(true);
    }


    public void CancelAbility(Troop.RandomAbility ability)
    {
        // Only cancels when the given ability matches the lasting one recorded by ShowAbility.
        if (lastingAbility == ability)
        {
            CancelLastingEffect();
        }
    }


    public void CancelLastingEffect()
    {
        if (lastingEffect)
        {
            lastingEffect = false;
            // If the appear is still running, it is left to finish. With lastingEffect now false,
            // its completion switches to hiding on its own.
            hiding = !appearing;
            if (hiding)
            {
                currTime = 0.0f;
            }
            staringScale = cachedTransform.localScale;
        }
        else
        {
            // A lasting effect stashed behind a transient marker is dropped, so the restore after
            // hiding does nothing.
            lastingText = null;
        }
    }


    private void SaveLastingEffect()
    {
        if (lastingEffect)
        {
            lastingText = textSprite.Text;
            lastingColor = currColor;
            lastingEffect = false;
        }
    }


    private void RestoreLastingEffect()
    {
        if (lastingText != null)
        {
            textSprite.Text = lastingText;
            lastingText = null;
            currColor = lastingColor;
            lastingEffect = true;
            Appear(false);
        }
    }
}
