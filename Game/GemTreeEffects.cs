/*
 * Animates a tree prop. A shining sprite pulses in scale and alpha on every frame, and at random
 * intervals a blink sprite swells and shrinks once. In Gemtree mode each blink picks a random
 * blinksData entry for its position, duration and sizes. In ChristmasTree mode the blink object is
 * the last light, blinking in place with fixed sizes. Only one blink runs at a time: isBlinking
 * stops the countdown until the Blink coroutine clears it.
 */
using UnityEngine;
using System.Collections;

public class GemTreeEffects : MonoBehaviour
{

    enum TreeAnimationType
    {   
        Gemtree,
        ChristmasTree
    }

    [System.Serializable]
    private class BlinkData
    {
        public Vector3 pos;
        public float blinkingTime;
        public Vector3 minSize;
        public Vector3 maxSize;
    }

    [SerializeField]
    private PackedSprite shining;
    [SerializeField]
    private PackedSprite blinkObj;
    [SerializeField]
    private Color shiningColor;
    [SerializeField]
    private TreeAnimationType animationType;
    [SerializeField]
    private BlinkData[] blinksData;
    [SerializeField]
    private GameObject[] christmasLights;
    public float min = 0.8f; 
    public float max = 1; 
    public float minTimeToBlink = 0.5f;
    public float maxTimeToBlink = 1.5f;
    public float shiniSpeed = 0.25f;
    private bool switcher;
    private float shiniTimer;
    private bool isBlinking;
    private float blinkDeleyTimer;
    private Vector3 shiningSize;

    void Start()
    {
        InitializeAnim();

        if(animationType==TreeAnimationType.ChristmasTree)
        {
            InitializeChristmasTreeAnim();
        }
    }

    public void Update()
    {
        AnimationOfBlinking();
    }

    private void InitializeChristmasTreeAnim()
    {
        // Needs at least two lights. The second-to-last light is switched on and the last one
        // becomes the blink object. Every other light plays animation 0 from a random frame
        // between 0 and 3.
        christmasLights[christmasLights.Length-2].gameObject.SetActive(true);
        blinkObj = christmasLights[christmasLights.Length-1].GetComponent<PackedSprite>();

        for(int i=0; i<christmasLights.Length-2; ++i)
        {
            christmasLights[i].GetComponent<PackedSprite>().PlayAnim(0,Random.Range(0,4));
        }
    }

    private void InitializeAnim()
    {
        shiningSize = shining.transform.localScale;
        // shiniTimer starts below min. It is clamped to min on the first frame, which flips
        // switcher, so the pulse begins by rising.
        shiniTimer = 0;
        blinkDeleyTimer = Random.Range(minTimeToBlink, maxTimeToBlink);    
    }

    private void AnimationOfBlinking()
    {
        if(switcher)
        {
            shiniTimer += Time.deltaTime * shiniSpeed;
        }
        else
        {
            shiniTimer -= Time.deltaTime * shiniSpeed;
        }
        // The clamp makes the equality test hit exactly at each end, which reverses the direction.
        // With min 0.8, max 1 and speed 0.25, each sweep takes 0.8 s.
        shiniTimer = Mathf.Clamp(shiniTimer, min, max);

        if (shiniTimer == min || shiniTimer == max)
        {
            switcher = !switcher;
        }        

        // The factor min+max-shiniTimer runs opposite to the timer: it is 1.0 when the timer is at
        // 0.8 and 0.8 when it is at 1. Alpha is half of that factor, so it moves between 0.5 and
        // 0.4.
        shining.transform.localScale = shiningSize * (min + (max - shiniTimer));
        shining.Color = new Color(shiningColor.r, shiningColor.g, shiningColor.b, (min + (max - shiniTimer)) * 0.5f);

        if(!isBlinking)
        {
            blinkDeleyTimer -= Time.deltaTime;
        }

        // The next delay is rolled as soon as a blink starts, but it only counts down after that
        // blink has finished.
        if (blinkDeleyTimer <= 0 && !isBlinking)
        {
            blinkDeleyTimer = Random.Range(minTimeToBlink, maxTimeToBlink);
            isBlinking = true;

            if(animationType==TreeAnimationType.Gemtree)
            {
                AnimateRandomGemBlink();
            }
            else if(animationType==TreeAnimationType.ChristmasTree)
            {
                AnimationOfBlinkingStarOnChristmasTree();
            }
        }
    }

    private void AnimationOfBlinkingStarOnChristmasTree()
    {
        this.StartSecureCoroutine(Blink(blinkObj.transform.localPosition,Random.Range(0.3f,0.6f),
                            new Vector3(0.08f,0.08f,0.08f),new Vector3(0.15f,0.15f,0.15f)));
    }

    private void AnimateRandomGemBlink()
    {
        int i = Random.Range(0, blinksData.Length);
        this.StartSecureCoroutine(Blink(blinksData[i].pos, blinksData[i].blinkingTime, 
                            blinksData[i].minSize, blinksData[i].maxSize));
    }

    private IEnumerator Blink(Vector3 pos, float time, Vector3 minSize, Vector3 maxSize)
    {
        blinkObj.transform.localPosition = pos;
        blinkObj.transform.localScale = minSize;

        blinkObj.gameObject.SetActive(true);

        float timeCount = 0;
        // timeCount goes from 0 to 1 over time seconds.
        float speed = 1 / time;
        Vector3 curentSize = minSize;
        Vector3 tmpMin = minSize;
        Vector3 tmpMax = maxSize;
        bool goBack = false;

        while (timeCount < 1)
        {
            timeCount += Time.deltaTime * speed;
            timeCount = Mathf.Clamp(timeCount, 0, 1);
            curentSize = Vector3.Lerp(tmpMin, tmpMax, timeCount);
            blinkObj.transform.localScale = curentSize;

            if (timeCount >= 0.5f && !goBack)
            {
                // At the halfway point the lerp endpoints swap. Both lerps give the midpoint at
                // t=0.5, so the size is continuous. The size then returns to minSize by t=1, which
                // means it peaks at the midpoint of the two sizes: 0.08 and 0.15 peak at 0.115.
                goBack = true;
                tmpMin = maxSize;
                tmpMax = minSize;
            }
            yield return null;
        }
        blinkObj.gameObject.SetActive(false);
        // Clearing the flag restarts the countdown in AnimationOfBlinking.
        isBlinking = false;

        yield break;
    }
}
