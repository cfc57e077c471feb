// ArtifactInfoBehaviour.cs
// 
// Contains all the necessary information about an player artifact.
// Used to display name, icon, description, duration and uses of individual artifacts in game or in the
// artifacts collection in the managers.
// 
// 

using UnityEngine;

using SOLNOZO.Model;

public class ArtifactInfoBehaviour : MonoBehaviour {
	
	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	// Controlling proportion
    private static readonly Color COLOR_VISIBLE = new Color(1f, 1f, 1f, 1f);
    private static readonly Color COLOR_BLURED =  new Color(1f, .7f, .4f, 1f);
	private const float ICONS_DISTANCE = 50.0f;
	private static readonly Vector3 DURATION_ACTIVE = new Vector3(0f, 52f, 0f);
	private static readonly Vector3 DURATION_INACTIVE = new Vector3(0f, 30f, 0f);

	//------------------------------------------------------------------//
	// MEMBERS															//
	//------------------------------------------------------------------//
	// Name + Description
	[Header("Name and Description")]
	[SerializeField] private SpriteText m_artifactName = null;
    [SerializeField] private SpriteText m_artifactRarity = null;
    [SerializeField] private SpriteText m_artifactDescription = null;
	[SerializeField] private SpriteText m_artifactShortDescription = null;

	// Icon
	[Header("Icon")]
	[SerializeField] private SpriteLoader m_artifactIconLoader = null;
    [SerializeField] private ItemFrameBehaviour m_iconFrame = null;
    [SerializeField] private GameObject m_iconShines = null;

	// Duration
	[Header("Duration")]
    [SerializeField] private SpriteText m_durationLabel = null;
    [SerializeField] private SpriteText m_durationTime = null;
    [SerializeField] private UIProgressBar m_durationBar = null;

	// Usages
	[Header("Uses Left")]
	[SerializeField] private GameObject m_usesUnlimited = null;
    [SerializeField] private GameObject m_usesIcons = null;
	[SerializeField] private PackedSprite[] m_usesLeft = null;

	// Internal
	private Artifact m_currentArtifact;
	private ArtifactIconBehaviour m_artifactIcon;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	public void Display(Artifact artifact) {
		// Setup data
		m_currentArtifact = artifact;

		// Load icon
		m_artifactIconLoader.Load(OnArtifactIconLoaded);

		// Icon frame + shine
		m_iconFrame.SetFrameType(m_currentArtifact.GetRarity());
		if(m_iconShines != null) {
			m_iconShines.SetActive(m_currentArtifact.IsActive(GameManager.GetTimeNowInMiliseconds()));
		}

		// Update the different pieces of information
		UpdateDescription();
		UpdateTime();
		UpdateUses();
	}

    private void OnArtifactIconLoaded(GameObject _icon) {
	    m_artifactIcon = _icon.GetComponent<ArtifactIconBehaviour>();
        if (m_artifactIcon == null) return;

	    m_artifactIcon.AdaptSprites(m_currentArtifact);
    }

	private void UpdateDescription() {
		// Localized loca key name 
		m_artifactName.SetText(m_currentArtifact.GetName());
		if(m_artifactDescription != null) m_artifactDescription.SetText(m_currentArtifact.GetDescription(), m_currentArtifact.GetDescriptionTags());
		if(m_artifactShortDescription != null) m_artifactShortDescription.SetText(m_currentArtifact.GetDescription(), m_currentArtifact.GetDescriptionTags());
		m_artifactRarity.Text = "{item_rarity_" + m_currentArtifact.GetRarity() + "}";
        m_artifactRarity.Color = Item.TEXT_COLOR[(int)m_currentArtifact.GetRarity()+1];	// First one not considered, real items first rarity value is '0'
	}
	
	public void UpdateTime() {
        // If no current artifact, nothing to do here
        if (m_currentArtifact == null || m_currentArtifact.IsNew()) return;

        // Depends whether it's a special artifact or a normal one
        if (m_currentArtifact.IsSpecial()) {
		    m_durationLabel.Text = "{artifact_cooldown}";
        } else {
		    m_durationLabel.Text = "{artifact_duration}";
        }
		
		// Get current time in milliseconds
		long timeInMs = GameManager.GetTimeNowInMiliseconds();
		
        // Active or on cooldown
		if (m_currentArtifact.IsActive(timeInMs) || m_currentArtifact.IsOnCooldown(timeInMs)) {
			// Artifact is active, show remaining 
			// Time
			int seconds = (int)(m_currentArtifact.GetRemainingTime(timeInMs) / 1000);
			m_durationTime.Text = WorldStats.ConvertSecondsToString(seconds);
			
			// Bar
			if (m_durationBar.IsHidden()) {
				// Aside from showing the bar, update the foreground text position
				m_durationBar.Hide(false);
				m_durationLabel.transform.localPosition = DURATION_ACTIVE;
				m_durationTime.transform.localPosition = -DURATION_ACTIVE;
			}

			m_durationBar.Value = seconds / (float)(m_currentArtifact.GetDuration() / 1000);
		} else {
            // Not active, show duration
			// Time
			m_durationTime.Text = WorldStats.ConvertSecondsToString((int)(m_currentArtifact.GetDuration() / 1000));
			
			// Hide Bar
			if (!m_durationBar.IsHidden()) {
				// Aside from hiding the bar, update the foreground text position
				m_durationBar.Hide(true);
				m_durationLabel.transform.localPosition = DURATION_INACTIVE;
				m_durationTime.transform.localPosition = -DURATION_INACTIVE;
			}
		}
	}
	
	public void UpdateUses() {
        // If no current artifact, nothing to do here
        if (m_currentArtifact == null || m_currentArtifact.IsNew()) return;

		if (m_currentArtifact.IsSpecial()) {
			// Special artifacts have (by definition) unlimited uses
			m_usesIcons.SetActive(false);
			m_usesUnlimited.SetActive(true);
		} else {
			m_usesUnlimited.SetActive(false);
			m_usesIcons.SetActive(true);

			// Get some basic data
			int usesLeft = m_currentArtifact.GetUsesLeft();
			int maxUses = m_currentArtifact.GetMaxUses();

			// Place the icons on the gorgeous line
			int i = 0;
			float posX;
			for(; i < m_usesLeft.Length; i++) {
				if(i >= maxUses) {
					// Disable
					m_usesLeft[i].gameObject.SetActive(false);
				} else {
					posX = (-0.5f * (maxUses - 1) + i) * ICONS_DISTANCE; 
					m_usesLeft[i].transform.localPosition = new Vector3(posX, -25, m_usesLeft[i].transform.localPosition.z);
					m_usesLeft[i].transform.localScale = Vector3.one * 2.0f;
					m_usesLeft[i].gameObject.SetActive(true);
					m_usesLeft[i].SetFrame(0, (usesLeft > i) ? 0 : 1);	// If still have usages left
					m_usesLeft[i].SetColor(COLOR_VISIBLE);
				}
			}

			// If we have usages left and the artifact is active, animate the current one
			if (m_currentArtifact.IsActive(GameManager.GetTimeNowInMiliseconds()) && usesLeft > -1 && usesLeft < m_usesLeft.Length) {
				float val = Mathf.Sin(3.0f * Time.time) * 0.2f + 2.1f;
				m_usesLeft[usesLeft].transform.localScale = val * Vector3.one;
				m_usesLeft[usesLeft].SetFrame(0, 0);
				m_usesLeft[usesLeft].SetColor(COLOR_BLURED);
			}
		}
	}
}
