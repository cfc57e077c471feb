/*
 * Draws a single-colour isometric diamond that can fade out: StartFadingAnimation arms a countdown
 * that Update turns into falling alpha until the object destroys itself.
 */
using UnityEngine;

[ExecuteInEditMode]
public class IsometricSolidRect : MonoBehaviour
{
	[SerializeField]
	private float m_size;
	[SerializeField]
	private Mesh m_mesh;
	[SerializeField]
	private Color m_color;

	private MeshFilter m_meshFilter;

	[SerializeField]
	private float m_lifeTime;
	private float m_life;
	private bool m_fading;
	private float m_fadingMultipiler = 1;

	void Awake()
	{
		m_meshFilter = GetComponent<MeshFilter>();
		if (m_mesh == null)
		{
			m_mesh = new Mesh();
			RefreshMesh();
			SetColor(GetColorArray());
		}
	}

	void Update()
	{
		if (m_fading)
		{
			m_life -= Time.deltaTime;
			// Alpha falls linearly from its value at start to zero: alpha 0.8 with lifetime 2
			// reads 0.4 after one second.
			m_color.a = (m_life * m_fadingMultipiler) / m_lifeTime;
			SetColor(GetColorArray());

			if (m_life < 0)
			{
				Destroy(this.gameObject);
			}
		}
	}


	protected Color[] GetColorArray()
	{
		return new Color[] { m_color, m_color, m_color, m_color };
	}

	public void SetColor(Color color)
	{
		m_color = color;
		SetColor(GetColorArray());
	}

	public void SetColor(Color[] colors)
	{
		m_mesh.colors = colors;
	}

	private void RefreshMesh()
	{
		// Diamond from (0,0) to (size,0) whose height is 0.6875 of its width: size 32 puts the
		// side points at (16, ±11).
		m_mesh.vertices = new Vector3[]
		{
			new Vector3(0, 0),
			new Vector3(m_size * 0.5f, (m_size * 0.6875f)*0.5f),
			new Vector3(m_size * 0.5f, (-m_size * 0.6875f)*0.5f),
			new Vector3(m_size, 0),
		};
		m_mesh.triangles = new int[] { 0, 1, 2, 2, 1, 3 };
		m_meshFilter.mesh = m_mesh;
		m_mesh.RecalculateBounds();
	}

	public void SetSize(float size)
	{
		m_size = size;
		RefreshMesh();
	}

	public void StartFadingAnimation()
	{
		m_fading = true;
		m_life = m_lifeTime;
		// Kept so the fade begins at the current alpha instead of jumping to full.
		m_fadingMultipiler = m_color.a;
	}
}
