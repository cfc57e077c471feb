/*
 * Toggles a crafting frame between selected and normal looks. Start records the frame's normal
 * scale and position. SetState(true) enlarges it, moves it by -0.5 on z, shows the shine and
 * disables its button. SetState(false) restores everything and shows the shadow.
 */
using SOLNOZO.Model;
using UnityEngine;

public class ArtifactCraftingFrameBehaviour : MonoBehaviour {

    [SerializeField] GameObject m_selectShine;
    [SerializeField] GameObject m_selectShadow;
    [SerializeField] UIButton m_artifactButton;

    GameObject m_container;

    static readonly Vector3 SCALE_SELECTED = new Vector3(1.1f, 1.1f, 1.0f);
    /// <summary>
    /// Taken from the transform in Start; SetState called before Start would use zero vectors and a
    /// null container.
    /// </summary>
    Vector3 SCALE_NORMAL;

    static readonly Vector3 POSITION_SELECTED = new Vector3(0.0f, 0.0f, -0.5f);
    Vector3 POSITION_NORMAL;

    // Use this for initialization
    void Start() {
        m_container = gameObject;

        SCALE_NORMAL = transform.localScale;
        POSITION_NORMAL = transform.localPosition;

        m_selectShine.SetActive(false);
        m_selectShadow.SetActive(false);

        // At start neither shine nor shadow is shown; the shadow first appears after
        // SetState(false).
        m_artifactButton.controlIsEnabled = true;
    }

    public void SetState(bool selected) {
        if (selected) {
            m_container.transform.localScale = SCALE_SELECTED;
            m_container.transform.localPosition = POSITION_NORMAL + POSITION_SELECTED;
            m_selectShine.SetActive(true);
            m_selectShadow.SetActive(false);
            // Disabling the button stops the selected frame from being clicked again until it is
            // deselected.
            m_artifactButton.controlIsEnabled = false;
        } else {
            m_container.transform.localScale = SCALE_NORMAL;
            m_container.transform.localPosition = POSITION_NORMAL;
            m_selectShine.SetActive(false);
            m_selectShadow.SetActive(true);
            m_artifactButton.controlIsEnabled = true;
        }
    }
}
