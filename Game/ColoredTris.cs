/*
 * Three-vertex mesh used as the bubble arrow: a base of width m_size.x centred on the origin, an
 * apex m_size.y above it, and every vertex in m_color.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ColoredTris : ColoredFig {	
	[SerializeField]	
	private Color m_color;

	protected override Color[] GetColorArray() {			
		Color[] colors = new Color[3];
		for (int i = 0; i < colors.Length; i++) {
			colors[i] = m_color;
		}

		return colors;
	}		
	
	public void SetColor(Color color) {
		m_color = color;
		SetColor(GetColorArray());
	}
	
	protected override void RefreshMesh() {
		// Clearing drops the old vertex and index data so it cannot clash with the new
		// three-vertex arrays.
		m_mesh.Clear();
		
		m_mesh.vertices = new Vector3[] {new Vector3(-m_size.x * 0.5f, 0.0f), 
			                             new Vector3(m_size.x * 0.5f, 0.0f),
			                             new Vector3(0.0f, m_size.y)};
		m_mesh.triangles = new int[] {0, 1, 2};

		GetComponent<MeshFilter>().mesh = m_mesh;
		m_mesh.RecalculateBounds();
	}
}
