/*
 * Shows one artifact inside a loaded icon and a rarity frame and reports clicks on it. Display
 * stores the artifact and effect flag, sets the frame, starts the icon load and points the
 * component's UIButton at itself. The load callback adapts the icon from m_currentArtifact as it
 * is when the callback runs. OnIconButton passes the stored artifact to OnArtifactIconClicked.
 */
using System;
using SOLNOZO.Model;
using UnityEngine;

public class ArtifactCraftingSpecialIconBehaviour : MonoBehaviour
{
    // ------------------------------------
    // Serialized properties
    // -----------------------------------
    [SerializeField]
    private SpriteLoader m_artifactIconLoader;

    [SerializeField]
    private ItemFrameBehaviour m_iconFrame;

    // -------------------
    // Private properties
    // -------------------

    // Button
    private UIButton m_artifactButton;

    private Artifact m_currentArtifact;
    private ArtifactIconBehaviour m_artifactIcon;
    private bool m_showEffect;

    // -------------------
    // Events
    // -------------------
    public Action<Artifact> OnArtifactIconClicked; 
    // -------------------
    // Public methods
    // -------------------

    public void Display(Artifact artifact, bool showEffect = true)
    {
        this.m_currentArtifact = artifact;
        this.m_showEffect = showEffect;
        this.m_artifactIconLoader.Load(OnArtifactIconLoaded);
        this.m_iconFrame.SetFrameType(m_currentArtifact.GetRarity());
        
        m_artifactButton = GetComponent<UIButton>();
        m_artifactButton.scriptWithMethodToInvoke = this;
    }

    // -------------------
    // Private methods
    // -------------------

    private void OnArtifactIconLoaded(GameObject icon)
    {
        m_artifactIcon = icon.GetComponent<ArtifactIconBehaviour>();
        // A loaded object without ArtifactIconBehaviour is left unadapted.
        if (m_artifactIcon == null)
        {
            return;
        }
        
        m_artifactIcon.AdaptSprites(m_currentArtifact);
        // Effects are only hidden, never re-shown here, when showEffect is false.
        if (!m_showEffect)
        {
            m_artifactIcon.HideEffectSprites();
        }
    }

    private void OnIconButton()
    {
        // Clicks before any subscriber is attached are ignored.
        if (this.OnArtifactIconClicked != null)
        {
            this.OnArtifactIconClicked.Invoke(m_currentArtifact);
        }
    }
}
