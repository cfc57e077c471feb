/*
 * Presents one choice of the bonus troop panel. Enable shows either the button or the unavailable
 * label and tints every image white or translucent grey. SetValue shows the value text with its
 * background, or hides the background for null or empty text.
 */
using UnityEngine;

class BonusTroopOption : MonoBehaviour
{
    [SerializeField]
    PackedSprite[] m_images;

    [SerializeField]
    SpriteText m_value;

    [SerializeField]
    GameObject m_valueBackground;

    [SerializeField]
    GameObject m_button;

    [SerializeField]
    SpriteText m_unavailable;

    static readonly Color m_disabledColor = new Color(0.8f, 0.8f, 0.8f, 0.5f);

    public void Enable (bool enabled = true)
    {
        // The button and the unavailable label are optional; a missing one is simply skipped.
        if (m_button != null)
        {
            m_button.gameObject.SetActive(enabled);
        }
        if (m_unavailable != null)
        {
            m_unavailable.gameObject.SetActive(!enabled);
        }
        for(int i =0;i<m_images.Length;i++)
        {
            m_images[i].SetColor(enabled ? Color.white : m_disabledColor);
        }
    }

    public void SetValue(string value)
    {
        // Options without a value text or a background show no value at all.
        if (m_value == null || m_valueBackground == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(value))
        {
            m_valueBackground.SetActive(false);
            return;
        }
        
        m_valueBackground.SetActive(true);
        m_value.SetText(value);
    }

    public void SetUnavailableText(string text)
    {
        if (m_unavailable != null)
        {
            m_unavailable.SetText(text);
        }
    }
}
