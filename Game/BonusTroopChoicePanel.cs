/*
 * Offers a choice of what to do with received bonus troops: send them to boats or taverns, turn
 * them into resources, or discard them. Each of the three Display overloads takes troops in a
 * different shape: a type-to-amount dictionary, an online bonus, or a bonus list. Each overload
 * sorts the troops into beer, nectar and zero-size groups and hands over to FinalizeDisplay.
 * FinalizeDisplay refreshes the icon row, decides each option's availability from player data, and
 * rewires every button to close the panel and then run the caller's callback. The close button
 * appears only when a cancel callback is given.
 */
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

class BonusTroopChoicePanel : GenericPopupBehaviour
{
    [SerializeField]
    UIButton m_buttonBoats;

    [SerializeField]
    UIButton m_buttonTaverns;

    [SerializeField]
    UIButton m_buttonResources;

    [SerializeField]
    UIButton m_buttonDiscard;

    [SerializeField]
    BonusTroopOption m_optionBoats;

    [SerializeField]
    BonusTroopOption m_optionTaverns;

    [SerializeField]
    BonusTroopOption m_optionResources;

    [SerializeField]
    BonusTroopOption m_optionDiscard;

    [SerializeField]
    GameObject m_topPanel;

    [SerializeField]
    BonusTroopIcon[] m_troopIcons;

    /// <summary>
    /// Half the icon spacing, negated, taken from the second icon's x. With the second icon at x
    /// 100 this is -50. UpdateImages moves the top panel by this much per extra icon to keep the
    /// row centered.
    /// </summary>
    float m_iconDistance;

    /// <summary>
    /// Troop groups rebuilt by every Display call. Beer and nectar troops go into the distribution
    /// and resource checks. Zero-size troops are only shown as icons.
    /// </summary>
    List<TroopBonusElement> m_beerTroopBonus;
    List<TroopBonusElement> m_nectarTroopBonus;
    List<TroopBonusElement> m_zeroSizeTroopBonus;

    public void Start()
    {
        // At least two icons are needed to measure spacing. With fewer, the distance stays 0 and
        // the panel is not shifted.
        if (m_troopIcons.Length > 1)
        {
            m_iconDistance = m_troopIcons[1].transform.localPosition.x * -0.5f;
        }
        base.Start();
    }

    /// <summary>
    /// Keys are troop types and values are amounts.
    /// </summary>
    public void Display(Dictionary<int, int> bonusTroops, EZValueChangedDelegate onBoats, EZValueChangedDelegate onTaverns, EZValueChangedDelegate onResources, EZValueChangedDelegate onDiscard, EZValueChangedDelegate onCancel = null)
    {
        m_beerTroopBonus = new List<TroopBonusElement>();
        m_nectarTroopBonus = new List<TroopBonusElement>();
        m_zeroSizeTroopBonus = new List<TroopBonusElement>();
        foreach(KeyValuePair<int, int> troopData in bonusTroops)
        {
            TroopStats stats = WorldStats.GetInstance().GetTroopStats(troopData.Key);
            TroopBonusElement bonusElement = new TroopBonusElement(stats, troopData.Value);
            // Size is checked first, so a zero-size troop goes to the zero-size group even if it
            // is a nectar tavern unit.
            if (stats.GetSize() == 0)
            {
                m_zeroSizeTroopBonus.Add(bonusElement);
            }
            else if (stats.IsNectarTavernUnit())
            {
                m_nectarTroopBonus.Add(bonusElement);
            }
            else
            {
                m_beerTroopBonus.Add(bonusElement);
            }
        }

        FinalizeDisplay(onBoats, onTaverns, onResources, onDiscard, onCancel);
    }

    /// <summary>
    /// Only entries that are TroopBonus are used; any other bonus kind is ignored.
    /// </summary>
    public void Display (OnlineBonusStats onlineBonus, EZValueChangedDelegate onBoats, EZValueChangedDelegate onTaverns, EZValueChangedDelegate onResources, EZValueChangedDelegate onDiscard, EZValueChangedDelegate onCancel = null)
    {
        m_beerTroopBonus = new List<TroopBonusElement>();
        m_nectarTroopBonus = new List<TroopBonusElement>();
        m_zeroSizeTroopBonus = new List<TroopBonusElement>();
        for (int i = 0; i < onlineBonus.Bonuses.Length; ++i)
        {
            TroopBonus b = onlineBonus.Bonuses[i] as TroopBonus;
            if (b != null)
            {
                TroopStats stats = WorldStats.GetInstance().GetTroopStats(b.Troop);
                TroopBonusElement bonusElement = new TroopBonusElement(stats, b.Amount);
                if (stats.GetSize() == 0)
                {
                    m_zeroSizeTroopBonus.Add(bonusElement);
                }
                else if (stats.IsNectarTavernUnit())
                {
                    m_nectarTroopBonus.Add(bonusElement);
                }
                else
                {
                    m_beerTroopBonus.Add(bonusElement);
                }
            }
        }

        FinalizeDisplay(onBoats, onTaverns, onResources, onDiscard, onCancel);
    }

    /// <summary>
    /// Same grouping as the other overloads, over a plain list; non-troop bonuses are skipped.
    /// </summary>
    public void Display(List<Bonus> bonusTroops, EZValueChangedDelegate onBoats, EZValueChangedDelegate onTaverns, EZValueChangedDelegate onResources, EZValueChangedDelegate onDiscard, EZValueChangedDelegate onCancel = null)
    {
        m_beerTroopBonus = new List<TroopBonusElement>();
        m_nectarTroopBonus = new List<TroopBonusElement>();
        m_zeroSizeTroopBonus = new List<TroopBonusElement>();
        for (int i = 0; i < bonusTroops.Count; ++i)
        {
            TroopBonus b = bonusTroops[i] as TroopBonus;
            if (b != null)
            {
                TroopStats stats = WorldStats.GetInstance().GetTroopStats(b.Troop);
                TroopBonusElement bonusElement = new TroopBonusElement(stats, b.Amount);
                if (stats.GetSize() == 0)
                {
                    m_zeroSizeTroopBonus.Add(bonusElement);
                }
                else if (stats.IsNectarTavernUnit())
                {
                    m_nectarTroopBonus.Add(bonusElement);
                }
                else
                {
                    m_beerTroopBonus.Add(bonusElement);
                }
            }
        }

        FinalizeDisplay(onBoats, onTaverns, onResources, onDiscard, onCancel);
    }

    void FinalizeDisplay (EZValueChangedDelegate onBoats, EZValueChangedDelegate onTaverns, EZValueChangedDelegate onResources, EZValueChangedDelegate onDiscard, EZValueChangedDelegate onCancel = null)
    {
        // Panels are updated before the buttons are wired, so availability reflects the troops
        // just grouped.
        UpdatePanels();

        // SetValueChangedDelegate replaces any earlier delegate, so repeated Display calls do not
        // stack callbacks. OnClose is registered ahead of each caller callback added below.
        m_buttonBoats.SetValueChangedDelegate(OnClose);
        m_buttonTaverns.SetValueChangedDelegate(OnClose);
        m_buttonResources.SetValueChangedDelegate(OnClose);
        m_buttonDiscard.SetValueChangedDelegate(OnClose);
        m_buttonBoats.AddValueChangedDelegate(onBoats);
        m_buttonTaverns.AddValueChangedDelegate(onTaverns);
        m_buttonResources.AddValueChangedDelegate(onResources);
        m_buttonDiscard.AddValueChangedDelegate(onDiscard);

        // Without a cancel callback the close button is hidden, so one of the four options must be
        // picked.
        if (onCancel != null)
        {
            CloseButton.SetActive(true);
            CloseButton.GetComponent<UIButton>().SetValueChangedDelegate(OnClose);
            CloseButton.GetComponent<UIButton>().AddValueChangedDelegate(onCancel);
        }
        else
        {
            CloseButton.SetActive(false);
        }
        
        // Calls the base class's parameterless Display.
        Display();
    }

    public void OnClose(IUIObject button)
    {
        Close();
    }

    public void UpdatePanels()
    {
        UpdateImages();
        UpdateBoats();
        UpdateTaverns();
        UpdateResources();
    }

    public void UpdateImages()
    {
        // Icons are filled in the order beer, nectar, zero-size, and the rest are hidden. For
        // example, with 2 beer, 1 nectar and 1 zero-size troop, slots 0–1, 2 and 3 are used. The
        // panel moves to x = distance*3, which is -150 with a distance of -50.
        int beerTroops = m_beerTroopBonus.Count;
        int nectarTroops = m_nectarTroopBonus.Count;
        int zeroTroops = m_zeroSizeTroopBonus.Count;
        m_topPanel.transform.localPosition = new Vector3((m_iconDistance*(beerTroops+nectarTroops+zeroTroops - 1)), m_topPanel.transform.localPosition.y,
            m_topPanel.transform.localPosition.z);
        for(int i =0;i<beerTroops;i++)
        {
            m_troopIcons[i].gameObject.SetActive(true);
            m_troopIcons[i].Init(m_beerTroopBonus[i]);
        }

        for (int i = 0; i < nectarTroops; i++)
        {
            m_troopIcons[beerTroops + i].gameObject.SetActive(true);
            m_troopIcons[beerTroops +i].Init(m_nectarTroopBonus[i]);
        }

        for (int i = 0; i < zeroTroops; i++)
        {
            m_troopIcons[beerTroops + nectarTroops + i].gameObject.SetActive(true);
            m_troopIcons[beerTroops + nectarTroops + i].Init(m_zeroSizeTroopBonus[i]);
        }

        for (int i = (beerTroops + nectarTroops + zeroTroops); i < m_troopIcons.Length; i++)
        {
            m_troopIcons[i].gameObject.SetActive(false);
        }
    }

    public void UpdateBoats()
    {
        // The returned flag alone decides whether the boats option is enabled.
        bool allPlaced = GameManager.GetPlayerData().DistributeTroopsToBoats(m_beerTroopBonus, m_nectarTroopBonus, false);
        m_optionBoats.Enable(allPlaced);
    }

    public void UpdateTaverns()
    {
        // The returned flag alone decides whether the taverns option is enabled.
        bool allPlaced = GameManager.GetPlayerData().DistributeTroopsToTaverns(m_beerTroopBonus, m_nectarTroopBonus, false);
        m_optionTaverns.Enable(allPlaced);
    }

    public void UpdateResources()
    {
        Player playerData = GameManager.GetPlayerData();
        // Each group's value is training cost times amount, summed per type. For example, 3 troops
        // costing 50 each give 150. Nectar troops count only when the player has nectar.
        int beerValue = 0;
        int nectarValue = 0;
        for (int i = 0; i < m_beerTroopBonus.Count; i++)
        {
            beerValue += playerData.GetTroopUpgrade(m_beerTroopBonus[i].stats.GetType()).GetTrainingCost() * m_beerTroopBonus[i].amount;
        }
        for (int i = 0; i < m_nectarTroopBonus.Count; i++)
        {
            if (playerData.HasNectar())
            {
                nectarValue += playerData.GetTroopUpgrade(m_nectarTroopBonus[i].stats.GetType()).GetTrainingCost() * m_nectarTroopBonus[i].amount;
            }
        }

        // True when neither resource would gain anything. That happens with only zero-size troops,
        // or with only nectar troops when the player has no nectar. The option is then disabled
        // with the nectar message and no value.
        bool nectarTax = beerValue == 0 && nectarValue == 0;

        // True when each resource either gains nothing or already has its storage full. The option
        // is then disabled but still shows the value.
        bool overkill = ((beerValue == 0 || playerData.GetBeerCapacity() - playerData.GetBeer() == 0) &&
            (nectarValue == 0 || playerData.GetNectarCapacity() - playerData.GetNectar() == 0));

        // Beer 150 and nectar 40 give "150 $be$nl40 $ne". Beer alone gives "150 $be" and nectar
        // alone gives "40 $ne".
        string value = (beerValue <= 0 ? "" : beerValue + " $be" + (nectarValue <= 0 ? "" : "$nl")) + (nectarValue <= 0 ? "" : nectarValue + " $ne");

        if (nectarTax)
        {
            m_optionResources.Enable(false);
            m_optionResources.SetValue(null);
            m_optionResources.SetUnavailableText("{bonus_troops_resources_unavailable_nectar}");
        }
        else if (overkill)
        {
            m_optionResources.Enable(false);
            m_optionResources.SetValue(value);
            m_optionResources.SetUnavailableText("{bonus_troops_resources_unavailable_full}");
        }
        else
        {
            m_optionResources.Enable(true);
            m_optionResources.SetValue(value);
        }
    }
}
