/*
 * Holds Inspector-assigned references for an item set frame: the special item slots and their
 * locks, the bonus icons, info and item buttons and text, the attack icon, tint and name, and the
 * set name. The properties are read-only, but the two array properties return the stored arrays
 * themselves rather than copies, so changes made through them alter this component's arrays.
 */
using UnityEngine;

public class ItemSetFrameContainer : MonoBehaviour
{
    [SerializeField]
    private GameObject[] m_specialItemList;
    [SerializeField]
    private GameObject[] m_locks;

    [SerializeField]
    private GameObject m_bonusSkillIcon;
    [SerializeField]
    private GameObject m_bonusItemIcon;
    [SerializeField]
    private GameObject m_bonusInfoButton;
    [SerializeField]
    private UIButton m_bonusItemButton;
    [SerializeField]
    private SpriteText m_bonusText;
    [SerializeField]
    private PackedSprite m_attackIcon;
    [SerializeField]
    private PackedSprite m_attackTint;
    [SerializeField]
    private SpriteText m_attackNameText;
    [SerializeField]
    private SpriteText m_setNameText;

    public GameObject[] SpecialItemList { get { return m_specialItemList; } }
    public GameObject[] Locks { get { return m_locks; } }

    public GameObject BonusSkillIcon { get { return m_bonusSkillIcon; } }
    public GameObject BonusItemIcon { get { return m_bonusItemIcon; } }
    public GameObject BonusInfoButton { get { return m_bonusInfoButton; } }
    public UIButton BonusItemButton { get { return m_bonusItemButton; } }
    public SpriteText BonusText { get { return m_bonusText; } }
    
    public PackedSprite AttackIcon { get { return m_attackIcon; } }
    public PackedSprite AttackTint { get { return m_attackTint; } }
    public SpriteText AttackNameText { get { return m_attackNameText; } }
    public SpriteText ItemSetNameText { get { return m_setNameText; } }
}
