/*
 * Shows a guild war popup with rewards, both guilds' names, scores and emblems, a countdown and a
 * ranked member list, and can start an attack. Display resets the list, sends two server requests
 * and opens the panel. Both replies arrive in OnGuildDataRequestCompleteHandler, and FillList runs
 * only once both the roster and warMembers are set. FillList then waits for the panel's opening
 * transition to end (readyToShow) before building rows. Emblem placeholders are swapped for
 * downloaded icon holders through a callback, and Update closes the popup once the war is no
 * longer active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class GuildWarPopupBehaviour : GenericPopupBehaviour {
	
	public UIScrollList selectableList;
	public GameObject ListItemPrefab;

	public SpriteText PlayerGuildName;
	public SpriteText PlayerGuildScore;	
	public SpriteText OponentGuildName;
	public SpriteText OponentGuildScore;
	public SpriteText WarEndTimer;

	public PackedSprite[] GuildEmblems;
	public GameObject loading;
	/// <summary>
	/// Cleared by Display and set only by PanelTransitionEnd; FillList polls it so rows are built
	/// after the panel has finished appearing.
	/// </summary>
	private bool readyToShow;
	
	public SpriteText GemsToWin;
	public SpriteText CrownsToWin;
	public SpriteText CrownsToLose;	

	/// <summary>
	/// A member's war points merged with roster details; the -1 and "Left Guild." defaults stay on
	/// point entries whose id is not in the current roster, which hides their honor and league
	/// icons.
	/// </summary>
	public class WarMember : GuildDataRequest.MemberPoints {
		public int crowns = -1;
		public int honor = -1;
		public int guildRole = -1;
		public int leagueType = -1;
		public string name = "Left Guild.";
	}
	
	private Guild guild;
	private GuildWar war;
	/// <summary>
	/// Null until the points reply arrives; built from that reply, or left empty if it fails, then
	/// extended and pruned in FillList.
	/// </summary>
	private List<WarMember> warMembers;
	
	/// <summary>
	/// Their string forms are prefixed to score text to tint it: green for leading or positive
	/// values, red for trailing or negative ones.
	/// </summary>
	private Color Green = new Color(208.0f / 255.0f,235.0f / 255.0f,81.0f/ 255.0f, 1.0f);
	private Color Red = new Color(255.0f / 255.0f, 058.0f / 255.0f, 012 / 255.0f );
	
	/// <summary>
	/// Decides in Close where the player is sent next.
	/// </summary>
	private GenericPopupBehaviour caller;

	
	/// <summary>
	/// The list is hidden behind the loading indicator and readyToShow is reset before the requests
	/// go out, so replies that arrive early still wait for the transition; the delegate is added
	/// before the panel is shown.
	/// </summary>
	public void Display(GuildWar war, bool fadeIn, GenericPopupBehaviour caller)
	{
		this.caller = caller;
		
		this.war = war;
		loading.SetActive(true);
		selectableList.gameObject.SetActive(false);
		readyToShow = false;
		guild = null;
		warMembers = null;
		StopCoroutine("FillList");
		RequestDataFromServer();
		
		panel.AddTempTransitionDelegate(PanelTransitionEnd);
		
		if(fadeIn)
			Display();
		else
			DisplayWithoutAppearing();	
		
		UpdateWarInfo();
	}
	
	/// <summary>
	/// Releases FillList and aligns the list camera with the scroll list.
	/// </summary>
	public void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
	{	
		readyToShow = true;
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List),selectableList);
	}
	
	public void UpdateWarInfo()
	{
		if(war == null)
			return;
		
		GemsToWin.Text = "+" + war.GetGemReward();
		CrownsToWin.Text = "+" + war.GetCrownsReward();
		CrownsToLose.Text = '\u00AD'.ToString() + war.GetCrownsLost();
		UpdatePlayerGuild();
		UpdateOponentGuild();
	}
	
	/// <summary>
	/// Both request handlers call this; it returns early until both the roster and the points are
	/// present, so only the second reply starts FillList.
	/// </summary>
	public void UpdateGuildMembersScores()
	{
		if(guild == null || warMembers == null)
			return;
		
		StartCoroutine("FillList");
	}
	
	public IEnumerator FillList()
	{
		// Polls every half second until PanelTransitionEnd has run.
		while(readyToShow == false)
			yield return new WaitForSeconds(0.5f);
		
		loading.SetActive(false);
		selectableList.gameObject.SetActive(true);
		
		// Grows the list to at least one row per roster member; surplus rows are trimmed below
		// once banned members are dropped.
		while(selectableList.Count < this.guild.Members.Count)
		{
			GameObject listItem = (GameObject)Instantiate(ListItemPrefab);
			selectableList.AddItem(listItem);
		}
		
		for(var i = 0; i < this.guild.Members.Count; i++)
		{
			WarMember member = warMembers.Find(obj => obj.id == this.guild.Members[i].id);
			
			// War-banned members are dropped from the ranking; Remove does nothing when they had
			// no points entry.
			if(this.guild.Members[i].warBanned) {
				warMembers.Remove(member);
				continue;
			}
			
			// Roster members without a points entry join with zero scores, so a failed points
			// request still lists the whole roster at 0.
			if(member == null) {
				member = new WarMember();
				member.id = this.guild.Members[i].id;
				member.attackScore = 0;
				member.defenseScore = 0;
				member.finalScore = 0;
				warMembers.Add(member);
			}
			
			member.crowns = this.guild.Members[i].crowns;
			member.honor = this.guild.Members[i].honorLevel;
			member.name = this.guild.Members[i].name;
			member.guildRole = this.guild.Members[i].guildRole;
			member.leagueType = this.guild.Members[i].leagueType;
		}
		
		// Removes rows from the front until there is one per ranked member; point entries for
		// players no longer in the roster still count and keep their default name.
		while(selectableList.Count > warMembers.Count) {
			selectableList.RemoveItem(0,true);
		}
		
		// SORT MEMBERS BY SCORE, THEN HONOR LEVEL, THEN CROWNS
		warMembers.Sort((a, b) => {
			// Descending order because b is compared with a. Example: two members on 5 points with
			// honor 3 and 2 rank as 3 then 2; crowns decide only when honor also ties.
			int result = b.finalScore.CompareTo(a.finalScore);
			if(result == 0) result = b.honor.CompareTo(a.honor);
			if(result == 0) result = b.crowns.CompareTo(a.crowns);
			return result;
		});
		
		for(var i = 0; i < warMembers.Count; i++)
		{
			GameObject listItem = selectableList.GetItem(i).gameObject;
			
			// Rank is the 1-based position after sorting.
			listItem.transform.FindChild("Rank").GetComponent<SpriteText>().Text = "" + (i + 1);
			listItem.transform.FindChild("Crowns").GetComponent<SpriteText>().Text = "" + warMembers[i].crowns;
			
			// Honor is 1-based: honor 1 uses stats index 0 and icon frame 0. A value of -1 hides
			// both the title and the icon.
			if(warMembers[i].honor != -1) {
				listItem.transform.FindChild("HonorTitle").GetComponent<SpriteText>().Text = WorldStats.GetInstance().GetHonorStats()[warMembers[i].honor - 1].GetName();
				listItem.transform.FindChild("RankIcon").GetComponent<PackedSprite>().SetFrame(0, warMembers[i].honor - 1);
			} else {
				listItem.transform.FindChild("HonorTitle").gameObject.SetActive(false);
				listItem.transform.FindChild("RankIcon").gameObject.SetActive(false);
			}
	
			listItem.transform.FindChild("Name").GetComponent<SpriteText>().Text = warMembers[i].name;
			
			if(warMembers[i].guildRole == 1)
				listItem.transform.FindChild("Name").GetComponent<SpriteText>().SetColor(new Color(255f / 255f, 245f / 255f, 104f / 255f, 255f / 255f));
			
			if(warMembers[i].leagueType != -1) {
				listItem.transform.FindChild("LeagueIcon").GetComponent<PackedSprite>().Hide(false);
				// League frames count down from 6, so leagueType 2 shows frame 4.
				listItem.transform.FindChild("LeagueIcon").GetComponent<PackedSprite>().SetFrame(0,6 - warMembers[i].leagueType);
			} else {
				listItem.transform.FindChild("LeagueIcon").GetComponent<PackedSprite>().Hide(true);
			}
			
			string attackScore = warMembers[i].attackScore == 0 ? "0" : (warMembers[i].attackScore > 0 ? Green + "+" + warMembers[i].attackScore : Red + '\u00AD'.ToString() + Mathf.Abs(warMembers[i].attackScore));
			string defenseScore = warMembers[i].defenseScore == 0 ? "0" : (warMembers[i].defenseScore > 0 ? Green + "+" + warMembers[i].defenseScore : Red + '\u00AD'.ToString() + Mathf.Abs(warMembers[i].defenseScore));
			string totalScore = warMembers[i].finalScore == 0 ? "0" : (warMembers[i].finalScore > 0 ? Green + "+" + warMembers[i].finalScore : Red + '\u00AD'.ToString() + Mathf.Abs(warMembers[i].finalScore));
			
			listItem.transform.FindChild("AttackScore").GetComponent<SpriteText>().Text = attackScore;
			listItem.transform.FindChild("DefenseScore").GetComponent<SpriteText>().Text = defenseScore;
			listItem.transform.FindChild("TotalScore").GetComponent<SpriteText>().Text = totalScore;
			
			// The player's own row gets a green tint, with honor taken from local player data
			// rather than the roster.
			if(warMembers[i].id == GameManager.Instance.PlayerData.id) {
				listItem.GetComponent<PackedSprite>().Color = new Color(0.5f,1,0.5f);
				listItem.transform.FindChild("HonorTitle").GetComponent<SpriteText>().Text = WorldStats.GetInstance().GetHonorStats()[GameManager.Instance.PlayerData.GetHonorLevel() - 1].GetName();
				listItem.transform.FindChild("RankIcon").GetComponent<PackedSprite>().SetFrame(0,GameManager.Instance.PlayerData.GetHonorLevel() - 1);
			}
			
			// Yields after every fifth row: after row 5 (i = 4) it waits 0.5 s, and after rows 10,
			// 15 and onward only 0.05 s, which spreads the build over several frames.
			if((i + 1) % 5 == 0)
				yield return new WaitForSeconds(i <= 5 ? 0.5f : 0.05f);
		}
	}
	
	public void UpdatePlayerGuild()
	{
		if(war == null)
			return;
		
		PlayerGuildName.Text = war.guildName;
		// The text starts with a color prefix: green when ahead, red when behind, none on a tie.
		PlayerGuildScore.Text = (war.guildScore > war.oponentGuildScore ? Green.ToString() : (war.guildScore < war.oponentGuildScore ? Red.ToString() : string.Empty));
		PlayerGuildScore.Text += (war.guildScore < 0 ? '\u00AD'.ToString() : string.Empty) + Mathf.Abs(war.guildScore);
		
		// Slots 0 and 1 show the player's guild emblem, slots 2 and 3 the opponent's. A slot not
		// yet named "IconHolder" is still a placeholder and is registered for a download callback;
		// a replaced slot only has its frame set.
		if(GuildEmblems[0].name != "IconHolder") {
			GameManager.Instance.resourceManager.RegisterSpriteToUpdate(GuildEmblems[0].gameObject,"IconHolder",OnIconDownloadedWarPapoup);
		} else {
			GuildEmblems[0].transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(war.guildEmblem,0);
		}
		
		if(GuildEmblems[1].name != "IconHolder") {
			GameManager.Instance.resourceManager.RegisterSpriteToUpdate(GuildEmblems[1].gameObject,"IconHolder",OnIconDownloadedWarPapoup);
		} else {
			GuildEmblems[1].transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(war.guildEmblem,0);
		}
	}
	
	public void UpdateOponentGuild()
	{
		if(war == null)
			return;
		
		OponentGuildName.Text = war.oponentGuildName;
		// Mirrors UpdatePlayerGuild with the comparison reversed, so exactly one side is green
		// when the scores differ.
		OponentGuildScore.Text = (war.oponentGuildScore > war.guildScore ? Green.ToString() : (war.oponentGuildScore < war.guildScore ? Red.ToString() : string.Empty));
		OponentGuildScore.Text += (war.oponentGuildScore < 0 ? '\u00AD'.ToString() : string.Empty) + Mathf.Abs(war.oponentGuildScore);

		if(GuildEmblems[2].name != "IconHolder") {
			GameManager.Instance.resourceManager.RegisterSpriteToUpdate(GuildEmblems[2].gameObject,"IconHolder",OnIconDownloadedWarPapoup);
		} else {
			GuildEmblems[2].transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(war.oponentGuildEmblem,0);
		}
		
		if(GuildEmblems[3].name != "IconHolder") {
			GameManager.Instance.resourceManager.RegisterSpriteToUpdate(GuildEmblems[3].gameObject,"IconHolder",OnIconDownloadedWarPapoup);
		} else {
			GuildEmblems[3].transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(war.oponentGuildEmblem,0);
		}
	}
	
	/// <summary>
	/// Finds which emblem slot the placeholder fills; an unknown placeholder or a hidden popup
	/// leaves it as is. Otherwise it clones the downloaded holder into the placeholder's parent,
	/// position and layer at 0.4 scale. It sets the frame by slot (0–1 own guild, 2–3 opponent) and
	/// names the clone "IconHolder" so later updates only set the frame. Finally it destroys the
	/// placeholder and stores the clone in the slot.
	/// </summary>
	public void OnIconDownloadedWarPapoup(GameObject placeholder, GameObject iconHolder)
	{
		int guildIndex = -1;
		for(int i = 0; i < 4; ++i)
		{
			if(GuildEmblems[i].gameObject == placeholder)
				guildIndex = i;
		}
		if(guildIndex == -1 || isVisible == false)
		{
			return;
		}
		
		GameObject tempHolder = (GameObject)Instantiate(iconHolder);
		tempHolder.transform.parent = placeholder.transform.parent;
		tempHolder.transform.localPosition = placeholder.transform.localPosition;
		int frameId = guildIndex < 2 ? war.guildEmblem : war.oponentGuildEmblem;
		tempHolder.transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(frameId, 0);
		tempHolder.layer = placeholder.layer;
		tempHolder.transform.FindChild("Icon").gameObject.layer = placeholder.layer;
		tempHolder.transform.localScale = new Vector3(0.4f, 0.4f, 1);
		tempHolder.name = "IconHolder";
		// Detaching takes the placeholder out of its parent at once, since Destroy only takes
		// effect at the end of the frame.
		placeholder.transform.parent = null;
		Destroy(placeholder);
		GuildEmblems[guildIndex] = tempHolder.GetComponent<PackedSprite>();
	}
	
	/// <summary>
	/// Both replies go to the same handler, which tells them apart by Method, so they may arrive in
	/// either order.
	/// </summary>
	public void RequestDataFromServer()
	{
		// GET GUILD INFO
		GameManager.Instance.GetNetworkManager().GetGuildData(GameManager.Instance.PlayerData.gid, OnGuildDataRequestCompleteHandler);

		// GET MEMBERS POINTS REQUEST
		GameManager.Instance.GetNetworkManager().GetGuildWarMemberPoints(GameManager.Instance.PlayerData.gid,war.warId,OnGuildDataRequestCompleteHandler);
	}
	
	public void OnGuildDataRequestCompleteHandler(GuildDataRequest req)
	{
		if(req.Result == Request.ResultType.Success) {			
			if (req.Method == "ggd") {
				guild = req.GuildData;
				UpdateGuildMembersScores();
	        }
			
			if (req.Method == "gwmp") {
				// Copies only ids and scores; roster fields are filled in later by FillList.
				warMembers = new List<WarMember>();
				foreach(GuildDataRequest.MemberPoints member in req.membersPoints) {
					warMembers.Add(new WarMember());
					warMembers[warMembers.Count - 1].id = member.id;
					warMembers[warMembers.Count - 1].attackScore = member.attackScore;
					warMembers[warMembers.Count - 1].defenseScore = member.defenseScore;
					warMembers[warMembers.Count - 1].finalScore = member.finalScore;
				}
				UpdateGuildMembersScores();
			}
		} else {
			if(req.Method == "gwmp") {
				warMembers = new List<WarMember>();
				UpdateGuildMembersScores();
			}
		}
	}
	
	/// <summary>
	/// Returning to the attack panel switches the map to attack mode; returning to the guild panel
	/// closes without fading and reopens the guild popup; any other caller just closes.
	/// </summary>
	public override void Close()
	{
		if(caller is AttackPanelPopupBehaviour) {
			CloseWithoutReturning();
			GameObject.Find("EditMapManager").GetComponent<EditMapManager>().GoToAttackMode();
		} else if(caller is GuildPanelPopupBehaviour) {
			CloseWithoutReturningAndFading();
			GameObject.Find("EditUIManager").GetComponent<EditUIManager>().DisplayGuildPopup();
		} else {
			CloseWithoutReturning();
		}
	}
	
	public void CloseWithoutReturning()
	{
		// Rows are cleared on every close, so the next Display rebuilds them.
		StopCoroutine("FillList");
		selectableList.ClearList(true);
		base.Close();
	}
	
	public void CloseWithoutReturningAndFading()
	{
		StopCoroutine("FillList");
		selectableList.ClearList(true);
		CloseWithoutFading();
	}
	
	public void Attack()
	{
		// With no troops able to fight, the player is sent to recruit and the popup closes. A
		// protected player must confirm first, since attacking ends protection. Otherwise the
		// attack scene loads for this war behind a faded background.
		if(GameManager.Instance.PlayerData.GetTotalTroopsCountThatCanFight() == 0) {
			GameObject.Find("EditMapManager").GetComponent<EditMapManager>().ShowRecruitTroopsBeforeFight();
			CloseWithoutReturning();
		} else {
			if(GameManager.Instance.PlayerData.IsProtected()) {
				MessagePopupBehaviour.DisplayMessage("Protection is Active!", "Attacking will cancel\nyour current protection.\nDo you really want to attack?", "Yes", RemoveProtectionConfirmationCallback, LayerMask.NameToLayer("Top"), false);
				MapManager.FadeBlackBackground(-1f,0.6f,0.2f,-1.7f,0,1,true,string.Empty,LayerMask.NameToLayer("Top"));
			} else {
				StartCoroutine(GameManager.Instance.LoadAttackModeSceneWithRandomBattleDataWithDelay(war));
				MapManager.FadeBlackBackground(-1,0.6f,0.2f,-3.5f,-1f,1,true,"Searching for opponent ...",LayerMask.NameToLayer("Top"));
			}
		}
	}
	
	/// <summary>
	/// Runs when the protection prompt is confirmed and starts the same attack load as Attack.
	/// </summary>
	public void RemoveProtectionConfirmationCallback(IUIObject obj)
	{
		MessagePopupBehaviour.Dismiss();
		StartCoroutine(GameManager.Instance.LoadAttackModeSceneWithRandomBattleDataWithDelay(war));
		MapManager.FadeBlackBackground(-1f,0.6f,0.2f,-3.5f,-1f,1,true,"Searching for opponent ...",LayerMask.NameToLayer("Top"));
	}
	
	/// <summary>
	/// Hides the base Update and calls it at the end; a missing or expired war instead closes the
	/// popup and shows a message.
	/// </summary>
	public new void Update()
	{
		if(isVisible == false)
			return;
		
		if(war == null || war.IsActive(GameManager.GetTimeNowInMiliseconds()) == false) {
			CloseWithoutReturningAndFading();
			MessagePopupBehaviour.DisplayMessageAndDismiss("War","War has expired","Ok",LayerMask.NameToLayer("GUI"), true, true);
			return;
		}

		if (war != null) {
			// endTimeStamp ticks divided by 10000 gives milliseconds, from which the current time
			// in milliseconds is subtracted before dividing by 1000, so 90,000 ms left shows as 90
			// seconds.
			WarEndTimer.Text = WorldStats.ConvertSecondsToString((int)((war.endTimeStamp.Ticks / 10000 - GameManager.GetTimeNowInMiliseconds()) / 1000));
		}
		
		base.Update();
	}
	
	public void OnDestroy()
	{
		
	}
}
