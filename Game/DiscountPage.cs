/*
 * Shows the current discount event on a tab page. Awake indexes DiscountDataArray by event type
 * and hides every icon. Init takes the cached discount event from GameManager. Show either hands
 * craft-pack discounts to CraftPackPage or toggles the Discount and NoDiscount panels and fills in
 * the icon, percentage and subtitle. Update counts down each frame and re-runs Show(true) once no
 * time is left. OkPressed closes the popup and opens the screen that matches the discount type.
 */
using System.Collections.Generic;
using UnityEngine;
using SOLNOZO.Model;

public class DiscountPage : Page
{
    [System.Serializable]
    public class DiscountData
    {
        public EventData.Type Type;
        public GameObject Icon;
        public string DiscountName;
    }
    
    public DiscountData[] DiscountDataArray;
    public GameObject Discount;
    public GameObject NoDiscount;
    public SpriteText PercentageOff;
    public SpriteText Subtitle;
    public SpriteText TimeRemaining;
    public UIButton OkButton;
    public CraftPackPopupBehaviour CraftPackPage;
    
    private EventData _eventData;
    private Dictionary<EventData.Type, DiscountData> _discountIcons = new Dictionary<EventData.Type, DiscountData>();
    
    #region Page interface
    public override bool Empty
    {
        // Because && binds tighter than ||, the page is empty when there is no event, when the
        // event has ended, or when its type has no DiscountData entry. The craft-pack type is the
        // exception, since CraftPackPage displays it instead.
        get { return _eventData == null || _eventData.HasEnded() || !_discountIcons.ContainsKey(_eventData.type) && _eventData.type != EventData.Type.Discount_Item_Craft_Pack; }
    }

    public void Awake()
    {
        foreach (var discTemp in DiscountDataArray)
        {
            // Indexer assignment means a repeated Type in the array replaces the earlier entry,
            // though every icon in the array is still hidden.
            _discountIcons[discTemp.Type] = discTemp;
            discTemp.Icon.SetActive(false);
        }
    }
    
    public override Page Init(TabbedPopupBehaviour parent)
    {
        _eventData = GameManager.Instance.CachedDiscountEventData;
        return base.Init(parent);
    }

    public void Show(EventData eventData)
    {
        _eventData = eventData;
        // The craft-pack branch leaves the Discount and NoDiscount panels untouched and delegates
        // all display to CraftPackPage.
        if (!Empty && eventData.type == EventData.Type.Discount_Item_Craft_Pack)
        {
            CraftPackPage.Init(Parent);
            CraftPackPage.Show(_eventData);
            base.Show(false);
            return;
        }
        Discount.SetActive(!Empty);
        NoDiscount.SetActive(Empty);
        if (Empty)
        {
            base.Show(false);
        }
        else
        {
            // SetupData runs only when the page is not empty, and because Empty checks for a
            // matching entry, every non-craft-pack type reaching it has one in _discountIcons.
            SetupData();
            base.Show(false);
        }
    }

    public override void Show(bool reload = false)
    {
        if (reload || _eventData == null)
        {
            Init(Parent);
        }
        Show(_eventData);
    }
    
    private void DisableAllIcons()
    {
        foreach (KeyValuePair<EventData.Type, DiscountData> pair in _discountIcons)
        {
            pair.Value.Icon.SetActive(false);
        }
    }
    
    private void SetupData()
    {
        DisableAllIcons();
        
        _discountIcons[_eventData.type].Icon.SetActive(true);
        
        // A lootMultiplier of 0.3 shows as "-30%"; the int cast truncates, so 0.255 shows as
        // "-25%".
        PercentageOff.Text = "-" + (int)(_eventData.lootMultiplier*100) + "%";
        Subtitle.SetText("{discount_subtitle}", "$discountAcc",
                                        "$nl" + _discountIcons[_eventData.type].DiscountName);

        //Speed up and auto rearm are used as toggles, so their buttons are set to invisible.
        OkButton.gameObject.SetActive(_eventData.type != EventData.Type.Discount_Acceleration && _eventData.type != EventData.Type.Discount_Auto_Rearm);
    }

    public void Update()
    {
        // With no event, timeLeft stays at -1, so each frame calls Show(true), which re-runs Init
        // to look for a new cached event.
        int timeLeft = -1;
        if (_eventData != null)
        {
            timeLeft = _eventData.SecondsLeftToEnd();
        }
        
        if (timeLeft <= 0)
        {
            Show(true);
        }
        else
        {
            TimeRemaining.Text = "$ex {time_left}: " + WorldStats.ConvertSecondsToString(timeLeft);
        }
    }
    
    public void OkPressed()
    {
        Parent.Close();
        // Discount types not matched below only close the popup.
        if (_eventData.type == EventData.Type.Discount_Craft_Item)
        {
            GenericPopupBehaviour.GetPopup("Item Craft Menu Panel").GetComponent<ItemCraftMenuPopupBehaviour>().
                    DisplayForDiscount();
        }
        else if (_eventData.type == EventData.Type.Discount_Craft_Artifact)
        {
            GenericPopupBehaviour.GetPopup("Artifact Crafting Panel").GetComponent<ArtifactCraftingPopupBehaviour>().
                    Display(GameManager.GetPlayerData().Artifacts);
        }
        else if (_eventData.type == EventData.Type.Discount_Gold)
        {
            ImportantGameObjectHolder.editUIManager.AddGold();
        }
        else if (_eventData.type == EventData.Type.Discount_Beer)
        {
            ImportantGameObjectHolder.editUIManager.AddBeer();
        }
        else if (_eventData.type == EventData.Type.Discount_Nectar)
        {
            ImportantGameObjectHolder.editUIManager.AddNectar();
        }
        else if (_eventData.type == EventData.Type.Discount_Protection)
        {
            ImportantGameObjectHolder.editUIManager.AddProtection();    
        }
        else if (_eventData.type == EventData.Type.Discount_Hero_Buy)
        {
            GenericPopupBehaviour.GetPopup("Asgard Gate Panel").GetComponent<HeroHotelPopupBehaviour>().DisplayForDiscount();
        }
        else if (_eventData.type == EventData.Type.Discount_All_Heroes)
        {
            GenericPopupBehaviour.GetPopup("Asgard Gate Panel").GetComponent<HeroHotelPopupBehaviour>().Display();
        }
    }
    #endregion Page Interface
}
