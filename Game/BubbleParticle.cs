/*
 * A smoke particle that moves normally for most of its life, then switches to frame 1 once life
 * passes the blinkTime fraction of its lifetime, and fades out while growing. With blinkTime 0.75,
 * blinkFactor climbs from 0 to 1 over the last quarter of the life. Alpha goes from 1 to 0 over
 * that time. With scaleFactor 1, the size multiplier (0.6+b)² goes from 0.36 to 2.56.
 */
using UnityEngine;

public class BubbleParticle : SmokeParticle
{
    public float blinkTime = 0.75f;
    public float scaleFactor = 1;
    private float size;

    void Start()
    {
        if (sprite != null)
        {
            // Resets to frame 0, because a particle reused from the pool can be left on the blink
            // frame.
            sprite.SetFrame(0, 0);   
        }
        base.Start();
    }

    public override void Restart(SmokeParticle originalPrefab) 
    {
        base.Restart(originalPrefab);
        if (sprite != null)
        {
            sprite.SetFrame(0, 0);   
        }        
    }

    void Update()
    {
        InternalUpdate();
        float liveTime = life_FixedToSeconds * maxLife;
        if(sprite!=null && liveTime*blinkTime<life)
        {
            if(sprite.GetCurAnim().GetCurPosition()!=1)
            {
                sprite.SetFrame(0, 1);
            }

            float blinkingTime = liveTime*blinkTime;
            float blinkFactor = (life-blinkingTime)/(liveTime-blinkingTime);
           
            cachedColor.a = 1-blinkFactor;
            sprite.Color = cachedColor;

            float tmpSinus = Mathf.Pow(0.6f+scaleFactor*blinkFactor,2);
            cachedTransform.localScale = scaleInitialSize*new Vector3(tmpSinus,tmpSinus,1);
        }
        else
        {
            // The pending offset in cachedPosition is applied only outside the blink phase and
            // then zeroed, so each offset is applied once.
            cachedTransform.localPosition += cachedPosition;
            cachedPosition.Set(0,0,0);
        }
    }
}
