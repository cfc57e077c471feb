/*
 * One straight line drawn as a flat quad: the object carries a mesh of four vertices between the
 * two end points, as wide as asked and tinted by vertex colour. Its layer is the layer of its game
 * object, so a line can be shown by the same camera as the panel it belongs to.
 */
using UnityEngine;

public class Line : MonoBehaviour
{
	public int layer
	{
		get { return gameObject.layer; }
		set { gameObject.layer = value; }
	}

	public void Build(Vector3 start, Vector3 end, float width, Color color)
	{
		Vector3 direction = end - start;
		Vector3 side = new Vector3(-direction.y, direction.x, 0f);
		if (side != Vector3.zero)
		{
			side = side.normalized * (width * 0.5f);
		}

		MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
		MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();

		Mesh mesh = meshFilter.mesh;
		mesh.vertices = new Vector3[] { start - side, start + side, end + side, end - side };
		mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
		mesh.colors = new Color[] { color, color, color, color };
		mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
		mesh.RecalculateBounds();

		meshRenderer.castShadows = false;
		meshRenderer.receiveShadows = false;
	}
}
