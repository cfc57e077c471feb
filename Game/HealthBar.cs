/*
 * The life bar drawn over a building or a troop in battle. It keeps a maximum and a current value
 * and scales its "Fill" child to their ratio; with AnimateRefill the fill moves toward the new
 * value over a few frames instead of jumping. SetBorder changes the width and colour of the frame
 * that marks effects such as poison or reflection.
 */
using UnityEngine;

public class HealthBar : MonoBehaviour
{
	public bool AnimateRefill;

	private int maximumValue = 1;
	private int currentValue = 1;
	private float shownRatio = 1f;
	private float borderWidth = 2f;
	private Color borderColor = Color.black;

	private Transform fill;
	private PackedSprite border;

	public int MaximumValue
	{
		get { return maximumValue; }
		set
		{
			maximumValue = Mathf.Max(1, value);
			Refresh(false);
		}
	}

	public int CurrentValue
	{
		get { return currentValue; }
		set
		{
			currentValue = Mathf.Clamp(value, 0, maximumValue);
			Refresh(AnimateRefill);
		}
	}

	public Color BorderColor
	{
		get { return borderColor; }
	}

	public void SetBorder(float width, Color color)
	{
		borderWidth = width;
		borderColor = color;

		FindParts();
		if (border != null)
		{
			border.Color = color;
			border.transform.localScale = new Vector3(1f + borderWidth * 0.01f, 1f + borderWidth * 0.1f, 1f);
		}
	}

	private void FindParts()
	{
		if (fill == null)
		{
			fill = transform.FindChild("Fill");
		}
		if (border == null)
		{
			Transform borderTransform = transform.FindChild("Border");
			if (borderTransform != null)
			{
				border = borderTransform.GetComponent<PackedSprite>();
			}
		}
	}

	private void Refresh(bool animate)
	{
		if (!animate)
		{
			shownRatio = (float)currentValue / maximumValue;
		}
		ApplyRatio();
	}

	private void Update()
	{
		float target = (float)currentValue / maximumValue;
		if (shownRatio != target)
		{
			// Closes a fifth of the gap each frame and snaps when the gap is under half a percent.
			shownRatio += (target - shownRatio) * 0.2f;
			if (Mathf.Abs(target - shownRatio) < 0.005f)
			{
				shownRatio = target;
			}
			ApplyRatio();
		}
	}

	private void ApplyRatio()
	{
		FindParts();
		if (fill != null)
		{
			fill.localScale = new Vector3(shownRatio, fill.localScale.y, fill.localScale.z);
		}
	}
}
