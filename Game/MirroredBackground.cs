/*
 * On Start, truncates whichever of the left and right PackedSprite parts are assigned, by
 * m_percentToCut.
 */
using UnityEngine;

internal class MirroredBackground : MonoBehaviour
{
	[SerializeField]
	private PackedSprite m_leftPart;

	[SerializeField]
	private PackedSprite m_rightPart;

	[SerializeField]
	private float m_percentToCut;

	[SerializeField]
	private bool m_horizontal = true;

	[SerializeField]
	private bool m_mirrored = true;

	private void Start()
	{
		if (this.m_leftPart != null)
		{
			this.TruncateComponent(this.m_leftPart, true);
		}
		if (this.m_rightPart != null)
		{
			this.TruncateComponent(this.m_rightPart, false);
		}
	}

	private void TruncateComponent(PackedSprite sprite, bool left)
	{
		// In horizontal mode the left edge is cut on the left part, and also on the right part
		// when mirrored, otherwise the right part loses its right edge. Vertical mode does the
		// same with bottom and top.
		if (this.m_horizontal)
		{
			if (left || this.m_mirrored)
			{
				sprite.TruncateLeft(this.m_percentToCut);
			}
			else
			{
				sprite.TruncateRight(this.m_percentToCut);
			}
		}
		else if (left || this.m_mirrored)
		{
			sprite.TruncateBottom(this.m_percentToCut);
		}
		else
		{
			sprite.TruncateTop(this.m_percentToCut);
		}
	}
}
