/*
 * Shows a guild's members in three ranked lists (wars, donations, PvP), one page at a time, all
 * built from a single member list fetched over the network. Display stores the guild id, hides the
 * current page and registers PanelTransitionEnd. PanelTransitionEnd requests the data, and the
 * completion handler stores the list and calls ShowPage, which runs the matching Fill method. Each
 * Fill method sorts the shared list in place by its page's sort field, resizes the scroll list to
 * the member count, writes one row per member and scrolls toward the current player's row. Tab and
 * sort buttons carry their page number or sort value in their data field, and the handlers read it
 * back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using SOLNOZO.Model;

public class GuildMemberHallOfFamePopupBehaviour : GenericPopupBehaviour 
{
	public UIScrollList selectableWarList; 
	public UIScrollList selectableDonationList; 
	public UIScrollList selectablePvPList; 
	
	public UIButton ButtonWars; 
	public UIButton ButtonDonation;
	public UIButton ButtonPvP; 

	public UIButton WarsHonorSortButton;
	public UIButton WarsSortButton;
	public UIButton SeasonPointsSortButton;
	public UIButton PrevWarPointsSortButton;
	
	public UIButton DonationsHonorSortButton;
	public UIButton GoldSortButton;
	public UIButton BeerSortButton;
	public UIButton UnitsSortButton;
	
	public UIButton PvPHonorSortButton;
	public UIButton BattlesSortButton;
	public UIButton CrownsSortButton;
	
	public GameObject PageWar;
	public GameObject PageDonation;
	public GameObject PagePvP;
	
	public GameObject WarListItemPrefab; 
	public GameObject DonationsListItemPrefab; 
	public GameObject PvPListItemPrefab;
	
	public GameObject LoadingMessage;
	
	public SpriteText message;

    /// <summary>
    /// Page numbers used as tab button data and as the switch cases in ShowPage and HidePage.
    /// </summary>
    public const int PAGE_WAR = 0;
    public const int PAGE_DONATION = 1;
    public const int PAGE_PVP = 2;

	/// <summary>
	/// Replaced by the argument of Display before any request; it is the key passed to
	/// HoFList.GetGuildHoF when sorting and filling rows.
	/// </summary>
	private int guildId = 1;
	/// <summary>
	/// Copied from the fetched list's Count; the Fill loops and FillListWithProperAmountOfPrefabs
	/// use it as the row count.
	/// </summary>
	private int membersCount;
	/// <summary>
	/// Page currently shown; it starts at PAGE_WAR (0) and is updated only at the end of ShowPage,
	/// so the HidePage(this.page) call there still hides the old page.
	/// </summary>
	private int page;
	private int currentPlayerId;
	/// <summary>
	/// Row index of the current player, set by ColorizeItemBackground during a fill and reset to 0
	/// when new data arrives; if the player has no row, it keeps its earlier value.
	/// </summary>
	private int scrollTo = 0;
	
	private enum DonationsSort {honor, gold, beer, units}
	private DonationsSort donationsSort = GuildMemberHallOfFamePopupBehaviour.DonationsSort.honor;
	/// <summary>
	/// Button of the active donation sort, kept so the next change can restore its look; null until
	/// the first ChangeDonationSortButton call. The war and PvP fields below follow the same
	/// pattern.
	/// </summary>
	private UIButton previousDonationSortButtonClicked = null;
	
	private enum WarSort {honor, wars, totalPoints, prevWarPoints}
	/// <summary>
	/// The war list starts sorted by season points and the PvP list by battles, while donations
	/// start by honour.
	/// </summary>
	private WarSort warSort = WarSort.totalPoints;
	private UIButton previousWarsSortButtonClicked = null;
	
	private enum PvPSort {honor, battles, crowns}
	private PvPSort pvpSort = PvPSort.battles;
	private UIButton previousPvPSortButtonClicked = null;
	
	/// <summary>
	/// Shared by all three pages and sorted in place, so each Fill call reorders it for its own
	/// page; null until the first successful request.
	/// </summary>
	private List<GuildDataRequest.MemberForHoFItem> membersForHallOfFameList;

    /// <summary>
    /// Green highlights the current player's row; blue marks enabled sort buttons and orange the
    /// selected one.
    /// </summary>
    private Color green = new Color(0.5f, 1, 0.5f);
    private Color blue = new Color(0, 0.55f, 0.8f);
    private Color orange = new Color(0.9f, 0.67f, 0);
	
	/// <summary>
	/// Wires every tab and sort button to its handler and stores on each button the value that
	/// handler casts back from data; base.Start runs last.
	/// </summary>
	public void Start()
	{
		ButtonWars.SetValueChangedDelegate(OnTabButton);
		ButtonDonation.SetValueChangedDelegate(OnTabButton);
        ButtonPvP.SetValueChangedDelegate(OnTabButton);

        ButtonWars.data = PAGE_WAR;
        ButtonDonation.data = PAGE_DONATION;
        ButtonPvP.data = PAGE_PVP;

        DonationsHonorSortButton.SetValueChangedDelegate(this.OnSortDonationsButton);
		GoldSortButton.SetValueChangedDelegate(this.OnSortDonationsButton);
		BeerSortButton.SetValueChangedDelegate(this.OnSortDonationsButton);
		UnitsSortButton.SetValueChangedDelegate(this.OnSortDonationsButton);
		
		DonationsHonorSortButton.data = DonationsSort.honor;
		GoldSortButton.data = DonationsSort.gold;
		BeerSortButton.data = DonationsSort.beer;
		UnitsSortButton.data = DonationsSort.units;
		
		WarsHonorSortButton.SetValueChangedDelegate(this.OnSortWarButton);
		WarsSortButton.SetValueChangedDelegate(this.OnSortWarButton);
		PrevWarPointsSortButton.SetValueChangedDelegate(this.OnSortWarButton);
		SeasonPointsSortButton.SetValueChangedDelegate(this.OnSortWarButton);
		
		WarsHonorSortButton.data = WarSort.honor;
		WarsSortButton.data = WarSort.wars;
		PrevWarPointsSortButton.data = WarSort.prevWarPoints;
		SeasonPointsSortButton.data = WarSort.totalPoints;
		
		PvPHonorSortButton.SetValueChangedDelegate(this.OnSortPvPButton);
		BattlesSortButton.SetValueChangedDelegate(this.OnSortPvPButton);
		CrownsSortButton.SetValueChangedDelegate(this.OnSortPvPButton);
		
		PvPHonorSortButton.data = PvPSort.honor;
		BattlesSortButton.data = PvPSort.battles;
		CrownsSortButton.data = PvPSort.crowns;
		
		base.Start();
	}

    /// <summary>
    /// Resets the shown page, shows the loading message, registers PanelTransitionEnd as a
    /// transition delegate, syncs the sort button looks and records the current player id before
    /// showing the panel; the data request waits for PanelTransitionEnd.
    /// </summary>
    public void Display(int guildId)
    {
        this.guildId = guildId;
        HidePage(page);
        LoadingMessage.SetActive(true);

        this.gameObject.GetComponent<UIPanel>().AddTempTransitionDelegate(PanelTransitionEnd);

        // Applies each list's current sort to its buttons, so the selected one is already orange
        // and disabled before any click.
        ChangeDonationSortButton();
	    ChangeWarsSortButton();
	    ChangePvPSortButton();

        currentPlayerId = GameManager.GetPlayerData().id;

        this.Display();
    }

	public override void Close()
	{
		base.Close();
		
		// After this popup closes, the guild panel is shown on its lobby page.
		GenericPopupBehaviour.GetPopup("Guild Panel").GetComponent<GuildPanelPopupBehaviour>().Display (GuildPanelPopupBehaviour.Page.Lobby, true);
	}

    /// <summary>
    /// Aligns the list camera with the war list, then requests the member data for guildId; the
    /// reply goes to OnGuildHallOfFameDataRequestCompleteHandler.
    /// </summary>
    public void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
    {
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableWarList);

        GameManager.Instance.GetNetworkManager().GetGuildMemberHallOfFame(this.guildId, this.OnGuildHallOfFameDataRequestCompleteHandler);
    }

    public void OnGuildHallOfFameDataRequestCompleteHandler(GuildDataRequest req)
    {
		// Only a successful result replaces the list; any other result leaves the old list and the
		// loading message as they are.
		if(req.Result == Request.ResultType.Success)
		{
            membersForHallOfFameList = req.membersForHallOfFameList;
            membersCount = membersForHallOfFameList.Count;
            // Reset before the fill, so the list scrolls to the top unless ColorizeItemBackground
            // finds the current player.
            scrollTo = 0;

			this.ShowPage(this.page);
		}
    }

	/// <summary>
	/// Hides a page and re-enables its tab button; a page number outside the three constants does
	/// nothing.
	/// </summary>
	public void HidePage(int page)
	{
		switch(page)
		{
            case PAGE_WAR:
				PageWar.SetActive(false);
				ButtonWars.controlIsEnabled = true;
				break;
            case PAGE_DONATION:
				PageDonation.SetActive(false);
				ButtonDonation.controlIsEnabled = true;
				break;
            case PAGE_PVP:
                PagePvP.SetActive(false);
                ButtonPvP.controlIsEnabled = true;
                break;
		}		
	}

    /// <summary>
    /// Shows the loading message, hides the page still stored in this.page, activates the requested
    /// page, disables its tab so it can't be clicked again, and fills its list; the Fill method
    /// hides the loading message again.
    /// </summary>
    public void ShowPage(int page)
    {
		LoadingMessage.SetActive(true);
        this.HidePage(this.page);

        switch (page)
        {
            case PAGE_WAR:
                message.Text = "{Guild_Members_HoF_wars}";
                PageWar.SetActive(true);
                ButtonWars.controlIsEnabled = false;
                this.FillWarList();
                break;
            case PAGE_DONATION:
				message.Text = "{Guild_Members_HoF_donations}";
                PageDonation.SetActive(true);
				ButtonDonation.controlIsEnabled = false;
                this.FillDonationList();
                break;
			case PAGE_PVP:
				message.Text = "{Guild_Members_HoF_pvp}";
                PagePvP.SetActive(true);
                ButtonPvP.controlIsEnabled = false;
                this.FillPvPList();
                break;

        }

        // Stored last, after HidePage has used the old value.
        this.page = page;
    }

	/// <summary>
	/// With no data yet it skips sorting and rows but still adjusts the camera, hides the loading
	/// message and scrolls.
	/// </summary>
	public void FillWarList()
	{
		if(membersForHallOfFameList != null)
		{
			// Each comparison takes y against x, so larger values come first. Ties fall back to
			// honour level, highest first, except when sorting by honour itself. Example: two
			// members with 12 wars each and honour 3 and 5 compare 0 on wars, and then the honour
			// 5 member is placed first.
			membersForHallOfFameList.Sort(delegate(GuildDataRequest.MemberForHoFItem x, GuildDataRequest.MemberForHoFItem y) 
	        {
				int val = 0;
				if (warSort == WarSort.wars)
					val = y.HoFList.GetGuildHoF(guildId).warsFougth.CompareTo(x.HoFList.GetGuildHoF(guildId).warsFougth);
				else if (warSort == WarSort.totalPoints)
				    val = y.guildSeasonHoF.seasonPoints.CompareTo(x.guildSeasonHoF.seasonPoints);
				else if (warSort == WarSort.prevWarPoints)
				    val = y.guildSeasonHoF.prevWarPoints.CompareTo(x.guildSeasonHoF.prevWarPoints);
				else
					val = y.honourLevel.CompareTo(x.honourLevel);

		        return val == 0 && warSort != WarSort.honor ? y.honourLevel.CompareTo(x.honourLevel) : val;
	        });
			
			// Reuses rows already in the list and adds or removes only the difference to reach
			// membersCount.
			this.FillListWithProperAmountOfPrefabs(this.membersCount, this.selectableWarList, this.WarListItemPrefab);
			
			for(int i = 0; i < this.membersCount; i++)
			{
				GuildMemberHoFWarItemTemplateBehaviour itemObject = ((IUIObject)this.selectableWarList.GetItem(i)).gameObject.GetComponent<GuildMemberHoFWarItemTemplateBehaviour>();

				itemObject.SetPlayerName(membersForHallOfFameList[i].username);
				// Honour level 1 maps to frame and honour stats index 0.
				itemObject.SetHonorIcon(membersForHallOfFameList[i].honourLevel - 1);
				// The rank shown is one-based: list index 0 is shown as number 1.
				itemObject.SetPlayerNumber(i + 1);

                itemObject.SetLastWarPoints(membersForHallOfFameList[i].guildSeasonHoF.prevWarPoints);
                itemObject.SetSeasonPoints(membersForHallOfFameList[i].guildSeasonHoF.seasonPoints);
                				
				itemObject.SetWarsFought(membersForHallOfFameList[i].HoFList.GetGuildHoF(guildId).warsFougth);
				
				// The button's data carries the member id that OnDetailsButton reads.
				itemObject.SetupMoreButton(membersForHallOfFameList[i].id, this.OnDetailsButton);

                // Also records the current player's index in scrollTo for the ScrollTo call below.
                this.ColorizeItemBackground(itemObject.gameObject, membersForHallOfFameList[i].id, i);
			}
		}		
	
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableWarList);

		LoadingMessage.SetActive(false);

		// Uses the scrollTo value set during the loop above, or the earlier value if the player
		// has no row.
		this.ScrollTo(this.scrollTo, this.selectableWarList);
	}
	
	public void FillDonationList()
	{
		if(membersForHallOfFameList != null)
		{
			// Same descending order with the honour tie-break as the war list, reading gold, beer
			// or units from this guild's entry in each member's HoFList.
			membersForHallOfFameList.Sort(delegate(GuildDataRequest.MemberForHoFItem x, GuildDataRequest.MemberForHoFItem y) 
	        {
				int val = 0;
				if (donationsSort == DonationsSort.gold)
					val = y.HoFList.GetGuildHoF(guildId).goldDonated.CompareTo(x.HoFList.GetGuildHoF(guildId).goldDonated);
				else if (donationsSort == DonationsSort.beer)
				    val = y.HoFList.GetGuildHoF(guildId).beerDonated.CompareTo(x.HoFList.GetGuildHoF(guildId).beerDonated);
				else if (donationsSort == DonationsSort.units)
				    val = y.HoFList.GetGuildHoF(guildId).unitsDonated.CompareTo(x.HoFList.GetGuildHoF(guildId).unitsDonated);
				else
					val = y.honourLevel.CompareTo(x.honourLevel);

		        return val == 0 && donationsSort != DonationsSort.honor ? y.honourLevel.CompareTo(x.honourLevel) : val;
	        });
			
			this.FillListWithProperAmountOfPrefabs(this.membersCount, this.selectableDonationList, this.DonationsListItemPrefab);
			
			for(int i = 0; i < membersCount; i++)
			{
				GuildMemberHoFDonationsItemTemplateBehaviour itemObject = ((IUIObject)this.selectableDonationList.GetItem(i)).gameObject.GetComponent<GuildMemberHoFDonationsItemTemplateBehaviour>();

				itemObject.SetPlayerName(membersForHallOfFameList[i].username);
				itemObject.SetHonorIcon(membersForHallOfFameList[i].honourLevel - 1);
				itemObject.SetPlayerNumber(i + 1);

				itemObject.SetGold(membersForHallOfFameList[i].HoFList.GetGuildHoF(guildId).goldDonated);
				itemObject.SetBeer(membersForHallOfFameList[i].HoFList.GetGuildHoF(guildId).beerDonated);
				itemObject.SetUnits(membersForHallOfFameList[i].HoFList.GetGuildHoF(guildId).unitsDonated);
				
				itemObject.SetupMoreButton(membersForHallOfFameList[i].id, this.OnDetailsButton);

                this.ColorizeItemBackground(itemObject.gameObject, membersForHallOfFameList[i].id, i);
			}
		}	
	
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableDonationList);

		LoadingMessage.SetActive(false);
		
		this.ScrollTo(this.scrollTo, this.selectableDonationList);
	}
	
	public void FillPvPList()
	{
		if(membersForHallOfFameList != null)
		{
			// Same pattern on the current season's battles or crowns.
			membersForHallOfFameList.Sort(delegate(GuildDataRequest.MemberForHoFItem x, GuildDataRequest.MemberForHoFItem y) 
	        {
				int val = 0;
				if (pvpSort == PvPSort.battles)
				    val = y.guildSeasonHoF.CurrentSeasonBattles.CompareTo(x.guildSeasonHoF.CurrentSeasonBattles);
				else if (pvpSort == PvPSort.crowns)
					val = y.guildSeasonHoF.CurrentSeasonCrowns.CompareTo(x.guildSeasonHoF.CurrentSeasonCrowns);
				else		
					val = y.honourLevel.CompareTo(x.honourLevel);
	
		        return val == 0 && pvpSort != PvPSort.honor ? y.honourLevel.CompareTo(x.honourLevel) : val;
	        });
			
			this.FillListWithProperAmountOfPrefabs(this.membersCount, this.selectablePvPList, this.PvPListItemPrefab);
			
			for(int i = 0; i < membersCount; i++)
			{
				GuildMemberHoFPvPItemTemplateBehaviour itemObject = ((IUIObject)this.selectablePvPList.GetItem(i)).gameObject.GetComponent<GuildMemberHoFPvPItemTemplateBehaviour>();

				itemObject.SetPlayerName(membersForHallOfFameList[i].username);
				itemObject.SetHonorIcon(membersForHallOfFameList[i].honourLevel - 1);
				itemObject.SetPlayerNumber(i + 1);

                itemObject.SetBattles(membersForHallOfFameList[i].guildSeasonHoF.CurrentSeasonBattles);
                itemObject.SetCrowns(membersForHallOfFameList[i].guildSeasonHoF.CurrentSeasonCrowns);
				
				itemObject.SetupMoreButton(membersForHallOfFameList[i].id, this.OnDetailsButton);

                this.ColorizeItemBackground(itemObject.gameObject, membersForHallOfFameList[i].id, i);
			}
		}	
	
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectablePvPList);

		LoadingMessage.SetActive(false);

		this.ScrollTo(this.scrollTo, this.selectablePvPList);
	}

    /// <summary>
    /// Rows are reused across fills, so every row gets its colour set explicitly: green for the
    /// current player and white for the others. Otherwise a reused row that was green would stay
    /// green. The Color is written only when it differs.
    /// </summary>
    private void ColorizeItemBackground(GameObject item, int userId, int index)
    {
        if (userId == currentPlayerId)
        {
            this.scrollTo = index;
            if (item.GetComponent<PackedSprite>().Color != green)
                item.GetComponent<PackedSprite>().Color = green; 
        }
        else
        {
            if (item.GetComponent<PackedSprite>().Color != Color.white)
                item.GetComponent<PackedSprite>().Color = Color.white; 
        }
    }

    //We want to add prefabs to keep the flow proper
    private void FillListWithProperAmountOfPrefabs(int count, UIScrollList scrollList, GameObject prefab)
    {
        // Grows by instantiating the prefab and appending it, and shrinks by removing item 0
        // repeatedly; with count 5 and 8 rows present, three rows are removed from the front.
        while (count > scrollList.Count)
        {
            GameObject newItem = Instantiate(prefab) as GameObject;

            scrollList.AddItem(newItem.gameObject);
        }

        while (count < scrollList.Count)
        {
            scrollList.RemoveItem(0, true);
        }
    }

    /// <summary>
    /// Clamps the target into the range 2 to Count - 3 before scrolling with zero time, and a
    /// negative position does nothing. Example with 20 rows: position 1 scrolls to item 2, 18
    /// scrolls to item 17 because 18 &gt; 17, and 10 scrolls to item 10.
    /// </summary>
    private void ScrollTo(int position, UIScrollList scrollList)
    {
        if (position >= 0)
        {
            if (position <= 2)
                scrollList.ScrollToItem(2, 0f);
            else if (position > scrollList.Count - 3)
                scrollList.ScrollToItem(scrollList.Count - 3, 0f);
            else
                scrollList.ScrollToItem(position, 0f);
        }
    }

	public void OnTabButton(IUIObject obj)
	{
		// The button's data holds one of the PAGE_ constants set in Start.
		ShowPage((int)obj.gameObject.GetComponent<UIButton>().data);
	}

    public void OnDetailsButton(IUIObject obj)
    {
        // Hides the page, closes this popup without fading and opens the player details popup for
        // the member id stored on the clicked row's button, passing this popup along.
        HidePage(this.page);
        this.CloseWithoutFading();

        PlayerDetailsPopupBehaviour playerDetails = GenericPopupBehaviour.GetPopup("Player Details Panel").GetComponent<PlayerDetailsPopupBehaviour>();

        playerDetails.Display((int)obj.gameObject.GetComponent<UIButton>().data, this);
    }

	public void OnSortDonationsButton(IUIObject obj)
	{
		// Re-sorts and refills from the data already loaded; no new request is made.
		this.donationsSort = (DonationsSort)(int)obj.gameObject.GetComponent<UIButton>().data;
		
		ChangeDonationSortButton();

	    this.FillDonationList();
	}
	
	public void ChangeDonationSortButton()
	{
		// Restores the previous button to enabled and blue, picks the button matching
		// donationsSort, then marks it disabled and orange; on the first call the previous button
		// is null and is skipped.
		ChangeStateSortButton(previousDonationSortButtonClicked, true);
	
		if(donationsSort == DonationsSort.beer)
			previousDonationSortButtonClicked = BeerSortButton;
		else if(donationsSort == DonationsSort.gold)
			previousDonationSortButtonClicked = GoldSortButton;
		else if(donationsSort == DonationsSort.units)
			previousDonationSortButtonClicked = UnitsSortButton;
		else
			previousDonationSortButtonClicked = DonationsHonorSortButton;
    	
		ChangeStateSortButton(previousDonationSortButtonClicked, false);
	}
	
	public void OnSortWarButton(IUIObject obj)
	{
		// Same flow as the donation sort: store the sort, move the selected look, refill.
		this.warSort = (WarSort)(int)obj.gameObject.GetComponent<UIButton>().data;
		
		ChangeWarsSortButton();

	    this.FillWarList();	
	}
	
	public void ChangeWarsSortButton()
	{
		ChangeStateSortButton(previousWarsSortButtonClicked, true);
	
		if(warSort == WarSort.wars)
			previousWarsSortButtonClicked = WarsSortButton;
		else if(warSort == WarSort.totalPoints)
			previousWarsSortButtonClicked = this.SeasonPointsSortButton;
		else if(warSort == WarSort.prevWarPoints)
			previousWarsSortButtonClicked = this.PrevWarPointsSortButton;
		else
			previousWarsSortButtonClicked = WarsHonorSortButton;
    	
		ChangeStateSortButton(previousWarsSortButtonClicked, false);
	}
	
	public void OnSortPvPButton(IUIObject obj)
	{
		this.pvpSort = (PvPSort)(int)obj.gameObject.GetComponent<UIButton>().data;
		
		ChangePvPSortButton();

	    this.FillPvPList();
	}
	
	public void ChangePvPSortButton()
	{
		ChangeStateSortButton(previousPvPSortButtonClicked, true);
	
		if(pvpSort == PvPSort.battles)
			previousPvPSortButtonClicked = BattlesSortButton;
		else if(pvpSort == PvPSort.crowns)
			previousPvPSortButtonClicked = CrownsSortButton;
		else
			previousPvPSortButtonClicked = PvPHonorSortButton;
    	
		ChangeStateSortButton(previousPvPSortButtonClicked, false);
	}
	
	/// <summary>
	/// A null button is ignored. An enabled button turns blue, and a disabled one, the active sort,
	/// turns orange.
	/// </summary>
	private void ChangeStateSortButton(UIButton button, bool enable)
	{
		if(button != null)
		{
			button.controlIsEnabled = enable;

		    if (enable)
		    {
		        button.Color = blue; 
		    }
		    else
            {
                button.Color = orange; 
            }
		}
	}
}
