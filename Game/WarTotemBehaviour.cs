/*
 * Drives the sprite parts of a war totem: SetSymbol picks the symbol's frame, ShowWings and
 * ShowGlow toggle the wing and glow objects, and SetColor tints the symbol, flag and wings.
 * SetOpacity keeps each part's RGB and replaces only its alpha. Both colour methods skip the wings
 * while the left wing is inactive, so call ShowWings(true) first if the wings should pick up the
 * change.
 */
using UnityEngine;

class WarTotemBehaviour : MonoBehaviour
{
    [SerializeField]
    private PackedSprite m_leftWing;

    [SerializeField]
    private PackedSprite m_rightWing;

    [SerializeField]
    private PackedSprite m_flag;

    [SerializeField]
    private PackedSprite m_totem;

    [SerializeField]
    private PackedSprite m_symbol;

    [SerializeField]
    private PackedSprite m_glow;

    public void SetSymbol(int id)
    {
        m_symbol.SetFrame(0, id);
    }

    public void ShowWings(bool tf)
    {
        m_leftWing.gameObject.SetActive(tf);
        m_rightWing.gameObject.SetActive(tf);
    }

    public void ShowGlow(bool tf)
    {
        m_glow.gameObject.SetActive(tf);
    }

    public void SetColor(Color color)
    {
        m_symbol.SetColor(color);
        m_flag.SetColor(color);

        if (m_leftWing.gameObject.activeSelf)
        {
            m_leftWing.SetColor(color);
            m_rightWing.SetColor(color);
        }
    }

    public void SetOpacity(float alpha)
    {
        m_symbol.SetColor(new Color(m_symbol.Color.r, m_symbol.Color.g, m_symbol.Color.b, alpha));
        m_flag.SetColor(new Color(m_flag.Color.r, m_flag.Color.g, m_flag.Color.b, alpha));
        // The totem body takes the new alpha, but SetColor never tints it.
        m_totem.SetColor(new Color(m_totem.Color.r, m_totem.Color.g, m_totem.Color.b, alpha));

        if (m_leftWing.gameObject.activeSelf)
        {
            m_leftWing.SetColor(new Color(m_leftWing.Color.r, m_leftWing.Color.g, m_leftWing.Color.b, alpha));
            m_rightWing.SetColor(new Color(m_rightWing.Color.r, m_rightWing.Color.g, m_rightWing.Color.b, alpha));
        }
    }
}
