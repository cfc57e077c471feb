/*
 * Shows the currently active artifact in a slot: its icon, a remaining-time label and a shine
 * effect when tapped. The icon prefab is loaded once through the sprite loader, then reused and
 * retinted for each artifact. Until it arrives, the loader's own children act as a placeholder.
 */
using SOLNOZO.Model;
using UnityEngine;

public class ActiveArtifactBehaviour : MonoBehaviour {
    [SerializeField] SpriteText m_timeLabel;
    [SerializeField] SpriteText m_timeLeft;

    [SerializeField] PackedSprite m_placeholderSprite;
    [SerializeField] int m_startFrame;

    [SerializeField] SpriteLoader m_artifactIconLoader;
    [SerializeField] UIButton m_iconButton;
    [SerializeField] GameObject m_iconShine;

    Artifact m_currentArtifact;
    public System.Action<Artifact> OnArtifactIconClicked;

    ArtifactIconBehaviour m_artifactIcon;

    private void Start() {
        m_placeholderSprite.SetFrame(0, m_startFrame);
        // Points the EZ GUI button's method invocation at this component, so its configured method
        // (such as OnIconButton) runs here.
        m_iconButton.scriptWithMethodToInvoke = this;

        ShowShine(false);
    }

    public void Display(Artifact artifact) {

        m_currentArtifact = artifact;

        ShowArtifactIcon(true);

        ShowTime(true);
        // Remaining milliseconds are divided by 1000 and cast to int, so 90500 ms is shown as 90
        // seconds.
        UpdateTime(WorldStats.ConvertSecondsToString((int)(m_currentArtifact.GetRemainingTime(GameManager.GetTimeNowInMiliseconds()) / 1000)));
    }

    public void Hide() {
        m_currentArtifact = null;
        ShowShine(false);

        ShowArtifactIcon(false);
        ShowTime(false);
    }

    private void ShowArtifactIcon(bool show) {
        ShowIconPlaceholder(show);

        if (show) {
            m_placeholderSprite.gameObject.SetActive(false);
            if(m_artifactIcon != null)
            {
                m_artifactIcon.gameObject.SetActive(true);
                m_artifactIcon.AdaptSprites(m_currentArtifact);
            }
            else
                m_artifactIconLoader.Load(OnArtifactIconLoaded);
        } else {
            m_placeholderSprite.gameObject.SetActive(true);
            if(m_artifactIcon != null) {
                m_artifactIcon.gameObject.SetActive(false);
            }
        }
    }

    private void ShowIconPlaceholder(bool show)
    {
        // Once the icon is cached, the loader's children are no longer toggled.
        if(m_artifactIcon != null)
            return;
        foreach(Transform child in m_artifactIconLoader.transform)
        {
            child.gameObject.SetActive(show);
        }
    }

    private void OnArtifactIconLoaded(GameObject icon)
    {
        m_artifactIcon = icon.GetComponent<ArtifactIconBehaviour>();
        // A loaded object without ArtifactIconBehaviour leaves the cache empty, so the next show
        // loads again.
        if(m_artifactIcon == null)
            return;
        m_artifactIcon.AdaptSprites(m_currentArtifact);
    }

    private void ShowTime(bool show) {
        m_timeLabel.gameObject.SetActive(show);
        m_timeLeft.gameObject.SetActive(show);
    }

    public void UpdateTime(string time) {
        m_timeLeft.Text = time;
    }

    public void OnIconButton() {
        // Clicks on an empty slot neither raise the event nor show the shine.
        if (m_currentArtifact != null) {
            if(OnArtifactIconClicked != null)
                OnArtifactIconClicked.Invoke(m_currentArtifact);
            ShowShine(true);
        }
    }

    public Artifact GetCurrentArtifact() { return m_currentArtifact; }

    public void ShowShine(bool show) {

        m_iconShine.SetActive(show);
    }
}
