/*
 * Tints an EZ GUI sprite by interpolating between minColor and maxColor: a fade runs from max to
 * min and an appear from min to max, each over timeItTakesToFade seconds. With blink set the two
 * chain forever; with only flash an appear triggers one fade, and a fade that does not blink ends
 * by hiding the renderer. The preset methods only change the endpoints and sometimes the duration,
 * which Update reads every frame.
 */
using UnityEngine;

public class FadingSprite : MonoBehaviour
{
	public PackedSprite packedSprite;
	public SpriteRoot spriteRoot;	
	
	private float currentTime = 0;
	private bool isFading = false;
	private bool isAppearing = false;
	public bool flash = false; 
	
	public float timeItTakesToFade = 0.4f;
	public bool fadeOnStart = false;
	public bool appearOnStart = false;
	public bool adjustSizeToScreen;
	
	public Color currentColor = new Color(0f,0f,0f,1f);
	public Color minColor = new Color(0f,0f,0f,0.1f);
	public Color maxColor = new Color(0f,0f,0f,0.6f);
	
	public bool blink = true;
	[SerializeField]
	private bool m_keepMaxRatio;
	private float m_maxRatio = 0;
    
    protected void Start()
	{
		InitSprites();
		if (fadeOnStart)
		{
			StartFade();
		}
		else if (appearOnStart)
		{
			StartAppear();
		}
    }
	
	private void InitSprites()
	{
        AlignSize();
	}
	
	public void AlignSize()
	{
		packedSprite = GetComponent<PackedSprite>();
		// Falls back to a UIButton when there is no PackedSprite; Update does nothing while
		// spriteRoot is null.
		spriteRoot = packedSprite != null ? packedSprite : (SpriteRoot) GetComponent<UIButton>();
		
		if(adjustSizeToScreen)
		{
			// Width follows the GUI camera aspect at a fixed height of 600: aspect 16:9 gives
			// ceil(1066.7) + 3 = 1070.
			float ratio = Mathf.Ceil(Device.GetCamera(Device.Cameras.Gui).aspect * 600) + 3;
			
			if (m_keepMaxRatio)
			{
				// With m_keepMaxRatio the width never shrinks, keeping the widest value seen
				// across calls.
				m_maxRatio = Mathf.Max(m_maxRatio, ratio);
				ratio = m_maxRatio;
			}
			
			spriteRoot.SetSize(ratio, 600);
		}
	}
	
	public void Update()
	{
		if (spriteRoot == null)
		{
			return;
		}
		
		if(isFading)
		{
			currentTime += Time.deltaTime;
			// Progress t = currentTime / timeItTakesToFade; at t = 0.5 each channel sits halfway
			// between maxColor and minColor.
			if (currentTime <= timeItTakesToFade)
			{
				currentColor.r = maxColor.r - (currentTime/timeItTakesToFade)* ( maxColor.r - minColor.r );
				currentColor.g = maxColor.g - (currentTime/timeItTakesToFade)* ( maxColor.g - minColor.g );
				currentColor.b = maxColor.b - (currentTime/timeItTakesToFade)* ( maxColor.b - minColor.b );
				currentColor.a = maxColor.a - (currentTime/timeItTakesToFade)* ( maxColor.a - minColor.a );
				spriteRoot.Color = currentColor;
			}
			else
			{
				// Snaps to the exact endpoint, since the last interpolated frame can stop short of
				// it.
				spriteRoot.Color = minColor;
				isFading = false;
				
				if(blink)
				{
					// StartAppear resets the clock, and the appear branch below runs in this same
					// frame.
					StartAppear();
				}
				else
				{
					gameObject.renderer.enabled = false;
				}
			}
		}
		
		
		if(isAppearing)
		{
			currentTime += Time.deltaTime;
			if (currentTime <= timeItTakesToFade)
			{
				currentColor.r = minColor.r + (currentTime/timeItTakesToFade)* ( maxColor.r - minColor.r );
				currentColor.g = minColor.g + (currentTime/timeItTakesToFade)* ( maxColor.g - minColor.g );
				currentColor.b = minColor.b + (currentTime/timeItTakesToFade)* ( maxColor.b - minColor.b );
				currentColor.a = minColor.a + (currentTime/timeItTakesToFade)* ( maxColor.a - minColor.a );
				spriteRoot.Color = currentColor;
			}
			else
			{
				spriteRoot.Color = maxColor;
				isAppearing = false;
				
				if(blink || flash)
				{
					StartFade();
				}
			}
		}
	}
	
	public void StartFade()
	{	
		// Run again so the size follows a changed screen aspect each time an animation starts.
		InitSprites();
		
		gameObject.renderer.enabled = true;
		
		currentTime = 0;
		isFading = true;
		isAppearing = false;
	}
	
	public void StopFade()
	{
		StopFade(1);
	}
	
	/// <summary>
	/// Stops any animation and shows the sprite in plain white, whatever minColor and maxColor are.
	/// </summary>
	public void StopToNormal()
	{
		gameObject.renderer.enabled = true;
		
		currentTime = 0;
		isFading = false;
		isAppearing = false;
		
		if(spriteRoot != null)
			spriteRoot.Color = new Color(1, 1, 1, 1);
	}
	
	/// <summary>
	/// Ends the animation holding maxColor's hue at the given alpha; the overload without a
	/// parameter uses alpha 1.
	/// </summary>
	public void StopFade(float alpha)
	{
		gameObject.renderer.enabled = true;
		
		currentTime = 0;
		isFading = false;
		isAppearing = false;
		if (spriteRoot != null)
		{
			spriteRoot.Color = new Color(maxColor.r, maxColor.g, maxColor.b, alpha);
		}
	}
	
	public void MakeGreen()
	{
		minColor = new Color(0f, 1f, 0f, 0.6f);
		maxColor = new Color(0f,1f, 0f, 1f);
	}
	
	public void MakeRed()
	{
		minColor = new Color(1f, 0f, 0f, 0.6f);
		maxColor = new Color(1f, 0f, 0f, 1f);
	}
		
	public void FadeToBlack()
	{
		minColor = new Color(1f, 1f, 1f, 1f);
		maxColor = new Color(0.6f, 0.6f, 0.6f, 1f);
	}
	public void FadeBrownButton()
	{
		minColor = new Color(0.547f,0.446f,0.343f,1f);
		maxColor = new Color(0.875f, 0.714f, 0.549f, 1f);
	}
	
	public void FadeToGreen()
	{
		timeItTakesToFade = 1f;
		minColor = new Color(1f, 1f, 1f, 1f);
		maxColor = new Color(0.5f,1f, 0.5f, 1f);
	}
	public void FadeToRed()
	{
		timeItTakesToFade = 1f;
		minColor = new Color(1f, 1f, 1f, 1f);
		maxColor = new Color(1f,0.5f, 0.5f, 1f);
	}
	
	public void MakeFromColor(Color color)
	{
		minColor = new Color(color.r, color.g, color.b, 0.4f);
		maxColor = new Color(color.r, color.g, color.b, 1f);
		
		timeItTakesToFade = 1f;
	}
	
	public virtual void StartAppear()
	{
		InitSprites();
		
		gameObject.renderer.enabled = true;
		currentTime = 0;
		isAppearing = true;
		isFading = false;
	}
}
