using UnityEngine;
using SOLNOZO.Model;

public class ArtifactIconLoader : MonoBehaviour {

    //------------------------------------------------------------------
    // MEMBERS
    //------------------------------------------------------------------
    [SerializeField] private SpriteText m_activeText = null;        // optional text to add inside the artifact to make the difference between "artifact_on_cooldown" and "artifact_active"

    private SpriteLoader m_spriteLoader;
    private ArtifactIconBehaviour m_artifactIcon;   // The current artifact icon instance
    private Artifact m_artifactRef;
    private bool m_showText;                // optional
    private bool m_showActiveText;          // Which label text are we showing?

	//------------------------------------------------------------------
	// GENERIC METHODS
	//------------------------------------------------------------------
    private void Start() {
        m_spriteLoader = GetComponent<SpriteLoader>();
    }

    public void LoadIcon(Artifact artifact, bool showText = false, bool activeText = true) {
        // Store data
        m_artifactRef = artifact;
        m_showText = showText;
        m_showActiveText = activeText;

        if(m_spriteLoader == null) {
            m_spriteLoader = GetComponent<SpriteLoader>();
        }

        // Load!
        m_spriteLoader.Load(OnIconLoaded);
    }

    private void OnIconLoaded(GameObject _go) {
        m_artifactIcon = _go.GetComponent<ArtifactIconBehaviour>();
        m_artifactIcon.AdaptSprites(m_artifactRef);

        // If we don't have the optional text, just exit
        if (m_activeText == null) return;

        // It does have, turn it on/off and set it's text
        m_activeText.gameObject.SetActive(m_showText);
        m_activeText.SetText(m_showActiveText ? "{artifact_active}" : "{artifact_on_cooldown}");
        m_activeText.transform.localScale = m_showActiveText ? Vector3.one : new Vector3(0.8f, 0.8f, 1f);
    }
}
