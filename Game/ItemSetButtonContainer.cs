/*
 * Holds Inspector-assigned references to a set button's child objects and exposes them as
 * read-only properties. Button is looked up with GetComponent on every access and returns the
 * UIButton on this same GameObject.
 */
using UnityEngine;

class ItemSetButtonContainer : MonoBehaviour
{
    [SerializeField]
    private GameObject m_bonusSkillIcon;
    [SerializeField]
    private GameObject m_bonusItemIcon;
    [SerializeField]
    private PackedSprite m_attackIcon;
    [SerializeField]
    private PackedSprite m_attackTint;
    [SerializeField]
    private SpriteText m_buttonText;
    [SerializeField]
    private SpriteText m_buttonTextNew;
    [SerializeField]
    private UIPanel m_arrow;
    [SerializeField]
    private GameObject m_backgroundShine;

    public GameObject BonusItemIcon { get { return m_bonusItemIcon; } }
    public GameObject BonusSkillIcon { get { return m_bonusSkillIcon; } }
    public PackedSprite AttackIcon { get { return m_attackIcon; } }
    public PackedSprite AttackTint { get { return m_attackTint; } }
    public UIButton Button { get { return GetComponent<UIButton>(); } }
    public SpriteText ButtonText { get { return m_buttonText; } }
    public SpriteText ButtonTextNew { get { return m_buttonTextNew; } }
    public UIPanel Arrow { get { return m_arrow; } }
    public GameObject BackgroundShine { get { return m_backgroundShine; } }
}
