/*
 * Builds a flat pie-slice mesh with radius m_size.x and a sweep of m_size.y degrees (clamped to
 * 0–360), with m_color on every vertex.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ColoredArc : ColoredFig {
	private const float DENSITY = 0.2f;
	
	[SerializeField]
	private Color m_color;

	protected override Color[] GetColorArray() {			
		float angle = Mathf.Deg2Rad * Mathf.Clamp(m_size.y, 0.0f, 360.0f);
		// Sized like the vertex array in RefreshMesh so each vertex gets one colour; e.g. 90°
		// gives (int)(1.5708 / 0.2) + 3 = 10.
		Color[] colors = new Color[(int)(angle / DENSITY) + 3];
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
		float angle = Mathf.Deg2Rad * Mathf.Clamp(m_size.y, 0.0f, 360.0f);
		Vector3[] vertices = new Vector3[(int)(angle / DENSITY) + 3];
		int[] triangles = new int[3 * ((int)(angle / DENSITY) + 1)];
		// A spoke every DENSITY radians from angle 0, each adding a fan triangle from the centre
		// (last vertex) through vertices i and i+1; for 90°, i runs 0..7, giving 8 triangles over
		// 10 vertices.
		for (int i = 0; i < vertices.Length - 2; i++) {
			vertices[i] = new Vector2(m_size.x * Mathf.Cos(i * DENSITY), m_size.x * Mathf.Sin(i * DENSITY));

			triangles[3 * i + 0] = vertices.Length - 1;
			triangles[3 * i + 1] = i + 0;
			triangles[3 * i + 2] = i + 1;
		}
		
		// The spokes stop short of the sweep, so this vertex closes the fan at the exact end
		// angle; the loop's last triangle already points to it.
		vertices[vertices.Length - 2] = new Vector2(m_size.x * Mathf.Cos(angle), m_size.x * Mathf.Sin(angle));
		vertices[vertices.Length - 1] = new Vector2(0.0f, 0.0f);		

		m_mesh.vertices = vertices;
		m_mesh.triangles = triangles;
		
		GetComponent<MeshFilter>().mesh = m_mesh;
		m_mesh.RecalculateBounds();
	}
}
