/*
 * Plays a shockwave on child sprites found under a child named "Waves": three rings (Wave0 to
 * Wave2) and one air bubble (WaveAir). AnimateShockwaveWaves activates all four at zero scale and
 * starts one coroutine for each. Each coroutine waits its delay, grows its sprite toward a size
 * derived from range, then fades out over the last quarter and deactivates the object. The
 * coroutines run through StartSecureCoroutine, so an exception inside one is logged and ends only
 * that coroutine.
 */
using UnityEngine;
using System.Collections;
public class ShockwaveWave : MonoBehaviour
{
    public void AnimateShockwaveWaves(float duration, int range)
    {
        // Each ring lasts 60% of the total and they start 20% apart, so with duration 1 the rings
        // run 0–0.6, 0.2–0.8 and 0.4–1.0 s, and the last one ends with the bubble.
        float durationFirstBubble = duration*0.6f;
        float delayThirdBubble = duration*0.2f;

        if (transform == null) {
            return;
        }
        Transform waves = transform.Find("Waves");
        if (waves == null) {
            return;
        }
        Transform wave0 = waves.Find("Wave0");
        Transform wave1 = waves.Find("Wave1");
        Transform wave2 = waves.Find("Wave2");
        Transform waveAir = waves.Find("WaveAir");
        // Any missing child aborts before anything is activated, so a partial set of rings is
        // never shown.
        if (wave0 == null || wave1 == null || wave2 == null || waveAir == null ||
            wave0.gameObject == null || wave1.gameObject == null || wave2.gameObject == null || waveAir.gameObject == null)
        {
            return;
        }
        GameObject wave0Obj = wave0.gameObject;
        GameObject wave1Obj = wave1.gameObject;
        GameObject wave2Obj = wave2.gameObject;
        GameObject waveAirObj = waveAir.gameObject;
        wave0Obj.SetActive(true);
        wave1Obj.SetActive(true);
        wave2Obj.SetActive(true);
        waveAirObj.SetActive(true);

        // Rings that are still waiting on their delay stay active but invisible at zero scale.
        wave0.localScale = new Vector3(0, 0, 1);
        wave1.localScale = new Vector3(0, 0, 1);
        wave2.localScale = new Vector3(0, 0, 1);
        waveAir.localScale = new Vector3(0, 0, 1);
     
        this.StartSecureCoroutine(AnimateShockwaveBubble(waveAirObj, duration, 0, range));
        this.StartSecureCoroutine(AnimateShockwaveWave(wave0Obj, durationFirstBubble, 0, range));
        this.StartSecureCoroutine(AnimateShockwaveWave(wave1Obj, durationFirstBubble, delayThirdBubble, range));
        this.StartSecureCoroutine(AnimateShockwaveWave(wave2Obj, durationFirstBubble, delayThirdBubble+delayThirdBubble, range));
    }

    IEnumerator AnimateShockwaveWave(GameObject wave, float duration, float delay, int range)
    {        
        if(delay>0)
        {
            yield return new WaitForSeconds(delay);
        }

        Vector3 scl = Vector3.one;
        PackedSprite spr = wave.GetComponent<PackedSprite>();
        if(spr!=null)
        {
            // The target scale turns range into a width and height relative to the sprite. For
            // example, range 3 and width 99 gives 3*33/99*2.4 = 2.4. Height uses 23 instead of 33,
            // and a zero sprite dimension falls back to scale 1.
            float totalToDiameterSize = 2.4f;
            scl = new Vector3(spr.width>0 ? range*33/spr.width*totalToDiameterSize : 1,spr.height>0 ? range*23/spr.height*totalToDiameterSize : 1,1);
        }
        this.StartSecureCoroutine(AnimationManager.FadeIn(wave, 0, 1));
        this.StartSecureCoroutine(AnimationManager.SetToScale(wave,duration,scl));
        // The fade starts at 75% while the ring is still scaling. Yielding on the fade keeps
        // SetActive(false) from running until the ring is fully transparent.
        yield return new WaitForSeconds(duration*0.75f);            
        yield return this.StartSecureCoroutine(AnimationManager.Fade(wave, duration*0.25f));
        
        wave.SetActive(false);
        yield break;
    }

    IEnumerator AnimateShockwaveBubble(GameObject wave, float duration, float delay, int range)
    {       
        if(delay>0)
        {
            yield return new WaitForSeconds(delay);
        }
        Vector3 scl = Vector3.one;
        PackedSprite spr = wave.GetComponent<PackedSprite>();
        if(spr!=null)
        {
            float totalToDiameterSize = 1.95f;
            float adjustmentY = 1.1f;
            // The bubble uses a smaller diameter factor than the rings, and its height is
            // stretched by an extra 10%.
            scl = new Vector3(spr.width>0 ? range*33/spr.width*totalToDiameterSize : 1,spr.height>0 ? range*23/spr.height*totalToDiameterSize*adjustmentY : 1,1);
        }
        this.StartSecureCoroutine(AnimationManager.FadeIn(wave, 0, 1));
        // Unlike the rings, the bubble reaches full size at 75% and holds it while it fades.
        this.StartSecureCoroutine(AnimationManager.SetToScale(wave,duration*0.75f,scl));
        yield return new WaitForSeconds(duration*0.75f);            
        yield return this.StartSecureCoroutine(AnimationManager.Fade(wave, duration*0.25f));
        
        wave.SetActive(false);
        yield break;
    }

}
