// Stand-in for the Unity engine: cameras, renderers, meshes and materials (they keep values, draw nothing).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum RenderTextureFormat
	{
		ARGB32 = 0
	}

	/// <summary>
	/// An orthographic camera looking along its transform's forward axis and filling the screen:
	/// orthographicSize world units from the centre to the top edge.
	/// </summary>
	public sealed class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public int cullingMask { get; set; } = -1;
		/// <summary>Where on the screen the camera draws, in viewport coordinates (0 to 1).</summary>
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }

		/// <summary>The enabled camera of an active object tagged MainCamera, else the first enabled one.</summary>
		public static Camera main
		{
			get
			{
				Camera[] cameras = FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
				return cameras.FirstOrDefault(c => c.tag == "MainCamera") ?? cameras.FirstOrDefault();
			}
		}

		float UnitsPerPixel { get { return pixelHeight == 0 ? 0f : 2f * orthographicSize / pixelHeight; } }

		/// <summary>A screen point (pixels from the bottom left, z = distance from the camera) in the world.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float u = UnitsPerPixel;
			var local = new Vector3((position.x - pixelWidth * 0.5f) * u, (position.y - pixelHeight * 0.5f) * u, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float u = UnitsPerPixel;
			return new Vector3(u == 0f ? 0f : local.x / u + pixelWidth * 0.5f, u == 0f ? 0f : local.y / u + pixelHeight * 0.5f, local.z);
		}

		/// <summary>A viewport point (0..1 across the screen) in the world.</summary>
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			return ScreenToWorldPoint(new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z));
		}

		/// <summary>The ray from the screen point on the near plane along the camera's view.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), transform.rotation * Vector3.forward);
		}
	}

	public class Renderer : Component
	{
		Material[] m_materials = new Material[0];

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;

		public Material[] sharedMaterials
		{
			get { return (Material[])m_materials.Clone(); }
			set { m_materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		/// <summary>The first material; a new one is made when the renderer has none.</summary>
		public Material material
		{
			get
			{
				if (m_materials.Length == 0 || m_materials[0] == null)
					material = new Material();
				return m_materials[0];
			}
			set
			{
				if (m_materials.Length == 0)
					m_materials = new Material[1];
				m_materials[0] = value;
			}
		}
	}

	public sealed class MeshRenderer : Renderer
	{
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_mesh;

		/// <summary>The filter's mesh; a new empty one when it has none.</summary>
		public Mesh mesh
		{
			get { return m_mesh ?? (m_mesh = new Mesh()); }
			set { m_mesh = value; }
		}

		public Mesh sharedMesh
		{
			get { return m_mesh; }
			set { m_mesh = value; }
		}
	}

	/// <summary>Vertices, uvs, colours and the triangles of each submesh, as given.</summary>
	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		Vector2[] m_uv = new Vector2[0];
		Color[] m_colors = new Color[0];
		List<int[]> m_submeshes = new List<int[]> { new int[0] };

		public Vector3[] vertices
		{
			get { return (Vector3[])m_vertices.Clone(); }
			set { m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_uv.Clone(); }
			set { m_uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}

		public Color[] colors
		{
			get { return (Color[])m_colors.Clone(); }
			set { m_colors = value == null ? new Color[0] : (Color[])value.Clone(); }
		}

		public Color32[] colors32
		{
			get { return m_colors.Select(c => (Color32)c).ToArray(); }
			set { m_colors = value == null ? new Color[0] : value.Select(c => (Color)c).ToArray(); }
		}

		/// <summary>The triangles of all submeshes; setting them makes one submesh.</summary>
		public int[] triangles
		{
			get { return m_submeshes.SelectMany(t => t).ToArray(); }
			set { m_submeshes = new List<int[]> { value == null ? new int[0] : (int[])value.Clone() }; }
		}

		public int subMeshCount
		{
			get { return m_submeshes.Count; }
			set
			{
				while (m_submeshes.Count < value)
					m_submeshes.Add(new int[0]);
				if (value >= 1 && m_submeshes.Count > value)
					m_submeshes.RemoveRange(value, m_submeshes.Count - value);
			}
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			if (submesh < 0 || submesh >= m_submeshes.Count)
				throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
			m_submeshes[submesh] = triangles == null ? new int[0] : (int[])triangles.Clone();
		}

		public void Clear()
		{
			m_vertices = new Vector3[0];
			m_uv = new Vector2[0];
			m_colors = new Color[0];
			for (int i = 0; i < m_submeshes.Count; i++)
				m_submeshes[i] = new int[0];
		}

		/// <summary>Bounds and normals serve drawing only: nothing to compute.</summary>
		public void RecalculateBounds() { }

		public void RecalculateNormals() { }
	}

	public sealed class Material : Object
	{
		public Texture mainTexture { get; set; }
	}

	public sealed class Shader : Object
	{
	}
}
