/*
 * One row of a language list. Init stores the language id as the row button's data, routes the
 * button's click to the language popup and draws the row as not chosen. SetChosen switches the row
 * between the choosable look and the active look.
 */
using UnityEngine;

public class LanguageListEntityBehaviour : MonoBehaviour {

    [SerializeField]
    private PackedSprite m_tick;

    [SerializeField]
    private SpriteText m_title;

    [SerializeField]
    private UIButton m_button;

    [SerializeField]
    private SpriteText m_buttonText;

    [SerializeField]
    private GameObject m_shade;

    /// <summary>
    /// Green for a language that can still be chosen; the active colour below is a translucent
    /// blue.
    /// </summary>
    private static readonly Color COLOR_BUTTON_CHOOSE = new Color(147f/255f, 177f/255f, 55f/255f);
    private static readonly Color COLOR_BUTTON_ACTIVE = new Color(89f/255f, 200f/255f, 221f/255f, 150f/255f);

    public UIButton Button { get { return this.m_button; } }

    public void Init(string title, int id, LanguagePopupBehaviour popup) {
        (this.m_button as AutoSpriteControlBase).Data = id;
        this.m_button.scriptWithMethodToInvoke = popup;
        this.m_title.Text = title;
        this.SetChosen(false);
    }

    public void SetChosen(bool tf) {
        this.m_tick.gameObject.SetActive(tf);
        this.m_shade.SetActive(tf);
        // When the row is chosen its label fades to 0.6 alpha and the button is disabled, so the
        // current language cannot be picked again.
        this.m_buttonText.Text = !tf ? "{language_choose}" : "{language_active}";
        this.m_buttonText.SetColor(new Color(this.m_buttonText.Color.r, this.m_buttonText.Color.g, this.m_buttonText.Color.b, !tf ? 1f : 0.6f));
        this.m_button.controlIsEnabled = !tf;
        this.m_button.SetColor(!tf ? COLOR_BUTTON_CHOOSE : COLOR_BUTTON_ACTIVE);
    }
}
