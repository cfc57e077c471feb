/*
 * Base for single-colour procedural meshes. Subclasses build geometry in RefreshMesh and give
 * per-vertex colours in GetColorArray, while this class creates the mesh when it is missing and
 * rebuilds it on size changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public abstract class ColoredFig : MonoBehaviour {
	[SerializeField]
	protected Vector2 m_size;
	[SerializeField]
	protected Mesh m_mesh;

	private void Awake() {
		if (m_mesh == null) {
			m_mesh = new Mesh();
			RefreshMesh();
			SetColor(GetColorArray());
		}
	}

	protected abstract Color[] GetColorArray();
	protected abstract void RefreshMesh();

	public void SetColor(Color[] colors) {
		// Geometry is built first because the colour array has to match the mesh's vertex count.
		if (m_mesh == null) {
			m_mesh = new Mesh();
			RefreshMesh();
		}

		m_mesh.colors = colors;
	}

	public void SetSize(Vector2 size) {
		m_size = size;

		if (m_mesh == null)
			m_mesh = new Mesh();

		RefreshMesh();
	}
}
