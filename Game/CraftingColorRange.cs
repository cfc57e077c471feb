/*
 * Tints the sibling PackedSprite with the Colors entry picked by ColorID and shows Frame on its
 * first animation. The sprite is looked up lazily until it is found.
 */
using UnityEngine;

public class CraftingColorRange : MonoBehaviour
{
	public int ColorID;

	public int Frame;

	public Color[] Colors = new Color[6];

	private PackedSprite ps;

	private int prevColor = -1;

	private void Start()
	{
	}

	private void Update()
	{
		if (this.ps == null)
		{
			this.ps = (base.GetComponent(typeof(PackedSprite)) as PackedSprite);
		}
		if (this.ps != null)
		{
			// Recolours only when ColorID changes and lies within 0 to 5, and alpha is forced to
			// 1.
			if (this.prevColor != this.ColorID && this.ColorID > -1 && this.ColorID < 6)
			{
				this.prevColor = this.ColorID;
				this.ps.Color = new Color(this.Colors[this.ColorID].r, this.Colors[this.ColorID].g, this.Colors[this.ColorID].b, 1f);
			}
			this.ps.SetFrame(0, this.Frame);
		}
	}
}
