/*
 * Shows a multi-step help popup in a ColoredBubble. Display finds the named popup's steps, enables
 * the click collider and shows the first step. Each click dismisses the bubble, and when the
 * dismiss transition ends, StepEvent shows the next step. The popup is marked seen and the
 * collider turned off when steps run out, when the popup is unknown, or when the player has
 * already seen it and the call was not forced.
 */
using UnityEngine;
using SOLNOZO.Model;

public class PopupHelpBehaviour : MonoBehaviour
{
	[SerializeField]
	private ColoredBubble m_coloredBubble;
	[SerializeField]
	private BoxCollider m_collider;
	
	private PopupHelpStats m_currentStats;
	private int m_activeStep;
    private bool m_forced;

	private string StripNonLettersDigits(string input)
	{
		var sb = new System.Text.StringBuilder(input.Length);

		for (var i = 0; i < input.Length; ++i)
		{
			if (System.Char.IsLetterOrDigit(input[i]))
				sb.Append(input[i]);
		}

		return sb.ToString();
	}
	
	public void Display(string popupName, bool forced = false) 
    {
		// Lookup keys hold only letters and digits, so "Shop Help!" is looked up as "ShopHelp".
		popupName = StripNonLettersDigits(popupName);
		m_collider.enabled = true;
		m_currentStats = WorldStats.GetInstance().GetPopupHelpStats(popupName);
        m_forced = forced;
		m_activeStep = 0;
		Step();
	}

	private void Step() 
    {
		Player player = GameManager.GetPlayerData();

        if (m_currentStats == null ||
			m_currentStats.Nodes.Count <= m_activeStep  ||
			(!m_forced && player != null && player.PopupHelpSeen[m_currentStats.SerializeID])) 
        {
			// Every finishing path marks the popup seen, including after the last step of a forced
			// showing.
			if (player != null && m_currentStats != null) {
				player.PopupHelpSeen[m_currentStats.SerializeID] = true;
			}

			m_collider.enabled = false;
			return;
		}	   
	
		PopupHelpNodeStats stats = m_currentStats.Nodes[m_activeStep];	
		
		m_coloredBubble.transform.localPosition = (Vector2)stats.Position;
		// stats.Arrow is the perimeter position that ColoredBubble uses to place the arrow.
		m_coloredBubble.SetSize(stats.Size, stats.Arrow);
		m_coloredBubble.Text = stats.Text;
		m_coloredBubble.gameObject.GetComponent<UIPanel>().BringIn();		

		// Advanced after showing, so the next Step call takes the following node.
		m_activeStep++;
	}
	
	public void StepEvent(UIPanelBase panel, EZTransition transition) {
		Step();		
	}

	public void OnMouseDown() {
		UIPanel panel = m_coloredBubble.gameObject.GetComponent<UIPanel>();
		// Ignoring clicks during a transition stops extra clicks from queuing more step advances.
		if (panel.IsTransitioning) return;

		panel.Dismiss();
		panel.AddTempTransitionDelegate(StepEvent);
	}
}
