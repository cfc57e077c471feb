/*
 * Turns on the offer icon that matches the event's discount type and turns the others off, then
 * passes the end time and time format to the base side-button setup. Each icon is set on every
 * call, so reusing a button for a different event clears the previous icon.
 */
using UnityEngine;

public class EventDiscoutButtonController : SideButtonController {

    [SerializeField]
    private GameObject m_craftIcon;

    [SerializeField]
    private GameObject m_accelerationIcon;

    [SerializeField]
    private GameObject m_goldIcon;

    [SerializeField]
    private GameObject m_beerIcon;

    [SerializeField]
    private GameObject m_nectarIcon;

    [SerializeField]
    private GameObject m_rearmTrapIcon;

    [SerializeField]
    private GameObject m_protectionIcon;

    [SerializeField]
    private GameObject m_HeroesIcon;

    [SerializeField]
    private GameObject m_craftingPackIcon;

    public void Init(EventData data, long endTimeMillis, string timeFormat) {
        // Item and artifact crafting discounts share one icon.
        this.m_craftIcon.SetActive(data.type == EventData.Type.Discount_Craft_Item || data.type == EventData.Type.Discount_Craft_Artifact);
        this.m_accelerationIcon.SetActive(data.type == EventData.Type.Discount_Acceleration);
        this.m_goldIcon.SetActive(data.type == EventData.Type.Discount_Gold);
        this.m_beerIcon.SetActive(data.type == EventData.Type.Discount_Beer);
        this.m_nectarIcon.SetActive(data.type == EventData.Type.Discount_Nectar);
        this.m_rearmTrapIcon.SetActive(data.type == EventData.Type.Discount_Auto_Rearm);
        this.m_protectionIcon.SetActive(data.type == EventData.Type.Discount_Protection);
        // Both hero discount types, all heroes and single hero purchase, share the heroes icon.
        this.m_HeroesIcon.SetActive(data.type == EventData.Type.Discount_All_Heroes || data.type == EventData.Type.Discount_Hero_Buy);
        this.m_craftingPackIcon.SetActive(data.type == EventData.Type.Discount_Item_Craft_Pack);
        // This calls the base overload without the event data, so the icons must be set before it
        // runs and do not depend on it.
        this.Init(endTimeMillis, timeFormat);

    }
}
