/*
 * Quad whose four inspector colours map to its corners in vertex order.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GradientRect : ColoredRect
{
	[SerializeField]
	private Color[] m_color = new Color[4];
	
	protected override Color[] GetColorArray ()
	{
		return m_color;
	}
}
