/*
 * Shows a two-pane help popup: a scroll list of topic entries built once from the help text data,
 * and a second scroll list holding the body text of the chosen topic. Display turns a Page value
 * into a list index through the help data, highlights that entry, fills the title and text, and
 * scrolls the topic list to it. The highlighted entry is tracked in m_lastItemID; each selection
 * resets that entry before it enlarges and tints the new one. Start must run before Display,
 * because Start loads helpData.
 */
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;


public class HelpPopupBehaviour : GenericPopupBehaviour
{
	/// <summary>
	/// Display casts these values to int and passes them to helpData.GetIndex, so their order has
	/// to agree with that lookup rather than with list positions.
	/// </summary>
	public enum Page
	{
		Basics = 0,
		Village,
		BeerTroops,
		NectarTroops,
		Heroes,
		SpecialAttacks,
		Items,
		Battles,
		Guilds,
		Artifacts,
		FAQ,
		HeroTraining,
        GuildWars
	}
	
	[SerializeField] private GameObject m_helpItemPrefab;
	[SerializeField] private GameObject m_textPrefab;
    [SerializeField] private UIButton m_ForumButton;
	
	[SerializeField] private UIScrollList m_itemList;
	[SerializeField] private UIScrollList m_tekstList;
	
	[SerializeField] private SpriteText m_tittle;
    [SerializeField] private SpriteText m_forumText;

	/// <summary>
	/// Starts at 0, so the first selection resets entry 0 before it highlights the requested one;
	/// this needs the list to hold at least one entry.
	/// </summary>
	private int m_lastItemID = 0;
	/// <summary>
	/// Set only at the end of InitializeItemList, so the topic list is built on the first Display
	/// and reused by later calls.
	/// </summary>
	private bool m_initialized = false;
	private HelpTextsData helpData;
	
	// Use this for initialization
	public void Start ()
	{
        // Lets this popup's button call methods such as Forum on this script; it is assigned
        // before base.Start runs.
        m_ForumButton.scriptWithMethodToInvoke = this;
		base.Start();
		// Display, SetTexts and SetUpHelpItem all read helpData, so nothing can be shown before
		// Start has run.
		helpData = WorldStats.GetInstance().GetHelpTextsData();
	}
	
	public void Display(Page item)
	{
		// Close deactivates both lists, so each Display turns them back on before using them.
		m_itemList.gameObject.SetActive(true);
		m_tekstList.gameObject.SetActive(true);
		
		// On first display time, initialize item list.
		if (!m_initialized)
		{
			InitializeItemList();
		}
		
		// Set page
		int index = helpData.GetIndex((int)item);
		SetHelpItem(index);
		
		// Center focus on automatically selected item.
		m_itemList.ScrollToItem(index, 0.5f);
	
		Display();	
		// Aligns the list cameras right away; AdjustCameras repeats the same alignment after a
		// delay.
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List2), m_itemList);
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), m_tekstList);		
		MonoBehaviorExt.StartSecureCoroutine(this, AdjustCameras(), null);
	}

	// Work around for problem when list camera renders incorrectly if top borders are changed too close to UIscrollList.Show method call.
	private IEnumerator AdjustCameras()
	{
		// Waits half a second after Display, then repeats the two alignments made there.
		yield return new WaitForSeconds(0.5f);
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List2), m_itemList);
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), m_tekstList);		
	}
	
	private void SetHelpItem(int itemID)
	{
		// The previous entry is reset first, because SetHelpItemToSelected overwrites
		// m_lastItemID. Selecting the same entry again resets it and then highlights it again.
		SetHelpItemToNormal(m_lastItemID);
		SetHelpItemToSelected(itemID);
	}
	
	private void SetHelpItemToNormal(int itemID)
	{
		IUIListObject item = m_itemList.GetItem(itemID);
		item.transform.localScale = Vector3.one;
		item.transform.GetComponentInChildren<SpriteText>().Color = Color.white;
		item.transform.FindChild("Selection").gameObject.SetActive(false);
	}
	
	private void SetHelpItemToSelected(int itemID)
	{
		IUIListObject item = m_itemList.GetItem(itemID);
		// The chosen entry is drawn 10% larger with yellow text. SetHelpItemToNormal undoes both
		// changes and hides the "Selection" child.
		item.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
		item.transform.GetComponentInChildren<SpriteText>().Color = Color.yellow;
		
		m_lastItemID = itemID;

		SetTexts(itemID);
		item.transform.FindChild("Selection").gameObject.SetActive(true);
	}
	
	private void SetTexts(int itemID)
	{
		m_tittle.SetText(helpData.GetTitle(itemID));
		
		// The text pane only ever holds one item: it is cleared, one text prefab is filled with
		// the topic body, and the view scrolls back to the top.
		m_tekstList.ClearList(true);
		GameObject text = (GameObject)Instantiate(m_textPrefab);
		text.GetComponent<SpriteText>().SetText(helpData.GetText(itemID));
		m_tekstList.AddItem(text);
		m_tekstList.ScrollListTo(0f);
	}
	
	private void InitializeItemList()
	{
		m_itemList.ClearList(true);
		// Creates one entry per help item in data order. Entry i's radio button stores i as Data,
		// and ItemSelectedCallback reads it back as the index.
		for (int i = 0; i < helpData.ItemsCount(); i++)
		{
			UIListItemContainer item = (UIListItemContainer)m_itemList.CreateItem(m_helpItemPrefab);
			item.gameObject.SetActive(true);
			SetUpHelpItem(i, item.gameObject);
			
			UIRadioBtn radioBtn = item.GetComponentInChildren<UIRadioBtn>() as UIRadioBtn;
			radioBtn.Data = i;
			radioBtn.methodToInvoke = "ItemSelectedCallback";
			radioBtn.SetValueChangedDelegate(ItemSelectedCallback);
		}
		
		m_initialized = true;
	}
	
	private void SetUpHelpItem(int itemID, GameObject itemGO)
	{
		itemGO.transform.FindChild("DescriptionTitle").GetComponent<SpriteText>().SetText(helpData.GetTitle(itemID));
		
		LevelSwitcherBehaviour sb = itemGO.transform.FindChild("IconUI2").GetComponent<LevelSwitcherBehaviour>();
		
		int iconId = helpData.GetIcon(itemID);
		// Icon ids 1 to 9 pick frames 0 to 8 of the IconUI2 switcher, and id 31 picks its frame 9.
		// Id 10 turns on the AxeIcon child instead. Ids 11 to 30 use another child switcher
		// (HeroIcon, CharacterIcon, NectarIcon or GuildIcon); for example, id 25 gives GuildIcon
		// frame 25 - 16 = 9. Any other id leaves the icon as it is in the prefab.
		switch (iconId)
		{
		case 1:
			sb.ChangeSpriteFrame(0);
			break;
		case 2:
			sb.ChangeSpriteFrame(1);
			break;
		case 3:
			sb.ChangeSpriteFrame(2);
			break;
		case 4:
			sb.ChangeSpriteFrame(3);
			break;
		case 5:
			sb.ChangeSpriteFrame(4);
			break;
		case 6:
			sb.ChangeSpriteFrame(5);
			break;
		case 7:
			sb.ChangeSpriteFrame(6);
			break;
		case 8:
			sb.ChangeSpriteFrame(7);
			break;
		case 9:
			sb.ChangeSpriteFrame(8);
			break;
		case 10:
            itemGO.transform.FindChild("AxeIcon").gameObject.SetActive(true);
			break;
		case 11:
			sb = itemGO.transform.FindChild("HeroIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(0);
			break;
		case 12:
			sb = itemGO.transform.FindChild("CharacterIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(0);
			break;	
		case 13:
			sb = itemGO.transform.FindChild("HeroIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(1);
			break;
		case 14:
			sb = itemGO.transform.FindChild("NectarIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(0);
			break;
		case 15:
			sb = itemGO.transform.FindChild("NectarIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(1);
			break;
		case 16:
			sb = itemGO.transform.FindChild("GuildIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(0);
			break;
		case 17:
			sb = itemGO.transform.FindChild("GuildIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(1);
			break;
		case 18:
			sb = itemGO.transform.FindChild("GuildIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(2);
			break;
		case 19:
			sb = itemGO.transform.FindChild("GuildIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(3);
			break;
		case 20:
			sb = itemGO.transform.FindChild("GuildIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(4);
			break;
		case 21:
			sb = itemGO.transform.FindChild("GuildIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(5);
			break;
		case 22:
			sb = itemGO.transform.FindChild("GuildIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(6);
			break;
		case 23:
			sb = itemGO.transform.FindChild("GuildIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(7);
			break;
		case 24:
			sb = itemGO.transform.FindChild("GuildIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(8);
			break;
		case 25:
			sb = itemGO.transform.FindChild("GuildIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(9);
			break;
		case 26:
			sb = itemGO.transform.FindChild("GuildIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(10);
			break;
		case 27:
			sb = itemGO.transform.FindChild("GuildIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(11);
			break;
		case 28:
			sb = itemGO.transform.FindChild("GuildIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(12);
			break;
		case 29:
			sb = itemGO.transform.FindChild("GuildIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(13);
			break;
		case 30:
			sb = itemGO.transform.FindChild("GuildIcon").GetComponent<LevelSwitcherBehaviour>();
			sb.ChangeSpriteFrame(14);
			break;
		case 31:
			sb.ChangeSpriteFrame(9);
			break;
		}
	}
	
	private void ItemSelectedCallback(IUIObject obj)
	{
		// Ignores radio-button changes that arrive while the popup is inactive.
		if (this.gameObject.activeSelf)
		{
			// Data holds the index that InitializeItemList stored for this entry.
			SetHelpItem((int)((UIRadioBtn)obj).data);
		}
	}
    
    public void Forum()
    { 
        // Opens a fixed forum page outside the game through Application.OpenURL.
        Application.OpenURL("https://game-community.example/forum/index.php");
    }
    
    public override void Close()
    {
        // Hides both lists before the base close; Display turns them on again.
        m_itemList.gameObject.SetActive(false);
        m_tekstList.gameObject.SetActive(false);
        base.Close ();
    }
}
