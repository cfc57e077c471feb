/*
 * Assembles a speech bubble from nine children in m_parts: a centre SolidRect at index 0, four
 * border SolidRects at 1–4 and four ColoredArc corners at 5–8, plus a ColoredTris arrow and a
 * SpriteText label. SetSize lays the parts out, then calls SetArrow to place the arrow. SetColor
 * paints every part and the arrow with m_color. Awake reads indices 0–8 directly, so the parts
 * must already exist when it runs.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ColoredBubble : MonoBehaviour {
	[SerializeField]
	private SolidRect m_solidRectPrefab;
	[SerializeField]
	private ColoredArc m_coloredArcPrefab;

	[SerializeField]
	private GameObject[] m_parts = new GameObject[9];
	
	[SerializeField]		
	private Vector2 m_size;
	[SerializeField]		
	private float m_arrowPosition;
	[SerializeField]
	private float m_borderWidth;
	[SerializeField]
	private Color m_color;

	[SerializeField]
	private ColoredTris m_coloredTris;
	[SerializeField]
	private SpriteText m_label;

	private bool m_initialized = false;

	public string Text {
		set {
			m_label.Text = value;
		}
		get {
			return m_label.Text;
		}
	}

	private void Awake() {
		// The flag limits the layout and colour pass to once per instance, using the serialized
		// size, arrow and colour.
		if (!m_initialized) {
			SetSize();
			SetColor();
			m_initialized = true;
		}
	}

	/// <summary>
	/// Fills m_parts as children on this object's layer: SolidRects at 0–4, then ColoredArcs at
	/// 5–8, the layout every other method indexes by.
	/// </summary>
	private void Init() {
		int i;
		for (i = 0; i < 5; ++i) {
			Instantiate(m_solidRectPrefab);
			m_parts[i] = Instantiate(m_solidRectPrefab).gameObject;
			m_parts[i].transform.parent = transform;
			m_parts[i].transform.localScale = Vector3.one;
			m_parts[i].layer = gameObject.layer;
		}		

		for (; i < 9; ++i) {
			m_parts[i] = Instantiate(m_coloredArcPrefab).gameObject;
			m_parts[i].transform.parent = transform;
			m_parts[i].transform.localScale = Vector3.one;
			m_parts[i].layer = gameObject.layer;
		}
	}

	public void SetSize(Vector2 newSize, float arrowPosition) {
		m_size = newSize;
		m_arrowPosition = arrowPosition;

		SetSize();
	}

	private void SetSize() {
		// The inner area is the bubble less one border on each side, and the strips sit half a
		// border in from each edge; e.g. size (10, 6) with border 1 gives an 8×4 inner area and
		// strips at ±4.5 and ±2.5.
		float width = m_size.x - 2.0f * m_borderWidth;
		float height = m_size.y - 2.0f * m_borderWidth;

		float distanceX = 0.5f * (m_size.x - m_borderWidth);
		float distanceY = 0.5f * (m_size.y - m_borderWidth);
		
		m_parts[0].GetComponent<SolidRect>().SetSize(new Vector2(width, height));
		m_parts[0].transform.localPosition = Vector3.zero;		
		
		for (var i = 0; i < 4; ++i) {						
			// i = 0..3 gives top, right, bottom, left: even i is a width×border strip at
			// ±distanceY, odd i is a border×height strip at ±distanceX, and i / 2 flips the sign
			// for 2 and 3.
			m_parts[i + 1].GetComponent<SolidRect>().SetSize(new Vector2(i % 2 != 0 ? m_borderWidth : width, i % 2 == 0 ? m_borderWidth : height));
			m_parts[i + 1].transform.localPosition = (i / 2 != 0 ? -1.0f : 1.0f) * new Vector2(i % 2 != 0 ? distanceX : 0.0f, i % 2 != 0 ? 0.0f : distanceY);
		}

		for (var i = 0; i < 4; ++i) {
			m_parts[i + 5].GetComponent<ColoredArc>().SetSize(new Vector2(m_borderWidth, 90.0f));
			// Corners have radius borderWidth and sweep 90°, and sit on the inner rectangle's
			// corners in the order top-right, bottom-right, bottom-left, top-left. Rotating them
			// by 360, 270, 180 and 90 degrees makes each arc fill its own outer quadrant.
			m_parts[i + 5].transform.localPosition = 0.5f * new Vector2(i / 2 != 0 ? -width : width, (i + 1) / 2 != 1 ? height : -height);
			m_parts[i + 5].transform.localEulerAngles = new Vector3(0.0f, 0.0f, (4 - i) * 90.0f);
		}

		m_label.maxWidth = m_size.x;
		m_label.maxHeight = m_size.y;
		m_label.ResetText();

		SetArrow();
	}

	private void SetArrow() {
		// m_arrowPosition walks the edge clockwise. Times four, its integer part mod 4 picks the
		// side (0 top, 1 right, 2 bottom, 3 left), and the fractional part picks the point along
		// that side.
		int side = (int)(m_arrowPosition * 4.0f) % 4;
		float arrowX = 0.5f * m_size.x;
		float arrowY = 0.5f * m_size.y;

		float arrowPosition = (m_arrowPosition * 4.0f) - Mathf.Floor(m_arrowPosition * 4.0f);
		Transform arrowTransform = m_coloredTris.transform;
		arrowTransform.localEulerAngles = new Vector3(0.0f, 0.0f, (4 - side) * 90.0f);
		// Example: 0.3 gives 1.2, so side 1 with fraction 0.2; the arrow turns 270° and sits at
		// (w/2, -lerp(-h/2, h/2, 0.2)) = (w/2, 0.3h) on the right edge.
		arrowTransform.localPosition = (side / 2 != 0 ? -1.0f : 1.0f) * new Vector2(side % 2 != 0 ? arrowX : Mathf.Lerp(-0.5f * m_size.x, 0.5f * m_size.x, arrowPosition), side % 2 != 0 ? -Mathf.Lerp(-0.5f * m_size.y, 0.5f * m_size.y, arrowPosition) : arrowY);
	}

	private void SetColor() {
		for (int i = 0; i < 5; ++i) {
			m_parts[i].GetComponent<SolidRect>().SetColor(m_color);
		}

		for (int i = 0; i < 4; ++i) {
			m_parts[i + 5].GetComponent<ColoredArc>().SetColor(m_color);
		}

		m_coloredTris.SetColor(m_color);
	}
}
