/*
 * Builds a quad mesh centred on its object, sized by m_size and coloured per vertex by the four
 * colours a subclass returns; an already serialized mesh is kept as is.
 */
using UnityEngine;

[ExecuteInEditMode]
public abstract class ColoredRect : MonoBehaviour
{
	[SerializeField]
	private Vector2 m_size;
	[SerializeField]
	private Mesh m_mesh;

	void Awake()
	{
		if(m_mesh == null)
		{
			m_mesh = new Mesh();
			RefreshMesh();
			SetColor(GetColorArray());
		}
	}
	
	protected abstract Color[] GetColorArray();
	
	public void SetColor(Color[] colors)
	{
		m_mesh.colors = colors;
	}
	
	public void SetSize(Vector2 size)
	{
		m_size = size;
		RefreshMesh();
	}
	
	private void RefreshMesh()
	{
		// Size (2,1) gives corners (±1, ±0.5) in the order top-left, top-right, bottom-left,
		// bottom-right; a MeshFilter must be on the same object.
		m_mesh.vertices = new Vector3[]
		{
			new Vector3(-m_size.x * 0.5f, m_size.y * 0.5f),
			new Vector3(m_size.x * 0.5f, m_size.y * 0.5f),
			new Vector3(-m_size.x * 0.5f, -m_size.y * 0.5f),
			new Vector3(m_size.x * 0.5f, -m_size.y * 0.5f),
		};
		m_mesh.triangles = new int[]{ 0, 1, 2, 2, 1, 3 };
		GetComponent<MeshFilter>().mesh = m_mesh;
		m_mesh.RecalculateBounds();
	}
}
