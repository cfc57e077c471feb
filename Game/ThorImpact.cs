/*
 * Plays a pooled strike impact built from three sprites: a zone that expands and fades, a pile
 * that pops up then spreads out and fades, and an afterglow that grows while fading in and out.
 * AnimateImpact starts all three together and waits only on the afterglow, which finishes last.
 * When it finishes, the object goes back to the resource manager's pool or is destroyed. Every
 * progress counter advances by Time.deltaTime*speed, so speed scales the whole sequence. Restart
 * resets the sprite colours and replays the sequence for an object reused from the pool.
 */
using UnityEngine;
using System.Collections;

public class ThorImpact : Poolable
{
    public PackedSprite afterglow;
    public PackedSprite pile;
    public PackedSprite zone;
    public float speed = 2.5f;

    private Transform afterglowTransform;
    private Transform pileTransform;
    private Transform zoneTransform;

    /// <summary>
    /// Caches the transforms once. All three sprite fields must be assigned, or this throws.
    /// </summary>
    void Awake()
    {
        afterglowTransform = afterglow.transform;
        pileTransform = pile.transform;
        zoneTransform = zone.transform;
    }

    void Start()
    {
        this.StartSecureCoroutine(AnimateImpact());
    }

    public void Restart()
    {
        afterglow.Color = pile.Color = zone.Color = Color.white;
        this.StartSecureCoroutine(AnimateImpact());
    }

    IEnumerator AnimateImpact()
    {
        this.StartSecureCoroutine(AnimateZone());
        this.StartSecureCoroutine(AnimatePile());
        // In speed units, the afterglow ends at 0.6+1.2 = 1.8, the pile at 0.4+0.4+0.6 = 1.4 and
        // the zone at 1.0. Waiting on the afterglow therefore covers all three. At speed 2.5 this
        // takes about 0.72 s.
        yield return this.StartSecureCoroutine(AnimateAfterglow());

        if (IsPoolable())
        {
            GameManager.Instance.resourceManager.AddToObjectPool(name, gameObject, transform.parent);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    IEnumerator AnimateZone()
    {
        Vector3 currScale = Vector3.zero;
        Vector3 targetScale = new Vector3(2,2,1);
        Color currColor = Color.white;
        zone.Hide(false);
        for (float i = 0; i <= 1; i += Time.deltaTime * speed)
        {
            currScale = Vector3.Lerp(Vector3.zero,targetScale,i);
            zoneTransform.localScale = currScale;
            // Alpha stays at 1 for the first half, then follows a sine curve down to 0. For
            // example, at i=0.75 the alpha is sin(0.5*π/2) ≈ 0.71.
            currColor.a = (i>0.5f) ? Mathf.Sin((1-(i-0.5f)*2)*Mathf.PI*0.5f) : 1;
            zone.SetColor(currColor);
            yield return null;
        }
    }

    IEnumerator AnimatePile()
    {
        pile.Hide(true);
        yield return new WaitForSeconds(0.4f/speed);

        Vector3 startScale = new Vector3(0.6f,0.2f,1);
        Vector3 currScale = startScale;
        Vector3 targetScale = new Vector3(0.8f,1,1);
        Color currColor = new Color(1,1,1,0);
        pile.Hide(false);

        for (float i = 0; i <= 0.4f; i += Time.deltaTime * speed)
        {
            // The factors 2.5 and 1.67 stretch the 0–0.4 and 0–0.6 ranges to roughly 0–1, so each
            // phase spans its full lerp.
            currScale = Vector3.Lerp(startScale,targetScale,i*2.5f);
            currColor.a = i*2.5f;
            pileTransform.localScale = currScale;
            pile.SetColor(currColor);
            yield return null;
        }

        startScale = targetScale;
        targetScale = new Vector3(2,1.2f,1);
        for (float i = 0; i <= 0.6f; i += Time.deltaTime * speed)
        {
            currScale = Vector3.Lerp(startScale,targetScale,i*1.67f);
            currColor.a = 1-i*1.67f;
            pileTransform.localScale = currScale;
            pile.SetColor(currColor);
            yield return null;
        }
    }

    IEnumerator AnimateAfterglow()
    {
        Color currColor = Color.white;
        afterglow.Hide(true);
        yield return new WaitForSeconds(0.6f/speed);
        afterglow.Hide(false);

        Vector3 startScale = new Vector3(0.4f,0.4f,1);
        Vector3 currScale = startScale;
        Vector3 targetScale = new Vector3(2,2,1);

        for (float i = 0; i <= 1.2f; i += Time.deltaTime * speed)
        {
            // The afterglow fades in over the first 0.4 and fades out over the remaining 0.8. The
            // scale factor 0.83 brings the lerp to about 1 at i=1.2.
            currColor.a = (i <= 0.4f) ? Mathf.Lerp(0,1,i*2.5f) : Mathf.Lerp(1,0,(i-0.4f)*1.25f);
            afterglow.SetColor(currColor);
            currScale = Vector3.Lerp(startScale,targetScale,i*0.83f);
            afterglowTransform.localScale = currScale;
            yield return null;
        }
    }
}
