/*
 * Plays a one-shot hero death sequence as a timed coroutine started from Start. It runs the death
 * animation, then a sphere flash, then rising rays that lift the hero sprite. A flickering crater
 * follows before everything is hidden.
 */
using System.Collections;
using UnityEngine;

public class HeroDeathEffect : MonoBehaviour
{
    public PackedSprite crater;
    public PackedSprite craterLightning;
    public PackedSprite rayLightning;
    public PackedSprite sphereLightning;
    public PackedSprite heroDeathAnim;


    void Start()
    {
        this.StartSecureCoroutine ( AnimateDeathEffect(), null );
    }


    IEnumerator AnimateDeathEffect()
    {
        rayLightning.Hide(true);
        crater.Hide(true);
        craterLightning.Hide(true);
        sphereLightning.Hide(true);
        heroDeathAnim.PlayAnim(0);

        // Wait a little

        yield return new WaitForSeconds(0.3f);
        sphereLightning.Hide(false);
        Color currColor = Color.white;

        // Do sphere lightning

        for (float i = 0.0f; i <= 0.25f; i += Time.deltaTime)
        {
            currColor.a = i * 4.0f;
            sphereLightning.SetColor(currColor);
            yield return null;
        }

        // Do rays lightning
        rayLightning.Hide(false);
        crater.Hide(false);
        Transform rayTransform = rayLightning.transform;
        Vector3 startingScale = rayTransform.localScale;
        Vector3 currScale = startingScale;
        Vector3 targetScale = new Vector3(startingScale.x, 100.0f, 1.0f);
        Vector3 heroPos = new Vector3(0.0f, 0.0f, 0.0f);
        Transform heroTransform = heroDeathAnim.transform;
        for (float i = 0.0f; i <= 0.75f; i += Time.deltaTime)
        {
            // 1.33 is about 1 / 0.75, so over 0.75 seconds the crater fades in and the rays
            // stretch to a y scale of 100. The hero sprite rises with the rays, 26 units per unit
            // of y scale.
            currColor.a = i * 1.33f;
            crater.SetColor(currColor);
            currScale = Vector3.Lerp(startingScale, targetScale, i * 1.33f);
            rayTransform.localScale = currScale;
            heroPos.y = 26.0f * currScale.y;
            heroTransform.localPosition = heroPos;
            yield return null;
        }


        // Do dissapear
        craterLightning.Hide(false);
        for (float i = 0.0f; i <= 0.25f; i += Time.deltaTime)
        {
            currColor.a = 1.0f - i * 4.0f;
            sphereLightning.SetColor(currColor);
            rayLightning.SetColor(currColor);
            yield return null;
        }
        sphereLightning.Hide(true);
        rayLightning.Hide(true);
        for (int j = 0; j < 2; j++)
        {
            for (float i = 0.0f; i <= 0.5f; i += Time.deltaTime)
            {
                // Perlin noise sampled along a diagonal gives an irregular alpha flicker. There
                // are two half-second bursts, each followed by half a second dark.
                currColor.a = Mathf.PerlinNoise(i * 20.0f, i * 20.0f);
                craterLightning.SetColor(currColor);
                yield return null;
            }
            currColor.a = 0.0f;
            craterLightning.SetColor(currColor);
            yield return new WaitForSeconds(.5f);
        }
        craterLightning.Hide(true);
        heroDeathAnim.Hide(true);
    }
}
