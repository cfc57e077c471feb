/*
 * Delays the start of animation 0 by a random amount so that copies of the sprite don't animate in
 * step. Once the chosen time has passed, Update starts the animation a single time.
 */
using UnityEngine;

public class DesyncAnim : MonoBehaviour
{
    public PackedSprite animatedSprite;
    public float maxDesyncTime = 0f;
    public int desyncRange = 100;

    private bool isStarted;
    private float desyncTime = 0f;
	// Use this for initialization

	void Start ()
    {
        // The delay is a random multiple of maxDesyncTime/desyncRange. With 1 and 100, it is one
        // of 0, 0.01, and so on up to 0.99 seconds.
        desyncTime = (maxDesyncTime / desyncRange) * UnityEngine.Random.Range(0, desyncRange);
        desyncTime += Time.time;
	}

    void Update()
    {
        if (!isStarted)
        {
            if (desyncTime <= Time.time)
            {
                isStarted = true;
                animatedSprite.PlayAnim(0);
            }
        }
    }
}
