/*
 * Easing curves plus coroutines that animate transform values and sprite alpha over time. The
 * curves map normalised time t in 0..1 to a blend weight. Each coroutine reads its start value and
 * adds Time.deltaTime times Speed to its elapsed time every frame. It blends start and destination
 * by elapsed/time, optionally through a curve, and assigns the target exactly at the end. The
 * shared Speed field scales all of them at once.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Maps normalised time to the weight given to the destination: 0 means the start value and 1 the
/// destination.
/// </summary>
public delegate float FCurveDelegate ( float t );

public static class AnimationManager
{
    /// <summary>
    /// Multiplies each frame's delta in every coroutine here; 0.5 makes a one-second animation take
    /// two seconds.
    /// </summary>
    public static float Speed = 1f; // slow motion

    #region F curves
    /**
     * Fast at the beginning, slowing as time passes
     */
    public static float Sqrt2(float t)
    {
        // This is the fourth root: Sqrt2(0.0625) is 0.5, so half the distance is covered in the
        // first sixteenth of the time.
        return Mathf.Sqrt(Mathf.Sqrt(t));
    }

    public static float InvSqrt2(float t)
    {
        // Each Inv curve mirrors its base as f(1 - t), so the rising curves run from 1 down to 0.
        // As a blend weight, an Inv curve moves from the destination back toward the start until
        // the final assignment.
        return Sqrt2(1 - t);
    }
    
    public static float Sqrt4(float t)
    {
        return Sqrt2(Sqrt2(t));
    }
    
    public static float InvSqrt4(float t)
    {
        return Sqrt4(1 - t);
    }

    /**
     * Slow at the beginning, faster as time passes
     */
    public static float Pow2(float t)
    {
        return t * t;
    }

    public static float InvPow2(float t)
    {
        return Pow2(1 - t);
    }

    public static float Pow3(float t)
    {
        return t * t * t;
    }

    public static float InvPow3(float t)
    {
        return Pow3(1 - t);
    }

    public static float Pow4(float t)
    {
        return t * t * t * t;
    }

    public static float InvPow4(float t)
    {
        return Pow4(1 - t);
    }

    /**
     * Cosine and Sine based
     */
    public static float Sin(float t)
    {
        // The value is 0 at both ends and 1 at t = 0.5, so a blend reaches the destination midway
        // and returns toward the start before the final assignment. InvSin gives the same values.
        return Mathf.Sin(t * Mathf.PI);
    }

    public static float InvSin(float t)
    {
        return Sin(1 - t);
    }
    
    public static float Cos(float t)
    {
        // Runs from 1 at t = 0 to -1 at t = 1. As a blend weight it starts at the destination and
        // ends past the start on the far side, before the final assignment.
        return Mathf.Cos(t * Mathf.PI);
    }
    
    public static float InvCos(float t)
    {
        return Cos(1 - t);
    }
    #endregion

    public static IEnumerator MoveToPosition ( GameObject mover,
                                               float time,
                                               Vector3 destination )
    {
        Transform moverT = mover.transform;

        float elapsedTime = 0.0f;
        Vector3 position = moverT.localPosition;

        while( elapsedTime < time ) {
            yield return null;
            elapsedTime += Time.deltaTime * Speed;
            moverT.localPosition = ( elapsedTime / time ) * destination + ( 1.0f - elapsedTime / time ) * position;
        }

        // The destination is set exactly, however far the last frame ran past time.
        moverT.localPosition = destination;
    }

    public static IEnumerator MoveToPosition ( GameObject mover,float time, Vector3 destination, FCurveDelegate fcurve )
    {
        float elapsedTime = 0.0f;
        Vector3 position = mover.transform.localPosition;

        while( elapsedTime < time ) {
            yield return null;
            elapsedTime += Time.deltaTime * Speed;
            // The two weights always sum to 1, so any curve value is a blend between start and
            // destination. Values outside 0..1 extrapolate.
            mover.transform.localPosition = fcurve( elapsedTime / time ) * destination + ( 1.0f - fcurve( elapsedTime / time ) ) * position;
        }

        mover.transform.localPosition = destination;
    }

    public static IEnumerator SetToScale ( GameObject mover, float time, Vector3 destination )
    {
        float elapsedTime = 0.0f;
        Vector3 position = mover.transform.localScale;

        while( elapsedTime < time ) {
            yield return null;
            elapsedTime += Time.deltaTime * Speed;
            mover.transform.localScale = ( elapsedTime / time ) * destination + ( 1.0f - elapsedTime / time ) * position;
        }

        mover.transform.localScale = destination;
    }

    public static IEnumerator SetToScale ( GameObject mover, float time, Vector3 destination, FCurveDelegate fcurve )
    {
        float elapsedTime = 0.0f;
        Vector3 position = mover.transform.localScale;

        while( elapsedTime < time ) {
            yield return null;
            elapsedTime += Time.deltaTime * Speed;
            mover.transform.localScale = fcurve( elapsedTime / time ) * destination + ( 1.0f - fcurve( elapsedTime / time ) ) * position;
        }

        mover.transform.localScale = destination;
    }

    public static IEnumerator SetToRotation ( GameObject mover, float time, Vector3 destination )
    {
        float elapsedTime = 0.0f;
        Vector3 position = mover.transform.localEulerAngles;
        Vector3 offset = Vector3.zero;

        // Only z is wrapped. When the angles are more than 180 degrees apart, both are shifted by
        // 180 and the shift is added back, so the turn takes the short way. Example: 350 to 10
        // becomes 170 to 190 plus 180.
        if ( position.z - destination.z > 180.0f || position.z - destination.z < -180.0f )
        {
            position.z = ( position.z + 180.0f ) % 360.0f;
            destination.z = ( destination.z + 180.0f ) % 360.0f;
            offset.z = 180.0f;
        }

        while( elapsedTime < time ) {
            yield return null;
            elapsedTime += Time.deltaTime * Speed;
            mover.transform.localEulerAngles = ( elapsedTime / time ) * destination + ( 1.0f - elapsedTime / time ) * position + offset;
        }

        mover.transform.localEulerAngles = destination + offset;
    }

    public static IEnumerator SetToRotation(GameObject mover, float time, Vector3 destination, FCurveDelegate fcurve)
    {
        float elapsedTime = 0.0f;
        Vector3 position = mover.transform.localEulerAngles;
        Vector3 offset = Vector3.zero;

        if ( position.z - destination.z > 180.0f || position.z - destination.z < -180.0f )
        {
            position.z = ( position.z + 180.0f ) % 360.0f;
            destination.z = ( destination.z + 180.0f ) % 360.0f;
            offset.z = 180.0f;
        }

        while( elapsedTime < time ) {
            yield return null;
            elapsedTime += Time.deltaTime * Speed;
            mover.transform.localEulerAngles = fcurve( elapsedTime / time ) * destination + ( 1.0f - fcurve( elapsedTime / time ) ) * position + offset;
        }

        mover.transform.localEulerAngles = destination + offset;
    }

    public static IEnumerator Fade ( GameObject fader, float time )
    {
        // Needs a PackedSprite on the object; only alpha changes, and the colour channels keep
        // their current values.
        PackedSprite faderT = fader.GetComponent<PackedSprite>();
        Color currColor = faderT.Color;
        float startingAlpha = currColor.a;

        // Unlike the movement coroutines, fades set the first value before yielding. Mathf.Lerp
        // clamps, so alpha never drops below 0, and it is set to exactly 0 after the loop.
        for( float i = 0.0f; i <= time; i += Time.deltaTime * Speed ) {
            currColor.a = Mathf.Lerp( startingAlpha, 0.0f, i / time );
            faderT.SetColor( currColor );
            yield return null;
        }

        currColor.a = 0.0f;
        faderT.SetColor( currColor );
    }

    public static IEnumerator FadeText(SpriteText fader, float time)
    {
        Color currColor = fader.Color;
        float startingAlpha = currColor.a;

        for( float i = 0.0f; i <= time; i += Time.deltaTime * Speed ) {
            currColor.a = Mathf.Lerp( startingAlpha, 0.0f, i / time );
            fader.SetColor( currColor );
            yield return null;
        }

        currColor.a = 0.0f;
        fader.SetColor( currColor );
    }

    public static IEnumerator FadeIn ( GameObject fader, float time, float alpha )
    {
        PackedSprite faderT = fader.GetComponent<PackedSprite>();
        Color currColor = faderT.Color;
        float startingAlpha = currColor.a;

        for( float i = 0.0f; i <= time; i += Time.deltaTime * Speed ) {
            currColor.a = Mathf.Lerp( startingAlpha, alpha, i / time );
            faderT.SetColor( currColor );
            yield return null;
        }

        currColor.a = alpha;
        faderT.SetColor( currColor );
    }

    /// <summary>
    /// Starts from the given startingAlpha rather than the sprite's current alpha.
    /// </summary>
    public static IEnumerator FadeIn(PackedSprite fader, float time, float startingAlpha, float targetAlpha)
    {
        Color currColor = fader.Color;

        for( float i = 0.0f; i <= time; i += Time.deltaTime * Speed ) {
            currColor.a = Mathf.Lerp( startingAlpha, targetAlpha, i / time );
            fader.SetColor( currColor );
            yield return null;
        }

        currColor.a = targetAlpha;
        fader.SetColor(currColor);
    }

    public static IEnumerator Wait(float time)
    {
        // Counts time scaled by Speed, so changing Speed stretches waits just like the animations.
        for( float elapsedTime = 0.0f; elapsedTime < time; elapsedTime += Time.deltaTime * Speed)
            yield return null;
    }

    public static IEnumerator Pulse ( GameObject pulser )
    {
        UIPanel animationPanel = pulser.GetComponent<UIPanel>();

        // Re-triggers the panel's BringIn whenever it is not already transitioning, so the panel
        // animation repeats while pulser exists. Unity's null check ends the loop once the object
        // is destroyed.
        if(!animationPanel.IsTransitioning)
            animationPanel.BringIn();

        while( pulser != null )
        {
            yield return null;
            if( !animationPanel.IsTransitioning )
                animationPanel.BringIn();
        }

    }
}
