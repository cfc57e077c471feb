/*
 * Shows one bonus troop as an icon whose sprite frame is its troop type minus one, with its
 * amount.
 */
using SOLNOZO.Model;
using UnityEngine;

public class BonusTroopIcon : MonoBehaviour
{
    [SerializeField]
    PackedSprite m_troopSprite;

    [SerializeField]
    SpriteText m_amount;
   
    public void Init (TroopBonusElement troop)
    {
        m_troopSprite.SetFrame(0, troop.stats.GetType() - 1);
        m_amount.SetText(troop.amount.ToString());
    }
}
