/*
 * Plays a hole effect. It runs one of two even-indexed animations, waits m_waitTime seconds, then
 * runs one of two odd-indexed animations, and finally returns the object to the pool or destroys
 * it. Restart looks up the sprite itself in case Start has not run yet on a pooled object.
 */
using UnityEngine;
using System.Collections;

public class HoleDig : Poolable
{
    private PackedSprite m_holeSprite;
    [SerializeField]
    private float m_waitTime = 1.0f;

    void Start()
    {
        // Restart has already looked up the sprite and started the animation.
        if (m_holeSprite != null)
        {
            return;
        }

        m_holeSprite = GetComponent<PackedSprite>();

        if (m_holeSprite != null)
        {
            this.StartSecureCoroutine(AnimateHole());
        }
    }

    public void Restart()
    {
        if(m_holeSprite == null)
        {
            m_holeSprite = GetComponent<PackedSprite>();
        }
        if(m_holeSprite != null)
        {
            this.StartSecureCoroutine(AnimateHole());
        }
    }

    IEnumerator AnimateHole()
    {
        // Random.Range(0, 2) returns 0 or 1, so this plays animation 0 or 2. The later choice of 1
        // or 3 is rolled separately.
        m_holeSprite.PlayAnim(Random.Range(0, 2) * 2);

        while (m_holeSprite.IsAnimating())
        {
            yield return new WaitForEndOfFrame();
        }
        
        // Elapsed time is added up once per end-of-frame yield.
        for (float timeToWaitAnimation = 0; timeToWaitAnimation < m_waitTime; timeToWaitAnimation += Time.deltaTime)
        {
            yield return new WaitForEndOfFrame();
        }

        m_holeSprite.PlayAnim(Random.Range(0, 2) * 2 + 1);

        while (m_holeSprite.IsAnimating())
        {
            yield return new WaitForEndOfFrame();
        }

        if (IsPoolable())
        {
            GameManager.Instance.resourceManager.AddToObjectPool(name, gameObject, transform.parent);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
