using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;

public class RegainTroopsPopupBehaviour : GenericPopupBehaviour {
	//To prefab of each troop item.
	public GameObject regainedTroopsListObjectPrefab;
	//SpriteText for the number of troops regained.
	public SpriteText popupText;
	//List of troops regained.
	public UIScrollList selectableList;
	
	//close, no, and yes buttons.
	public UIButton closeButton, noButton, collectButton;
	//Objects to animate.
	public GameObject slide;
	
	//Troops regained.
	private Dictionary<int, int> troopsRegained;
	private bool instantBattle;
	private int eventType;
	
	//Text Animation Variables
	public bool showFirstTime = true;
	public Transform orangeStar;
	public SpriteText orangeStarText1;
	
	public Transform orangeStarPanel;
	public SpriteText orangeStarPanelText1;
	private int regainedUnitsCount;

	//Called once when the GameObject is created instead of start to refresh fast when the scene gets preloaded.
	public void Start() {
		closeButton.scriptWithMethodToInvoke = this;
		noButton.scriptWithMethodToInvoke = this;
		collectButton.scriptWithMethodToInvoke = this;
		
		base.Start();
	}
	

	//Display the new troops regained or re-recruited troops
	public void Display(Dictionary<int, int> troopsRegained, bool instantBattle, int eventType) {
		this.eventType = eventType;
		this.troopsRegained = troopsRegained;
		this.instantBattle = instantBattle;
		
		orangeStarPanel.gameObject.SetActive(false);
		orangeStar.gameObject.SetActive(false);
		
		if (troopsRegained != null && troopsRegained.Count > 0){
			if (showFirstTime){
				DisplayWithAnim(eventType);
				showFirstTime = false;
				regainedUnitsCount = 0;
			}else {
				DisplayNoAnim();
			}
		}else {
			LoadScene();
		}
	}
	
	public void DisplayNoAnim() {
		orangeStarPanel.gameObject.SetActive(true);
		
		//Change the name on the popup depending on the event type.
		orangeStarPanelText1.Text = "{Regain_Troops_Type" + eventType + "}";
		
		UpdateUnitList();
		
		Display();
		Device.AdjustListCameraToDestinationOnlyWidth(Device.GetCamera(Device.Cameras.List2), selectableList);
	}
	
	//Fill and configure the unit list with all the regained troops.
	private void UpdateUnitList() {
		var total = 0;
		selectableList.ClearList(true);
		if (troopsRegained.Count < 5) slide.SetActive(false);
		
		foreach (int troopType in troopsRegained.Keys) {
			total += troopsRegained[troopType];
			UpdateTroop(troopType, troopsRegained[troopType]);
		}
		
		if (total == 1)	popupText.Text = "{regain_troops_unit}";
		else popupText.SetText("{regain_troops_units}", "$q", total.ToString());
	}
	
	//Add a troop on the list with it's count.
	private void UpdateTroop(int troopType, int count) {
		var item = selectableList.CreateItem(regainedTroopsListObjectPrefab) as UIListItemContainer;
		var thumb = item.gameObject.transform.FindChild("BigThumbTroops");
		thumb.GetComponent<PackedSprite>().SetFrame(0, troopType-1);
		
		var countUnitText = item.gameObject.transform.FindChild("TroopsNumber");
		countUnitText.GetComponent<SpriteText>().Text = "+" + count;
	}
	
	public void CollectTroops() {
		GameManager.GetBattleContext().randomChance = -1;
		GameManager.Instance.RegainTroops();
		
		foreach (int troopType in troopsRegained.Keys) {
			for (int i = 0; i < troopsRegained[troopType]; i++) {
				GameManager.GetPlayerData().StoreTroop(new SOLNOZO.Model.Troop(troopType));
			}
		}
		
		LoadScene();
	}
	
	public void Rejected() {
		GameManager.GetBattleContext().randomChance = -2;
		
		LoadScene();
	}
	
	//Leave the Quest Completed scene and continue in the Battle Scene.
	public void LoadScene() {
		orangeStar.gameObject.SetActive(false);
		
		StopAllCoroutines();
		
		if (instantBattle)	ShowInstantBattlePopup();
		else ImportantGameObjectHolder.attackUIManager.LeaveBattle();
		
		CloseWithoutFading();
	}
	
	public void ShowInstantBattlePopup() {
		Dictionary<int, int> troopsList;
		if (GameManager.GetBattleContext().randomChance != -2)
			troopsList = GameManager.GetBattleContext().GetRegainedTroopsList();
		else
			troopsList = GameManager.GetBattleContext().GetRerecruitableTroopsList();
		
		ImportantGameObjectHolder.attackUIManager.instantBattlePanel.Display(troopsList);
	}
	
	public override void Close() {
		orangeStar.gameObject.SetActive(false);
		StopAllCoroutines();
		
		base.Close();
	}
	
	//Display with Animation.
	//With Animation, the Troops will be showed one by one.
	public void DisplayWithAnim(int eventType) {
		MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -1.7f, -1, 1, true);
		this.StartSecureCoroutine(ShowingAnimation());
	}
	
	private IEnumerator ShowingAnimation() {
		var startScale = new Vector3(2.75f,2.75f,2.75f);
		var endScale = new Vector3(1.75f,1.75f,1.75f);
		
		//Start Scaling Down.
		orangeStar.gameObject.SetActive(true);
		
		//Change the name on the popup depending on the event type.
		orangeStarText1.Text = "{Regain_Troops_Type" + eventType + "}";
		
		orangeStar.localPosition = new Vector3(0,0,-1.8f);
		orangeStar.localScale = new Vector3(2.75f,2.75f,2.75f);
		orangeStar.localEulerAngles = Vector3.zero;
		
		for(var time=0f; time<=1f; time += Time.deltaTime*2.5f) {
			orangeStar.localScale = Vector3.Lerp(startScale, endScale, time);
			yield return null;
		}
		yield return new WaitForSeconds(1f);
		
		//Update Star Information.
		popupText.SetText("{regain_troops_units}", "$q", "?");
		selectableList.ClearList(true);
		
		Display();
		
		//Move orange star to his place.
		this.StartSecureCoroutine(MoveOrangeToPlace());
		
		//Set Number.
		this.StartSecureCoroutine(ShowUnitsSequence());
	}
	
	IEnumerator ShowUnitsSequence() {
		var unitListByPriority = new List<KeyValuePair<int, int>>();
		//Sort all troops by count, highest first.
		foreach(KeyValuePair<int,int> troopRegained in troopsRegained) {
			unitListByPriority.Add(troopRegained);
		}
		unitListByPriority.Sort(delegate(KeyValuePair<int,int> firstPair, KeyValuePair<int, int> nextPair) {
			return nextPair.Value.CompareTo(firstPair.Value);
		});
		
		foreach(KeyValuePair<int,int> troopRegained in unitListByPriority) {
			yield return new WaitForSeconds(GameConstants.TIME_BETWEEN_TROOPS_IN_ANIM_POPUP);
			yield return this.StartSecureCoroutine(UpdateTroopAnimated(troopRegained.Key, troopRegained.Value));
		}
	}
	
	//Called when we are going to add more than one unit of the same type.
	//It will first put 0 (Scale setted to 0) and after more units are added, it will put the units one by one while animating the text.
	private IEnumerator UpdateTroopAnimated(int index) {
		var newItem = selectableList.GetItem(index) as UIListItemContainer;
		var value = newItem.gameObject.transform.FindChild("TroopsNumber");
		
		var startScale = new Vector3(0.5f,0.5f,0.5f);
		var midScale = new Vector3(0.75f,0.75f,0.75f);
		var endScale = new Vector3(0.5f,0.5f,0.5f);
		
		value.localScale = startScale;
		for(var animTime=0f; animTime<=2f; animTime += Time.deltaTime*8f) {
			if (animTime <= 1f)
				value.localScale = Vector3.Lerp(startScale, midScale, animTime);
			else if (animTime <= 2f)	
				value.localScale = Vector3.Lerp(midScale, endScale, animTime-1f);
			
			yield return null;
		}
	}
	
	//Called when it's the first unit of this type. Will add the unit and put the count of units in 1. You can add more than one unit.
	private IEnumerator UpdateTroopAnimated(int troopType, int count) {
		var newItem = selectableList.CreateItem(regainedTroopsListObjectPrefab) as UIListItemContainer;
		var thumb = newItem.gameObject.transform.FindChild("BigThumbTroops");
		thumb.GetComponent<PackedSprite>().SetFrame(0, troopType-1);
		
		var value = newItem.gameObject.transform.FindChild("TroopsNumber");
		var countUnitText = value.GetComponent<SpriteText>();
		countUnitText.Text = "+1";
		var unitCount = 1;
		
		var startScale = new Vector3(0.1f,0.1f,0.1f);
		var endScale = new Vector3(0.5f,0.5f,0.5f);
		
		value.localScale = startScale;
		for(var animTime=0f; animTime<=1f; animTime += Time.deltaTime*4f) {
			value.localScale = Vector3.Lerp(startScale, endScale, animTime);
			yield return null;
		}
		AddUnitAndRefreshText(1);
			
		//If there are mulitple units of the same type, animate here.
		if (count > 1) {
			for(var animTime=0f; ; ) {
				animTime += Time.deltaTime*2f;
				var newCount = (int)Mathf.Lerp(1, count, animTime);
				if (newCount-unitCount > 0) {
					AddUnitAndRefreshText(newCount-unitCount);
					unitCount = newCount;
					countUnitText.Text = "+" + unitCount;
				}
				
				if (animTime >= 1f)	break;
				yield return null;
			}
		}
	}
	
	private IEnumerator MoveOrangeToPlace() {
		var startScale = new Vector3(1.75f,1.75f,1.75f);
		var endScale = new Vector3(1f,1f,1f);
		
		var startPos = new Vector3(0,0,-1.8f);
		var endPos = new Vector3(-250,145,-1.8f);
		
		var startRotation = new Vector3(0,0,0);
		var endRotation = new Vector3(0,0,16);
		
		for(var time=0f; time<=1f; time += Time.deltaTime*3f) {
			orangeStar.localScale = Vector3.Lerp(startScale, endScale, time);
			orangeStar.localPosition = Vector3.Lerp(startPos, endPos, time);
			orangeStar.localEulerAngles = Vector3.Lerp(startRotation, endRotation, time);	
			yield return null;
		}
		orangeStar.GetComponent<ParticleGenerator>().InstantiateNewParticleCloud();
	}
	
	//Add units to the regained count and refresh the popup text.
	private void AddUnitAndRefreshText(int count) {
		regainedUnitsCount += count;
		if (regainedUnitsCount == 1)	popupText.Text = "{regain_troops_unit}";
		else popupText.SetText("{regain_troops_units}", "$q", regainedUnitsCount.ToString());
	}
}
