/*
 * Uniform-colour quad: every vertex gets m_color, and SetColor(Color) stores the colour before
 * pushing it to the mesh.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SolidRect : ColoredRect
{
	[SerializeField]
	private Color m_color;
	
	protected override Color[] GetColorArray ()
	{
		return new Color[]{ m_color, m_color, m_color, m_color };
	}
	
	public void SetColor(Color color)
	{
		m_color = color;
		base.SetColor(GetColorArray());
	}
}
