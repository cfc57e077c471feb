/*
 * Draws one attack slot in a guild attack row. A slot with stars shows a totem and that many star
 * icons. A slot attacked without stars shows a grayed circle. An unattacked slot shows its maximum
 * score, enlarged and shining if enabled. Disabled slots are half transparent.
 */
using UnityEngine;

public class GuildAttackListItemWarpointsBehaviour : MonoBehaviour {

	[SerializeField] private PackedSprite[] m_stars;
	[SerializeField] private GameObject m_starsHolder;
	[SerializeField] private PackedSprite m_circle;
	[SerializeField] private GameObject m_totem;
	[SerializeField] private SolidRect m_rect;
	[SerializeField] private SpriteText m_score;
	[SerializeField] private SpriteText m_max;
	[SerializeField] private GameObject m_shine;
	[SerializeField] private Color m_color;
	[SerializeField] private Color m_backColor;

	private Vector3 m_scaled = new Vector3(1.8f, 1.8f, 1f);
	private Vector3 m_normal = new Vector3(1.45f, 1.45f, 1f);
	private Color halfTransparent = new Color(1f, 1f, 1f, .5f);
	private Color halfTransparentGray = new Color(.5f, .5f, .5f, .5f);
	private Color halfTransparentCircle;
	private Color grayedCircle;

	void Awake ()
	{
		halfTransparentCircle = new Color (m_color.r, m_color.g, m_color.b, .5f);
		// Converting the color to linear space darkens it, which marks slots that were already
		// attacked.
		grayedCircle = m_color.linear;
	}

	public void Init (int stars, int score, bool enabled)
	{
		m_score.SetText(score.ToString(), null, false);

		// Negative stars means no attack yet, zero means an attack with no stars, and above zero
		// shows the totem.
		bool hasAttack = stars >= 0;
		bool hasStars = stars > 0;

		m_totem.SetActive(hasStars);
		m_circle.gameObject.SetActive(!hasStars);

		if (hasAttack)
		{
			// Shows the first `stars` of the three icons; the totem case then returns and leaves
			// the rest unchanged.
			for (int i = 0; i < 3; i++)
				m_stars[i].gameObject.SetActive(i < stars);

			if (hasStars) return;
		}

		m_max.gameObject.SetActive(!hasAttack);
		m_starsHolder.SetActive(hasAttack);
		// Shine and the larger scale appear only on unattacked, enabled slots.
		m_shine.SetActive(hasAttack ? false : enabled);
		m_rect.SetColor(hasAttack ? halfTransparentGray : m_backColor);
		m_circle.transform.localScale = hasAttack || !enabled ? m_normal : m_scaled;

		// full color
		if (enabled)
		{
			m_circle.Color = hasAttack ? grayedCircle : m_color;
			m_score.Color = Color.white;
			m_max.Color = Color.white;
		}
		else
		{
			// half transparent
			m_score.Color = halfTransparent;
			m_max.Color = halfTransparent;
			m_circle.Color = halfTransparentCircle;

		}
	}

}
