/*
 * Displays one selectable country row: Init puts the id in the button's data and sets the label,
 * and SetChosen marks the current choice.
 */
using UnityEngine;

public class CountryListEntityBehaviour : MonoBehaviour
{
	
	private static readonly Color COLOR_TEXT_DEFAULT		= new Color(1f, 1f, 1f);
	private static readonly Color COLOR_TEXT_ACTIVE		= new Color(89f/255f, 200f/255f, 221f/255f, 1f);
	
	[SerializeField] private SpriteText m_title = null;
	[SerializeField] private UIButton m_button;
	[SerializeField] private GameObject m_shade;
	
	
	public UIButton Button {
		get {
			return this.m_button;
		}
	}
    
	public void Init(string title, int id)
	{
        m_button.Data   = id;
		m_title.Text	= title;
	}
	
	/// <summary>
	/// A chosen row shows the shade, takes the highlight colour and stops taking clicks; passing
	/// false restores all three.
	/// </summary>
	public void SetChosen(bool tf) {
		m_shade.SetActive(tf);
		m_title.SetColor( (tf) ? COLOR_TEXT_ACTIVE : COLOR_TEXT_DEFAULT);
		m_button.controlIsEnabled = !tf;
	}
}
