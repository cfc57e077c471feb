/*
 * Lets the player choose troops from their own army and send them as a gift to a recipient, within
 * a capacity measured in troop size. Display resets the state and builds the picker list. Each add
 * or remove changes donatedTroops, a map from troop type to count, and then
 * UpdateSelectableListStatus recomputes the totals, rebuilds the list of chosen troops, grays rows
 * that can't be added, and enables or disables the donate button. Holding a troop button repeats
 * adds from FixedUpdate. DonateTroops grants honor at once and sends the request, and the
 * completion handler either commits the donation or rolls it back.
 */
using UnityEngine;
using System.Collections.Generic;
using SOLNOZO.Model;
using SOLNOZO.Helpers;

public class DonateTroopsPopupBehaviour : GenericPopupBehaviour {

	public  GameObject					troopSelectableListTemplatePrefab;
	public  UIScrollList				selectableList;
	public  GameObject					noneFrame;
	public  UIButton					donateButton;
	public  UIProgressBar				spaceUsed;

	public  GameObject					troopItemTemplatePrefab;
	public  UIScrollList				selectableListSmall;

	/// <summary>
	/// Troop whose button is being held, or null. While it is non-null, FixedUpdate keeps adding
	/// that troop.
	/// </summary>
	private TroopStats					troopMouseOver		   		= null;
	private float						timerToBuyTroops	   		= 0;
	/// <summary>
	/// Scroll position when the press began. If the list scrolls more than 0.025 from it,
	/// FixedUpdate cancels the hold.
	/// </summary>
	private float						xListPos			   		= 0;
	/// <summary>
	/// Set when a hold-repeat adds a troop, so that the click which ends the hold does not add one
	/// more.
	/// </summary>
	private bool						ignoreOneBuyClick	   		= false;

	/// <summary>
	/// Sum of size × count over the chosen troops, checked against capacity. totalTroops counts
	/// units instead.
	/// </summary>
	private int							troopsSize;

	private int 						totalTroops;
	private int 						capacity;
	private int							unitsCost;
	private int							recipientId;

	private Gift 						gift;

	/// <summary>
	/// A key is removed when its count drops to zero, so every stored count is at least 1.
	/// </summary>
	private Dictionary<int, IntProtected> 	donatedTroops		   = new Dictionary<int, IntProtected>();

	/// <summary>
	/// Both are set by DonateTroops, read by the completion handler, and reset at its end.
	/// </summary>
	private bool						showLevelUp;
	private int							honorGained;

	private void Start() {
		donateButton.AddValueChangedDelegate( DonateTroops );
		base.Start();
	}

	/// <summary>
	/// capacity is in troop-size units. The chosen set and the pending gift are cleared before the
	/// list is rebuilt.
	/// </summary>
	public void Display( int recipientId, int capacity )	{

		this.recipientId = recipientId;
		this.capacity = capacity;
		gift = null;
		donatedTroops.Clear();
		noneFrame.SetActive(true);
		UpdateSelectableList();

		showLevelUp = false;
		honorGained = 0;
		donateButton.controlIsEnabled = false;

		Display();
		// Fits each list camera to the width of its list.
		Device.AdjustListCameraToDestinationOnlyWidth(Device.GetCamera(Device.Cameras.List), selectableList);
		Device.AdjustListCameraToDestinationOnlyWidth(Device.GetCamera(Device.Cameras.List2), selectableListSmall);
	}
	
	/// <summary>
	/// Builds one row per troop in unlock order and skips null entries and the five excluded types.
	/// item.Data holds the index into the full unlock-order list, not the row index, so
	/// UpdateSelectableListStatus must rebuild that same list to resolve it.
	/// </summary>
	private void UpdateSelectableList() {
		selectableList.ClearList(true);
		
		List<TroopStats> sortUnlocks = new List<TroopStats>(WorldStats.GetInstance().GetTroopStatsPerUnlockOrder(false));
		
		for (int i = 0; i < sortUnlocks.Count; ++i) {
			TroopStats stats = sortUnlocks[i];
			
			if (stats == null || stats.GetType() == TroopStats.TROOP_TYPE_WALL_BREAKER || stats.GetType() == TroopStats.TROOP_TYPE_FAIRIES || stats.GetType() == TroopStats.TROOP_TYPE_SORCERESS || stats.GetType() == TroopStats.TROOP_TYPE_FLYING_GOBLIN || stats.GetType() == TroopStats.TROOP_TYPE_ASSASSIN) {
				continue;
			}
			
			UIListItemContainer item = selectableList.CreateItem(troopSelectableListTemplatePrefab) as UIListItemContainer;
			item.Data = i;
			item.gameObject.SetLayerRecursively(selectableList.gameObject.layer);
			
			Transform pic = item.gameObject.transform.FindChild("BigThumbTroops");
			item.gameObject.SetActive(true);
			
			// Sprite frames are indexed by troop type minus one.
			pic.GetComponent<PackedSprite>().SetFrame(0, stats.GetType() - 1);
			item.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
			item.transform.localPosition = item.transform.localPosition + new Vector3(0f, -40f, 0f);
			Transform buyButtonTransform = item.transform.FindChild("ButtonAddTroop");
			// The add button and the frame behind it carry the same stats and handlers, so tapping
			// either one adds a troop.
			buyButtonTransform.GetComponent<UIActionBtn>().AddValueChangedDelegate( AddTroopCallback );
			buyButtonTransform.GetComponent<UIActionBtn>().Data = stats;
			buyButtonTransform.GetComponent<UIActionBtn>().AddInputDelegate( ButtonInputMouseInput );
			
			Transform buyTroopButtonTransform = item.transform.FindChild("Frame");
			buyTroopButtonTransform.GetComponent<UIButton>().AddValueChangedDelegate( AddTroopCallback );
			buyTroopButtonTransform.GetComponent<UIButton>().Data = stats;
			buyTroopButtonTransform.GetComponent<UIButton>().AddInputDelegate( ButtonInputMouseInput );
			
			item.transform.FindChild("InfoButtonContainer").FindChild("InfoButton").gameObject.SetActive(false); 
			(item.transform.FindChild("SpecialInfoButtonContainer")).gameObject.SetActive(false); 
			(item.transform.FindChild("LockedIcon")).gameObject.SetActive(false); 
			// Named by row index, because CreateItem has just raised Count.
			// UpdateSelectableListStatus looks rows up by that index, which differs from item.Data
			// once a type has been skipped.
			buyButtonTransform.name = "TrainUnit" + (selectableList.Count - 1);
			Transform priceTransform = buyButtonTransform.transform.FindChild("Price");
			priceTransform.GetComponent<SpriteText>().Text = "{guilddonate_add}";
		}
		UpdateSelectableListStatus();
	}

	/// <summary>
	/// Recomputes everything from donatedTroops. For example, 3 troops of size 2 plus 1 of size 5
	/// give totalTroops 4 and troopsSize 11.
	/// </summary>
	private void UpdateSelectableListStatus() {
		List<TroopStats> sortUnlocks = new List<TroopStats>(WorldStats.GetInstance().GetTroopStatsPerUnlockOrder(false));
		Dictionary<int, int> counter = GameManager.GetPlayerData().GetTroopsCountPerType();

		totalTroops = 0;
		troopsSize = 0;

		selectableListSmall.ClearList(true);

		foreach( KeyValuePair<int, IntProtected> keyValue in donatedTroops) {
			totalTroops += keyValue.Value.Get();
			troopsSize += WorldStats.GetInstance().GetTroopStats(keyValue.Key).GetSize() * keyValue.Value.Get();
			AddTroopToList(keyValue.Key, keyValue.Value.Get());
		}

		for (int i = 0; i < selectableList.Count; ++i) {
			UIListItemContainer item = (UIListItemContainer) selectableList.GetItem(i);
			TroopStats stats = sortUnlocks[(int) item.Data];

			Color color = new Color(1f, 1f, 1f, 1f);
			int count = counter.ContainsKey(stats.GetType()) ? counter[stats.GetType()] : 0;
			int donatedSoFar = donatedTroops.ContainsKey( stats.GetType() ) ? donatedTroops[stats.GetType()].Get() : 0;

			// Units still available are the owned count minus those already chosen. At zero the
			// label is blanked and the row is grayed.
			if (count - donatedSoFar > 0) {
				item.gameObject.transform.FindChild("Locked").GetComponent<SpriteText>().SetText("\n\n{training_troops_in_boat}", "$q", ( count - donatedSoFar).ToString(), false);
			} else {
				item.gameObject.transform.FindChild("Locked").GetComponent<SpriteText>().Text = string.Empty;
				color = new Color(0.5f, 0.5f, 0.5f, 0.8f);
			}

			// A row is also grayed when no space is left, or when one more of this troop would
			// overflow. With capacity 20, troopsSize 18 and size 3, the sum 21 exceeds 20.
			if (troopsSize >= capacity || troopsSize + WorldStats.GetInstance().GetTroopStats(stats.GetType()).GetSize() > capacity) {
				color = new Color(0.5f, 0.5f, 0.5f, 0.8f);
			}

			Transform pic = item.gameObject.transform.FindChild("BigThumbTroops");
			Transform bt = item.gameObject.transform.FindChild("TrainUnit" + i);
			Transform price = bt.gameObject.transform.FindChild("Price");
			Transform troopButton = item.gameObject.transform.FindChild("Frame");

			bt.GetComponent<UIActionBtn>().Color = color;
			price.GetComponent<SpriteText>().Color = color;
			pic.GetComponent<PackedSprite>().Color = color;
			troopButton.GetComponent<UIButton>().Color = color;
		}
		// Donation is allowed only with at least one troop chosen and within capacity.
		if (troopsSize > 0 && troopsSize <= capacity)  {
			donateButton.controlIsEnabled = true;
		} else {
			donateButton.controlIsEnabled = false;
		}
		// For example, 11 of 20 gives a bar at 0.55 with the text "11/20".
		spaceUsed.Value = (troopsSize / (float) capacity);
		spaceUsed.Text = troopsSize.ToString() + "/" + capacity.ToString();

	}

	/// <summary>
	/// Performs no checks of its own; TryToDonate verifies availability and space before calling
	/// it.
	/// </summary>
	private void AddTroop(int troopType) {
		noneFrame.SetActive(false);
		if (!donatedTroops.ContainsKey(troopType)) {
			donatedTroops.Add(troopType, new IntProtected(1));
		} else {
			donatedTroops[troopType].Set(donatedTroops[troopType].Get() + 1);
		}
		UpdateSelectableListStatus();
	}

	/// <summary>
	/// The sender's Data is the troop type set in AddTroopToList. Removes one unit and shows the
	/// empty placeholder again once nothing is left.
	/// </summary>
	private void RemoveTroop(IUIObject obj) {
		int troopType = (int) ((IEZDragDrop) obj).Data;

		if (donatedTroops.ContainsKey(troopType)) {
			donatedTroops[troopType].Set(donatedTroops[troopType].Get() - 1);
			if (donatedTroops[troopType].Get() == 0) {
				donatedTroops.Remove(troopType);
			}
		}

		if (donatedTroops.Count == 0) {
			noneFrame.SetActive(true);
		}

		UpdateSelectableListStatus();
	}

	/// <summary>
	/// Adds a row "x"+count to the chosen list, whose remove button carries the troop type. A count
	/// of 0 adds nothing.
	/// </summary>
	private void AddTroopToList(int troopType, int count) {
		if (count == 0) return;

		UIListItemContainer item = selectableListSmall.CreateItem(troopItemTemplatePrefab) as UIListItemContainer;
		
		item.gameObject.SetActive(true);
		
		item.GetComponent<PackedSprite>().SetFrame(0, troopType - 1);
		
		Transform amount = item.gameObject.transform.FindChild("Amount");
		amount.GetComponent<SpriteText>().Text = "x" + count;
		
		UIButton troopButton = item.gameObject.transform.FindChild("ButtonRemove").GetComponent<UIButton>();
		troopButton.SetValueChangedDelegate( RemoveTroop );
		troopButton.Data = troopType;
		
		item.transform.localPosition = new Vector3(item.transform.localPosition.x, -20f, -0.1f);
	}

	/// <summary>
	/// Ignored during the tutorial. A press starts hold tracking, and a tap, a release or moving
	/// off ends it.
	/// </summary>
	private void ButtonInputMouseInput( ref POINTER_INFO pointer ) {
		if (GameManager.GetPlayerData().IsInTutorial()) return;
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
			troopMouseOver = (TroopStats) ((IEZDragDrop) pointer.targetObj).Data;
			this.ignoreOneBuyClick = false;
			this.timerToBuyTroops = 0f;
			this.xListPos = selectableList.ScrollPosition;
		}
		else if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP || pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE || pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OUTSIDE || pointer.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF) {
			ClearHoldMouseInfo();
		}
	}

	/// <summary>
	/// Also restores touch scrolling, which FixedUpdate turns off while repeating.
	/// </summary>
	private void ClearHoldMouseInfo() {
		troopMouseOver = null;
		selectableList.touchScroll = true;
	}

	/// <summary>
	/// Swallows the single click that follows a hold-repeat.
	/// </summary>
	private void AddTroopCallback( IUIObject obj ) {
		if (this.ignoreOneBuyClick) {
			this.ignoreOneBuyClick = false;
			return;
		}
		TroopStats stats = (TroopStats) ((IEZDragDrop) obj).Data;
		TryToDonate(stats);
	}

	/// <summary>
	/// Checks in order: an unchosen unit exists, some space is left, and this troop's size fits.
	/// Each failure posts a notification and ends any hold so that repeating stops; success returns
	/// before that.
	/// </summary>
	private void TryToDonate(TroopStats stats) {
		Dictionary<int, int> counter = GameManager.GetPlayerData().GetTroopsCountPerType();
		int count = counter.ContainsKey(stats.GetType()) ? counter[stats.GetType()] : 0;
		int donatedSoFar = donatedTroops.ContainsKey( stats.GetType() ) ? donatedTroops[stats.GetType()].Get() : 0;

		if (count - donatedSoFar > 0) {
			
			if (troopsSize < capacity) {
				if (troopsSize + stats.GetSize() <= capacity) {
					AddTroop(stats.GetType());
					return;
				} else {
					ImportantGameObjectHolder.notificationPanel.AddText("{notification_unittoobig}");
				}
			} else {
				ImportantGameObjectHolder.notificationPanel.AddText("{notification_noslots}");
			}
		} else {
			ImportantGameObjectHolder.notificationPanel.AddText("{notification_needtorecruit}");
		}
		ClearHoldMouseInfo();
	}

	/// <summary>
	/// Closes this popup and opens the troop info popup with the sender's Data, cast to int.
	/// </summary>
	private void OnInfoButton(IUIObject obj)	{
		Close();

		TroopInfoPopupBehaviour popup = GetPopup("Troop Info Panel").GetComponent<TroopInfoPopupBehaviour>();
		popup.Display((int) ((IEZDragDrop) obj).Data);
	}

	/// <summary>
	/// Scrolling the list during a hold cancels it.
	/// </summary>
	private void FixedUpdate() {
		if (troopMouseOver != null && Mathf.Abs(xListPos - selectableList.ScrollPosition) > 0.025f) {
			troopMouseOver = null;
		}
		
		if (troopMouseOver != null) {
			
			this.timerToBuyTroops += Time.deltaTime;
			
			if (this.timerToBuyTroops >= 0.6f) {	// Is time to buy
				this.ignoreOneBuyClick = true;
				TryToDonate(troopMouseOver);
				// The first repeat fires after 0.6 s of holding. Resetting to 0.5 makes each later
				// one fire after 0.1 s more.
				this.timerToBuyTroops = 0.5f;
				selectableList.touchScroll = false;
			}
		}
	}

	/// <summary>
	/// Disables the button first so the same donation can't be sent twice.
	/// </summary>
	private void DonateTroops( IUIObject obj ) {
		donateButton.controlIsEnabled = false;

		gift = new Gift(GameManager.GetPlayerData().id, recipientId, Gift.SerializeGiftTroopsString(donatedTroops, GameManager.GetPlayerData().pseudo), Gift.GiftType.TroopsDonation);
		gift.troopsAmount = troopsSize;

		unitsCost = 0;
		foreach(KeyValuePair<int, IntProtected> keyValue in donatedTroops) {
			unitsCost += GameManager.GetPlayerData().GetTroopUpgrade(keyValue.Key).GetTrainingCost() * keyValue.Value.Get();
		}

		// Honor is the unit count plus 0.8% of the total training cost. For example, 10 troops
		// costing 250 each give a cost of 2500, 2500 × 0.008 = 20, so honor is 30.
		honorGained = totalTroops + Mathf.RoundToInt(unitsCost * 0.008f);

		// In the moment we are donating the honor exp can be animated. That is a hard task so better to level up once the animation is finished
		if (GameManager.GetPlayerData().GetHonorLevel() < WorldStats.GetInstance().GetHonorStats().Count) {
			if(GameManager.GetPlayerData().AddHonorExperience(honorGained))
				showLevelUp = true;
		}

		// The result arrives in OnDonateTroopsRequestCompleteHandler.
		GameManager.Instance.GetNetworkManager().DonateTroops( GameManager.GetPlayerData(), gift, new OnGiftRequestCompleteHandler( OnDonateTroopsRequestCompleteHandler ) );
		GameManager.Instance.ResumePlayerDataAutosave();
	}

	/// <summary>
	/// On success it closes, shows the guild lobby and releases each donated unit from the player's
	/// data and the map. It then shows either the level-up popup or the honor animation. On failure
	/// it takes back the honor added in DonateTroops. If the server reports remaining space, the
	/// capacity shrinks to it and the popup stays open; otherwise the popup closes.
	/// </summary>
	public void OnDonateTroopsRequestCompleteHandler( GiftRequest req ) {

		if (req.Result == Request.ResultType.Success)
		{
			Close();
			GameObject guildPopup = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Panel");
			GuildPanelPopupBehaviour guildPopupBehaviour = guildPopup.GetComponent<GuildPanelPopupBehaviour>();
			guildPopupBehaviour.Display(GuildPanelPopupBehaviour.Page.Lobby, true);

			foreach( KeyValuePair<int, IntProtected> keyValue in donatedTroops) {
				// Releases one troop per donated unit, so the count of each type drops by its
				// donated amount.
				for (int i = 0; i < keyValue.Value.Get(); ++i) {
					ImportantGameObjectHolder.editMapManager.RemoveTroop(GameManager.GetPlayerData().ReleaseTroop(keyValue.Key));	
				}
			}
			GameManager.GetPlayerData().ResumeAllTrainingCamps();
			ImportantGameObjectHolder.notificationPanel.AddText("{notification_troopsdonated}");


			if (GameManager.GetPlayerData().GetHonorLevel() < WorldStats.GetInstance().GetHonorStats().Count) {
				if(showLevelUp){

					HonorLevelUpBehaviour popupHonorLevelUp = GetPopup("HonorLevelUp").GetComponent<HonorLevelUpBehaviour>();
					// Passed the level below the current one.
					popupHonorLevelUp.Display( GameManager.GetPlayerData().GetHonorLevel() - 1 );
				
				} else if ( gift != null ) {
					guildPopupBehaviour.StartHonorExpAnimationFromTroopDonation(honorGained, gift.recipientId);
				}
			}
		}
		else
		{
			// we substract what we added in donateTroops method
			if (GameManager.GetPlayerData().GetHonorLevel() < WorldStats.GetInstance().GetHonorStats().Count) {
				GameManager.GetPlayerData().SubstractHonorExp(honorGained);
			}

			if (req.newRequestSize > 0) {
				ImportantGameObjectHolder.notificationPanel.AddText("{notification_slotsleft}", new Dictionary<string, string>() {{"$reqSize", req.newRequestSize.ToString()}} );
				// Chosen troops are kept, so the donate button stays disabled if they now exceed
				// the reduced capacity.
				capacity = req.newRequestSize;
				gift = null;
				UpdateSelectableListStatus();
			} else {
				CloseWithoutFading();
				ImportantGameObjectHolder.notificationPanel.AddText("{notification_noslotsfordonation}");
				GameObject guildPopup = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Panel");
				GuildPanelPopupBehaviour guildPopupBehaviour = guildPopup.GetComponent<GuildPanelPopupBehaviour>();
				guildPopupBehaviour.Display(GuildPanelPopupBehaviour.Page.Lobby, true);
			}
		}

		// Reset for every result, so a later donation starts without a pending level-up or honor
		// amount.
		this.showLevelUp = false;
		this.honorGained = 0;
	}

	private void OnDestroy() {}
}
