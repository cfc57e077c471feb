/*
 * Draws the straight lines of the architect grid and of the troop upgrade tree. CreateLine makes a
 * child object of the given parent holding a Line between the two local points, with the given
 * width and colour.
 */
using UnityEngine;

public static class LinesLR
{
	public static Line CreateLine(Vector3 start, Vector3 end, float width, Color color, Transform parent, Shader shader)
	{
		GameObject lineObject = new GameObject("Line");
		lineObject.transform.parent = parent;
		lineObject.transform.localPosition = Vector3.zero;
		if (parent != null)
		{
			lineObject.layer = parent.gameObject.layer;
		}

		Line line = lineObject.AddComponent<Line>();
		line.Build(start, end, width, color);
		return line;
	}
}
