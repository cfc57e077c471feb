/*
 * Centres its children in a vertical column, m_spacing apart.
 */
using UnityEngine;

class VerticalLayout : MonoBehaviour
{
    [SerializeField]
    private float m_spacing = 0;

    public void Refresh()
    {
        // With four children, 3 / 2 + (3 % 2) * 0.5 = 1.5 spacings, so y runs 1.5, 0.5, -0.5,
        // -1.5.
        float yPosition = ((transform.childCount - 1) / 2 + ((transform.childCount - 1) % 2) * 0.5f) * m_spacing;
        foreach (Transform child in transform)
        {
            child.localPosition = new Vector3(0, yPosition, 0);
            yPosition -= m_spacing;
        }
    } 
}
