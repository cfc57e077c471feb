/*
 * Tints the PackedSprite on its own object, sets its frame, and pushes colour and frame choices
 * down to every child carrying the same component.
 */
using UnityEngine;

public class CraftingTest : MonoBehaviour
{
	public int colorID;
	public int frame;
	public bool IsSpecial;
	public Color[] Colors = new Color[6];
	
	private PackedSprite ps;
	private int prevColor = -1;
	
	// Use this for initialization
	void Start ()
	{
	}
	
	public int ColorID{
		set{
			colorID = value;
			int len = transform.childCount;
			for(int i = 0; i < len; ++i)
			{
				Transform child  = transform.GetChild(i);
				child.gameObject.layer = gameObject.layer;
				// Goes through the child's setter, so the value and parent layer reach all
				// descendants; every child needs a CraftingTest.
				child.GetComponent<CraftingTest>().ColorID = value;
			}
		}
		get{
			return colorID;
		}
	}
	
	public int Frame{
		set{
			frame = value;
			int len = transform.childCount;
			for(int i = 0; i < len; ++i)
			{
				Transform child  = transform.GetChild(i);
				child.gameObject.layer = gameObject.layer;
				child.GetComponent<CraftingTest>().Frame = value;
			}
		}
		get{
			return frame;
		}
	}
	
	
	// Update is called once per frame
	void Update ()
	{
		if(ps == null)
		{
			ps = GetComponent<PackedSprite>();
		}
		if(ps != null)
		{
			// Recolours only when ColorID changed and is in range; alpha is forced to 1.
			if(Colors.Length > 0 && prevColor != ColorID && ColorID > -1 && ColorID < Colors.Length)
			{
				prevColor = ColorID;
			 	ps.Color = new Color(Colors[ColorID].r,Colors[ColorID].g,Colors[ColorID].b,1);
		
			}
			
			// Frame wraps by the animation count into the first argument, e.g. 7 with 3 animations
			// gives 1; otherwise it goes second.
			if(IsSpecial)
				ps.SetFrame(Frame % ps.textureAnimations.Length,0);
			else
				ps.SetFrame(0,Frame);			
		}
	}
	public void SetColor(Color c)
	{
		if(ps == null)
		{
			ps = GetComponent<PackedSprite>();
		}
		ps.Color = c;
		prevColor = ColorID;
	}
}
