/*
 * Lays out the edit screen's GUI panels against the GUI camera's viewport, plays the animations
 * that fly reward icons from a building or gem tree to the resource bars, and runs the selected
 * building's actions: collect, accelerate, upgrade, delete and opening shop items. Collect reads
 * the player's stock before and after player.Collect and hands the difference to a
 * TriggerCollectAnimation coroutine, which spawns icons over time. Most building actions read the
 * shared currentBuilding field, and several return early when it is null. Coroutines are started
 * through StartSecureCoroutine. Acceleration either runs at once or waits for a confirmation popup
 * whose callback runs the same code.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using BuildingProductionType = SOLNOZO.Model.BuildingStats.BuildingProductionType;

public partial class EditUIManager :MonoBehaviour
{
	
	/// <summary>
	/// Pins panels to the screen edges using the world-space corners of the GUI camera's viewport.
	/// The containers are looked up by scene name through GameObject.Find, which returns null for a
	/// missing name, so renaming one in the scene makes the next access throw.
	/// </summary>
	public void AlignUI()
	{
		Camera guiCamera = Device.GetCamera(Device.Cameras.Gui);
		
		// Viewport (0,0) and (1,1) at the near clip plane become world points, so bottomLeft.x and
		// topRight.x are the left and right screen edges whatever the resolution.
		Vector3 bottomLeft = guiCamera.ViewportToWorldPoint(new Vector3(0,0,guiCamera.nearClipPlane));
		
		Vector3 topRight = guiCamera.ViewportToWorldPoint(new Vector3(1,1,guiCamera.nearClipPlane));
		
		GameObject settingsContainer = GameObject.Find("SettingsPanel Container");
		
		// Only x moves; the settings container keeps its own height and depth and hugs the right
		// edge.
		settingsContainer.transform.position = new Vector3(topRight.x, settingsContainer.transform.position.y, settingsContainer.transform.position.z);
		
		GameObject chatContainer = GameObject.Find("ChatPanel Container");
		
		chatContainer.transform.position = new Vector3(bottomLeft.x, bottomLeft.y, chatContainer.transform.position.z);
		
		GameObject topUIContainer = GameObject.Find("Top UI Panel Container");
		
		topUIContainer.transform.position = new Vector3(bottomLeft.x, topRight.y, topUIContainer.transform.position.z);
		
		if (AMRightButtons != null) {
			
			AMRightButtons.transform.position = new Vector3(topRight.x, AMRightButtons.transform.position.y, 0);
		}
		
		if (AMLeftButtons != null) {
			
			AMLeftButtons.transform.position = new Vector3(bottomLeft.x, AMLeftButtons.transform.position.y, 0);
		}
		
		if (OrganizeModeBuildingList != null) {
			
			// The list gets the full screen width less 10 units and the background's current
			// height, and UpdateCamera runs after the new area is set.
			OrganizeModeBuildingList.viewableArea = new Vector2(topRight.x - bottomLeft.x - 10, OrganizeModeListBackground.height);
			
			OrganizeModeBuildingList.UpdateCamera();
		}
		
		if (OrganizeModeListBackground != null) {
			
			OrganizeModeListBackground.SetSize(topRight.x - bottomLeft.x, OrganizeModeListBackground.height);
		}
		
		
		TopUIPanelBehaviour topUIPanelBehaviour = TopUIPanel.GetComponent<TopUIPanelBehaviour>();
		
		// Below a 16:10 aspect the top UI shrinks: scale = (pixelWidth / 960) * 600 / pixelHeight,
		// so at 1024x768 it is 1.0667 * 600 / 768 = 0.833.
		if (guiCamera.aspect < 1.6f) {
			
			float scale = (guiCamera.pixelWidth / 960f) * 600 / guiCamera.pixelHeight;

			
			topUIContainer.transform.localScale = new Vector3(scale, scale, 1.0f);
			
			// In the narrow layout the resource panel gets a fixed local x inside the scaled
			// container, while the wide layout places it in world space 442 units left of the
			// right edge.
			topUIPanelBehaviour.ResourcePanel.transform.localPosition = new Vector3(228.48f, topUIPanelBehaviour.ResourcePanel.transform.localPosition.y,
			                                                         topUIPanelBehaviour.ResourcePanel.transform.localPosition.z);
			
			
		} else {
			
			topUIContainer.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			
			topUIPanelBehaviour.ResourcePanel.transform.position = new Vector3(topRight.x - 442, topUIPanelBehaviour.ResourcePanel.transform.position.y,
			                                                    topUIPanelBehaviour.ResourcePanel.transform.position.z);
		}
		
		GameObject bottomUIContainer = GameObject.Find("Bottom UI Panel Container");
		
		bottomUIContainer.transform.position = new Vector3(topRight.x, bottomLeft.y, bottomUIContainer.transform.position.z);
		
		
		// The left button panel under the bottom container's first child is moved to the left edge
		// only outside architect mode.
		if (!architectMode) {
			
			Transform buttonsLeftPanel = bottomUIContainer.transform.GetChild(0).Find("ButtonsLeftPanel");
			
			buttonsLeftPanel.position = new Vector3(bottomLeft.x, buttonsLeftPanel.transform.position.y, buttonsLeftPanel.transform.position.z);
		}
		
		GameObject chatPanelContainer = GameObject.Find("ChatPanel Container");
		
		// The chat container is placed at the bottom-left corner again, this time taking its depth
		// from the bottom container.
		chatPanelContainer.transform.position = new Vector3(bottomLeft.x, bottomLeft.y, bottomUIContainer.transform.position.z);
		
		GameObject attackPanelContainer = GameObject.Find("Attack Panel Container");
		
		Transform attackPanel = attackPanelContainer.transform.Find("Attack Panel");
		
		// Same aspect test and scale formula as the top UI. In the narrow case the black stripes
		// are shown and the background holder scales halfway back toward 1, e.g. (0.833 + 1) * 0.5
		// = 0.917.
		if (guiCamera.aspect < 1.6f) {
			
			float attackScale = (guiCamera.pixelWidth / 960f) * 600 / guiCamera.pixelHeight;
			
			attackPanelContainer.transform.localScale = new Vector3(attackScale, attackScale, 1.0f);

			
			foreach (GameObject stripe in attackPanel.GetComponent<AttackPanelPopupBehaviour>().blackStripes) {
				
				stripe.SetActive(true);
			}
			
			GameObject.Find("Attack Panel/BackgroundHolder").transform.localScale = new Vector3((attackScale+1)*0.5f,(attackScale+1)*0.5f,1.0f);
			
		} else {
			
			attackPanelContainer.transform.localScale = new Vector3(1f, 1f, 1.0f);
			
			
			foreach (GameObject stripe in attackPanel.GetComponent<AttackPanelPopupBehaviour>().blackStripes) {
				
				stripe.SetActive(false);
			}
			
			GameObject.Find("Attack Panel/BackgroundHolder").transform.localScale = new Vector3(1.0f,1.0f,1.0f);
		}
		
		// Runs in both layouts, after the stripes' visibility has been set.
		attackPanel.GetComponent<AttackPanelPopupBehaviour>().AlignBlackStripes(guiCamera);
		
		// Centres the top-centre panel on the midpoint of the two screen edges.
		TopCenterUIPanel.transform.position = new Vector3((bottomLeft.x+topRight.x)/2, TopCenterUIPanel.transform.position.y,
		                                                  TopCenterUIPanel.transform.position.z);
		
		if (ImportantGameObjectHolder.blackBackground != null) {
			
			ImportantGameObjectHolder.blackBackground.AlignSize();
		}
	}
	
	
	/// <summary>
	/// Moves the resource panel up 130 units over 0.75 s and switches it and all its children to
	/// level 2. It then moves the panel down 130 units from where the first move left it, so it
	/// returns to where it started.
	/// </summary>
	public IEnumerator AnimateNectarToTopUIPanel()
	{
		GameObject resourcePanel = TopUIPanel.GetComponent<TopUIPanelBehaviour>().ResourcePanel.gameObject;
		
		LevelSwitcherBehaviour levelSwitcher = resourcePanel.GetComponent<LevelSwitcherBehaviour>();
		
		yield return this.StartSecureCoroutine(AnimationManager.MoveToPosition(resourcePanel, 0.75f, resourcePanel.transform.localPosition + new Vector3(0,130,0)), null);
		
		levelSwitcher.UpdateToLevel(2);
		
		UITools.UpdateAllChildrenLevelSwitcherBehaviour(resourcePanel.transform, 2);
		
		yield return this.StartSecureCoroutine(AnimationManager.MoveToPosition(resourcePanel, 0.75f, resourcePanel.transform.localPosition + new Vector3(0,-130,0)), null);
	}
	
	
	/// <summary>
	/// Runs at most once while nectarShown stays true; the flag is set before anything else, so a
	/// second call made while the animation is still running does nothing.
	/// </summary>
	public void AddNectarToTopUIPanel(bool animate)
	{
		LevelSwitcherBehaviour levelSwitcher = TopUIPanel.GetComponent<TopUIPanelBehaviour>().ResourcePanel.GetComponent<LevelSwitcherBehaviour>();

        if (!nectarShown)
        {
            nectarShown=true;
        	// With animation the level switch happens inside the coroutine between the two moves;
        	// without it, the panel and its children switch at once.
        	if(animate)
        	{
                this.StartSecureCoroutine(AnimateNectarToTopUIPanel(), null);
        	}
        	else
        	{
                levelSwitcher.UpdateToLevel(2);
                UITools.UpdateAllChildrenLevelSwitcherBehaviour(TopUIPanel.GetComponent<TopUIPanelBehaviour>().ResourcePanel.transform, 2);
        	}
        	
            // Both paths mark nectar as introduced and refresh the count of buildings to buy.
            GameManager.Instance.isNectarIntroduced = true;
            RefreshNumberOfBuildingsToBuy();
        }
	}
	
	
	/// <summary>
	/// Uses the building's screen position and grave flag with no layer, so the icons are placed by
	/// local position under the map manager.
	/// </summary>
	public IEnumerator TriggerCollectAnimation(BuildingEditBehaviour building, BuildingStats.BuildingProductionType type, float extraQuantity)
	{
		return TriggerCollectAnimation(building.GetBuildingData().GetScreenPosition(), type, extraQuantity, null, building.GetBuildingData().IsGrave());
	}
	
	
	/// <summary>
	/// Waits until the animation coroutine has spawned its last icon and finished its last wait,
	/// then refreshes the player data.
	/// </summary>
	public IEnumerator TriggerCollectAnimationWithUpdateData(Vector3 screenPosition, BuildingStats.BuildingProductionType type, float extraQuantity, string layerName = null, bool isGrave = false)
	{
		yield return this.StartSecureCoroutine(TriggerCollectAnimation(screenPosition,type, extraQuantity, layerName, isGrave), null);
		
		UpdatePlayerData();
	}
	
	
	/// <summary>
	/// Defaults to gems: ruby bar, prefab 4, and a capacity equal to the quantity, which gives a
	/// ratio of 1. Experience keeps that capacity, so gems and experience always produce six icons.
	/// </summary>
	public IEnumerator TriggerCollectAnimation(Vector3 screenPosition, BuildingStats.BuildingProductionType type, float extraQuantity, string layerName = null, bool isGrave = false, float delay = 0f)
	{
		yield return new WaitForSeconds(delay);
		
		Player playerData = GameManager.GetPlayerData();
		
		UIProgressBar targetProgressBar = RubyProgressBar;
		
		int prefabIndex = 4;
		
		float capacity = extraQuantity;
		
		if (type == BuildingProductionType.Beer) {
			
			targetProgressBar = BeerProgressBar;
			prefabIndex = 1;
			capacity = playerData.GetBeerCapacity();
			
		} else if (type == BuildingProductionType.Gold) {
			
			targetProgressBar = GoldProgressBar;
			prefabIndex = 0;
			capacity = playerData.GetGoldCapacity();
			
		} else if (type == BuildingProductionType.Nectar) {
			
			targetProgressBar = NectarProgressBar;
			prefabIndex = 3;
			capacity = playerData.GetNectarCapacity();
			
		} else if (type == BuildingProductionType.Experience) {
			
			targetProgressBar = ExperienceProgressBar;
			prefabIndex = 2;
		}
		
		// The icon count is max(1, six times the share of capacity collected). The loop compares
		// an int with this float, so fractions round up: 550 gold against 1000 capacity gives 3.3,
		// and i runs 0 to 3 for four icons.
		float quantityRatio = extraQuantity / capacity;
		
		float numberOfLootIcons = Mathf.Max(1f, quantityRatio * 6f);
		
		if (isGrave) {
			
			// A grave always spawns a single icon.
			numberOfLootIcons = 1f;
		}
		
		EditMapManager mapManager = ImportantGameObjectHolder.editMapManager;
		
		for (int i = 0; i < numberOfLootIcons; i++) {
			
			RewardBehaviour reward = ((GameObject)Instantiate(mapManager.RewardsPrefab[prefabIndex])).GetComponent<RewardBehaviour>();
			
			reward.transform.parent = mapManager.transform;
			
			// With a layer name the icon moves to that layer, gets a world position and is forced
			// to its target. Otherwise screenPosition is used as a local position under the map
			// manager.
			if (layerName != null) {
				
				MapManager.ChangeLayer(reward.gameObject, LayerMask.NameToLayer(layerName));
				reward.fallOnSide = true;
				reward.forceTargetPos = true;
				reward.transform.position = screenPosition;
				
			} else {
				
				reward.transform.localPosition = screenPosition;
			}
			
			if (isGrave) {
				
				reward.fallOnSide = true;
			}
			
			// only the first icon carries the collected amount and updates the progress bar
			bool isFirst = (i == 0);
			
			// Icons after the first have no bar or target, and the true third argument to Init
			// sets them apart from the first.
			reward.progressBar = isFirst ? targetProgressBar.GetComponent<ProgressBarBehaviour>() : null;
			reward.targetObject = isFirst ? targetProgressBar.transform : null;
			
			// Each icon's Init point is 15 units to the right of its spawn point, at z -1.
			reward.Init(new Vector3(reward.transform.localPosition.x + 15f, reward.transform.localPosition.y, -1),
			            isFirst ? extraQuantity : 0f, !isFirst);
			
			// Wait a little before triggering the next one
			yield return new WaitForSeconds(0.15f);
		}
	}
	
	

    /// <summary>
    /// Spreads experience over at most ten icons. expPerStar is the truncated share and the last
    /// icon takes whatever is left: 23 exp gives ten icons, nine of 2 and a last of 23 - 18 = 5.
    /// Zero or negative exp spawns none.
    /// </summary>
    private IEnumerator TriggerCollectExperienceAnimation(Vector3 position, int exp, bool spawnFromBuilding)
    {
        UIProgressBar targetProgressBar = ExperienceProgressBar;

        // instantiate some resources
        float numberOfLootIcons = Mathf.Min(exp, 10);
        int expPerStar = (int)(exp/numberOfLootIcons);

        EditMapManager mapManager = ImportantGameObjectHolder.editMapManager;

        for (int i = 0; i < numberOfLootIcons; i++) {

            // Stops the sequence if the resource manager has gone away between icons.
            if (!GameManager.Instance.resourceManager) {

                yield break;
            }

            // Icons come from the resource manager's pool, keyed by the experience prefab's name,
            // and are parented to the map manager or to the achievement button.
            GameObject rewardObject = GameManager.Instance.resourceManager.GetObjectFromPool(
                mapManager.RewardsPrefab[2].name, mapManager.RewardsPrefab[2],
                spawnFromBuilding ? mapManager.transform : AchievementButton.transform);


            RewardBehaviour reward = rewardObject.GetComponent<RewardBehaviour>();
            //put the reward behaviour on the awards
            reward.transform.localPosition = position;
            reward.fallOnSide = true;
            // The icon and its first child both take the in-game GUI layer or the achievement
            // button parent's layer, so they render with the object they are parented to.
            reward.gameObject.layer = spawnFromBuilding ? LayerMask.NameToLayer("GUI InGame") :
                                                            AchievementButton.transform.parent.gameObject.layer;

            reward.transform.GetChild(0).gameObject.layer = spawnFromBuilding ? LayerMask.NameToLayer("GUI InGame") :
                                                                                AchievementButton.transform.parent.gameObject.layer;

            // From a building, each icon flies to the experience bar with its share. Otherwise the
            // icons are half size, are flagged by Init's third argument, and the bar refreshes at
            // once for every icon.
            if (spawnFromBuilding) {
                reward.progressBar = targetProgressBar.GetComponent<ProgressBarBehaviour>();
                reward.targetObject = targetProgressBar.transform;

                reward.Init(new Vector3(reward.transform.localPosition.x + 15f, reward.transform.localPosition.y, -1),
                                    i == numberOfLootIcons - 1 ? exp : Mathf.Min(expPerStar, exp));                    
            } else {                
                reward.transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
                reward.Init(new Vector3(reward.transform.localPosition.x + 15f, reward.transform.localPosition.y, -1),
                                              i == numberOfLootIcons - 1 ? exp : Mathf.Min(expPerStar, exp), true);
                targetProgressBar.GetComponent<ProgressBarBehaviour>().UpdateToNewValue();
            }

            // Decreasing exp after each icon is what leaves the remainder for the last one.
            exp -= expPerStar;
            
            // Wait a little before triggering the next one
            yield return new WaitForSeconds(0.05f);
        }
    }


    /// <summary>
    /// Polls once a second until the resource manager is ready, then waits one more second before
    /// showing anything.
    /// </summary>
    public IEnumerator ShowGiftsNotifications(List<Gift> gifts)
    {
        while (!GameManager.Instance.resourceManager.IsReady()) {

            yield return new WaitForSeconds(1f);
        }

        yield return new WaitForSeconds(1);

        // If no chat panel is found, no gift is shown at all.
        if (ChatPanel.FindChatPanel() != null) {

            ChatPanel chat = ChatPanel.FindChatPanel();
            NotificationPanel notification = ImportantGameObjectHolder.notificationPanel;

            foreach (Gift gift in gifts) {

                // Only gifts of type 0 are shown; all other types are skipped.
                if (gift.type == 0) {

                    // The prefix is "#", the current UTC time in milliseconds (ticks are 100 ns,
                    // so dividing by 10000 gives ms), "#", the chat panel's special tag and a
                    // closing "#".
                    string chatMsgPrefix = "#" + System.DateTime.UtcNow.Ticks/10000L + "#"
								            + ChatPanel.SPECIALTAG + "#";

                    chat.ShowGuildLocalMessage(gift.senderName, chatMsgPrefix + gift.GetDisplayString());

                    // Each gift goes both to the guild chat and to the notification panel, half a
                    // second apart.
                    notification.AddText(gift.GetDisplayString());
               
                    yield return new WaitForSeconds(0.5f);
                }
            }
        }
    }


    /// <summary>
    /// Only stores the count on the GameManager; nothing is displayed here.
    /// </summary>
    public void ShowFacebookMessagesToReadStamp(int count)
    {
        GameManager.Instance.giftsCount = count;
    }
    
    
    public void ShowTroopRequestsStamp(bool show)
    {
        // If the guild button has no Stamp child, nothing happens; otherwise the stamp is hidden
        // when show is false.
        if (GuildButton.transform.FindChild("Stamp")) {

            GuildButton.transform.FindChild("Stamp").GetComponent<PackedSprite>().Hide(!show);
        }
    }
    
    
    /// <summary>
    /// One icon per gem. Each icon removes one gem from the tree's value and carries 1 to the ruby
    /// bar, with the tree's local position as its start. Icons are moved to the given layer before
    /// parenting and are forced to their target, 0.01 s apart.
    /// </summary>
    public IEnumerator GemsFountainAnimationOnGUI(GemTreeAnimationBehaviour gemTreeAnim, int value, string layerName)
    {
        UIProgressBar targetProgressBar = RubyProgressBar;
        int numberOfLootIcons = value;

        EditMapManager mapManager = ImportantGameObjectHolder.editMapManager;

        for (int i = 0; i < numberOfLootIcons; i++) {

            // spawn from the map
            RewardBehaviour reward = ((GameObject)Instantiate(mapManager.RewardsPrefab[4])).GetComponent<RewardBehaviour>();
             
            // put the reward behaviour on the awards
            MapManager.ChangeLayer(reward.gameObject, LayerMask.NameToLayer(layerName));
            reward.transform.parent = mapManager.transform;
            reward.transform.localPosition = gemTreeAnim.transform.localPosition;
            reward.fallOnSide = true;
            reward.forceTargetPos = true;
            reward.progressBar = targetProgressBar.GetComponent<ProgressBarBehaviour>();
            reward.targetObject = targetProgressBar.transform;

            gemTreeAnim.RemoveGemValue(1);

            reward.Init(new Vector3(reward.transform.localPosition.x + 15f, reward.transform.localPosition.y, -1), 1);

            // Wait a little before triggering the next one
            yield return new WaitForSeconds(0.01f); // (wait less because we make less changes then the 3 types)            
        }
	}

	
	
	/// <summary>
	/// Same as the fountain version but with no layer change and no forced target, and a 0.1 s gap
	/// between icons.
	/// </summary>
	public IEnumerator TriggerGemsCollectAnimation(GemTreeAnimationBehaviour gemTreeAnim, int value)
	{
        UIProgressBar targetProgressBar = RubyProgressBar;
        int numberOfLootIcons = value;

        EditMapManager mapManager = ImportantGameObjectHolder.editMapManager;

        for (int i = 0; i < numberOfLootIcons; i++) {


			// spawn from the map
			RewardBehaviour reward = ((GameObject)Instantiate(mapManager.RewardsPrefab[4])).GetComponent<RewardBehaviour>();
			
			// put the reward behaviour on the awards
			reward.transform.parent = mapManager.transform;
			reward.transform.localPosition = gemTreeAnim.transform.localPosition;
			reward.fallOnSide = true;
			reward.progressBar = targetProgressBar.GetComponent<ProgressBarBehaviour>();
			reward.targetObject = targetProgressBar.transform;

            gemTreeAnim.RemoveGemValue(1);

            reward.Init(new Vector3(reward.transform.localPosition.x + 15f, reward.transform.localPosition.y, -1), 1);
			
			// Wait a little before triggering the next one
            yield return new WaitForSeconds(0.1f); // on attend moins longtemps comme il y en a plus			
		}				
	}
	
	
	public void AddBeer()
	{
		// Shop index: the base of 9 drops by 1 on mobile and rises by 2 once the player has bought
		// anything, so a desktop player with past purchases lands on 11 and a mobile player with
		// none on 8.
		int position = 9 - (Device.IsMobile() ? 1 : 0) + (GameManager.Instance.totalBuys > 0 ? 2 : 0);
		
		ShowItemInShop(position, ShopStats.Category.Currencies);
	}
	
	public void AddGold()
	{
		// Same rule with a base index of 6.
		int position = 6 - (Device.IsMobile() ? 1 : 0) + (GameManager.Instance.totalBuys > 0 ? 2 : 0);
		
		ShowItemInShop(position, ShopStats.Category.Currencies);
	}
	
	
	public void AddNectar()
	{
		// Same rule with a base index of 12.
		int position = 12 - (Device.IsMobile() ? 1 : 0) + (GameManager.Instance.totalBuys > 0 ? 2 : 0);
		
		ShowItemInShop(position, ShopStats.Category.Currencies);
	}

	
	public void AddGems()
	{
        // Gems use a base of 3 but add only 1 after past purchases.
        int position = 3 - (Device.IsMobile() ? 1 : 0) + (GameManager.Instance.totalBuys > 0 ? 1 : 0);
		
		ShowItemInShop(position, ShopStats.Category.Currencies);
	}
	
	
	public void AddWorker()
	{
		// Fixed index in the resources category, with no mobile or purchase offset.
		ShowItemInShop(7, ShopStats.Category.Resources);
	}
	
	
	public void AddProtection()
	{
		// Fixed index in the shields category.
		ShowItemInShop(1, ShopStats.Category.Shields);
	}
	
	
	/// <summary>
	/// Opens the shop popup on a category and scrolls to the item, less the skipped item count
	/// capped at 4. Position 11 with 6 skipped scrolls to 7; position 3 with 3 skipped gives 0 and
	/// does not scroll.
	/// </summary>
	public ShopDetailPopupBehaviour ShowItemInShop(int position, ShopStats.Category category)
	{
		ShopDetailPopupBehaviour shopPopup = GenericPopupBehaviour.GetPopup("Shop Details Panel").GetComponent<ShopDetailPopupBehaviour>();
		
		shopPopup.DisplayCategory(category, true, false);
		
		if (position - ((shopPopup.itemsSkipped <= 4) ? shopPopup.itemsSkipped : 4) > 0) {
			
			shopPopup.selectableList.ScrollToItem(position - ((shopPopup.itemsSkipped <= 4) ? shopPopup.itemsSkipped : 4), 0);
		}
		
		return shopPopup;
	}
	
	
	public void ShowItemInShopAndMakeButtonBlink(int position, ShopStats.Category category)
	{
		ShopDetailPopupBehaviour shopPopup = ShowItemInShop(position, category);
		
		// The item is fetched by the unadjusted position, and its button child is named category,
		// "Shop" and position, e.g. "CurrenciesShop11".
		UIListItemContainer item = shopPopup.selectableList.GetItem(position) as UIListItemContainer;
		
		GameObject button = item.transform.FindChild(category + "Shop" + position).gameObject;
		
		// A FadingSprite is added, faded to black, then started, which makes the button blink.
		button.AddComponent(typeof(FadingSprite));
		
		button.GetComponent<FadingSprite>().FadeToBlack();
		
		button.GetComponent<FadingSprite>().StartFade();
	}


	/// <summary>
	/// Experience from a building flies to the experience bar from the map.
	/// </summary>
	public void CollectExperience(Building building, int exp)
	{
        this.StartSecureCoroutine(TriggerCollectExperienceAnimation(building.GetScreenPosition(),exp, true), null);
	}
	
    /// <summary>
    /// Experience from a bare point takes the achievement-button path: small icons and an immediate
    /// bar refresh.
    /// </summary>
    public void CollectExperience(Vector3 position, int exp)
    {
        this.StartSecureCoroutine(TriggerCollectExperienceAnimation(position, exp, false), null);
    }
	
	public void UpdateLevel()
	{
		Level.Text = GameManager.GetPlayerData().GetLevel().ToString();
	}

	/// <summary>
	/// True only when a building is selected, player data exists and the building's resource store
	/// is not full. Production types other than beer, gold and nectar always count as having space.
	/// </summary>
	public bool IsSpaceToCollect()
	{
		Player player = GameManager.GetPlayerData();
		
		if (currentBuilding != null && player != null) {
			
			BuildingProductionType productionType = currentBuilding.GetBuildingData().GetProductionType();
			
			return !((productionType == BuildingProductionType.Beer && player.GetBeer() >= player.GetBeerCapacity())||(productionType == BuildingProductionType.Gold && player.GetGold() >= player.GetGoldCapacity()) || (productionType == BuildingProductionType.Nectar && player.GetNectar() >= player.GetNectarCapacity()));
		}
		
		return false;
	}
	
	
	public void Collect()
	{
		Player player = GameManager.GetPlayerData();
		
		if (currentBuilding != null && player != null) {
			
			BuildingProductionType productionType = currentBuilding.GetBuildingData().GetProductionType();
			
			
			// A building that is busy with an action shows a busy message and nothing is
			// collected.
			if (currentBuilding.GetBuildingData().HasActionInProgress() == true) {				
				 
				MessagePopupBehaviour.DisplayMessage("{message_busy_title}", "{message_busy_text}", "{ok}", null);
				
				return;
			}
			
			// On a full store, beer and nectar get their own notice; any other type gets the gold
			// one. The map then points at the matching container.
			if (IsSpaceToCollect() == false) {
				
				string notificationText = string.Empty;
				
				if (productionType == BuildingProductionType.Beer) {
					
					notificationText = "{notification_beerfull}";
				}
				
				else if (productionType == BuildingProductionType.Nectar) {
					
					notificationText = "{notification_nectarfull}";
				}
				
				else {
					
					notificationText = "{notification_goldfull}";
				}
				
				ImportantGameObjectHolder.notificationPanel.AddText(notificationText);
				
				ImportantGameObjectHolder.editMapManager.PointAtContainer(productionType, false);
				
				return;
			}
			
			// The amount shown is the change in the player's stock across player.Collect, so 800
			// before and 1000 after animates 200.
			int amountBefore = (productionType == BuildingProductionType.Beer) ? player.GetBeer() : (productionType == BuildingProductionType.Nectar) ? player.GetNectar() : player.GetGold();
			
			player.Collect(currentBuilding.GetBuildingData());
			
			int amountAfter = (productionType == BuildingProductionType.Beer) ? player.GetBeer() : (productionType == BuildingProductionType.Nectar) ? player.GetNectar() : player.GetGold();
			
			// The sound id is chosen by production type, with gold as the fallback, matching the
			// icon path.
			SoundManager.Instance.PlaySound((productionType == BuildingProductionType.Beer) ? 70 : (productionType == BuildingProductionType.Nectar) ? 85 : 83);
			
			this.StartSecureCoroutine(TriggerCollectAnimation(currentBuilding, productionType, amountAfter - amountBefore), null);
		}
	}
	
	
	
	public void CollectGemsFromGemTree(GemTreeAnimationBehaviour gemTreeAnim, int value)
	{
        // The gems are stored before the animation starts, so the animation is only visual.
        GameManager.GetPlayerData().StoreHardCurrency(value);

		this.StartSecureCoroutine(TriggerGemsCollectAnimation(gemTreeAnim, value), null);

	}
	

	public void CollectGemsFontain(GemTreeAnimationBehaviour gemTreeAnim, int value, string layerName)
	{

        Player player = GameManager.GetPlayerData();
		
		// The gems are stored only when the hard currency differs from gemsTotalWithEventGift; the
		// animation plays either way.
		if (player.GetHardCurrency() != player.gemsTotalWithEventGift)
		{
			player.StoreHardCurrency(value);
		}

        this.StartSecureCoroutine(GemsFountainAnimationOnGUI(gemTreeAnim, value, layerName), null);		
	}
	
	private void Delete()
	{
		// The buttons are refreshed even when no building is selected.
		if (currentBuilding != null) {
			
			currentBuilding.StartDelete();
		}
		
		RefreshCurrentButtons();
	}
	
	
	public void Accelerate()
	{
		if (currentBuilding == null) {
			
			return;
		}
		
		Building building = currentBuilding.GetBuildingData();
		
		// The gem price comes from the time left on the building's current action.
		int price = WorldStats.GetPriceForAccelerationInSeconds(building, building.GetCurrentActionTimeLeftInSeconds(), null);
		
		// When confirmation is required, a player short of gems is sent to buy gems; otherwise a
		// popup with the price as $amount calls OnAccelerationConfirm on acceptance. Without
		// confirmation it accelerates at once.
		if (GameManager.Instance.ShouldDisplayGemSpendingConfirmation(price)) {
			
			if (price > GameManager.GetPlayerData().GetHardCurrency()) {
				
				ProposeToBuyGems();
			}
			
			else {
				
				NewConfirmationPopupBehaviour confirmationPopup = (GenericPopupBehaviour.GetPopupWithoutActivation("NewConfirmationPanel")
				                                       .GetComponent<NewConfirmationPopupBehaviour>());
				
				confirmationPopup.Display("{newconfirm_title}", "{newconfirm_text}", OnAccelerationConfirm, null, false, new Dictionary<string, string>() {{"$amount", price.ToString()}});
			}
		}
		
		else {
			
			AccelerateWithoutConfirmation();
		}
	}
	
	
	private void AccelerateWithoutConfirmation()
	{
		if (currentBuilding == null) {
			
			return;
		}
		
		Building building = currentBuilding.GetBuildingData();
		
		// The time left is read before the accelerating call, and that value is what goes to the
		// GameManager.
		int timeLeft = building.GetCurrentActionTimeLeftInSeconds();
		
		if (GameManager.GetPlayerData().AccelerateCurrentAction(building) == true) {
			
			// Gem trees start their gem animation before the GameManager handles the acceleration;
			// other buildings go straight to AccelerateBuilding.
			if (Building.IsTreeWithGems(building) == true) {
				
				initGemTreeAnimation(building);
				
				GameManager.Instance.AccelerateGemTree(building, timeLeft);
			}
			
			else {
				
				GameManager.Instance.AccelerateBuilding(building, timeLeft);
			}
		}
		
		else {
			
			// A failed acceleration sends the player to buy gems.
			ProposeToBuyGems();
		}
		
		RefreshCurrentButtons();
	}
	
	public void OnAccelerationConfirm(IUIObject obj)
	{
		AccelerateWithoutConfirmation();
	}
	
	private void ProposeToBuyGems()
	{
		// The price is computed again from currentBuilding, which is used without a null check, so
		// callers must have a building selected.
		int price = WorldStats.GetPriceForAccelerationInSeconds(currentBuilding.GetBuildingData(),
		                                                        currentBuilding.GetBuildingData().GetCurrentActionTimeLeftInSeconds(),
		                                                        null);
		
		TransactionsHelper.StartTransaction(ShopStats.Currency.Gems, price);
	}
	
	
	private void SelectRowOfWalls()
	{
		// The wall-row selection is handled entirely by the map manager.
		ImportantGameObjectHolder.editMapManager.SelectAllRowsOfWalls();
	}
	
	
	private void FlipRowOfWalls()
	{
		// Flipping the wall row is also left to the map manager.
		ImportantGameObjectHolder.editMapManager.FlipRowOfWalls();
	}
	
	
	private void DisplayUpgradePopup()
	{
		// A multiselection takes priority over a single selected building.
		if (currentMultiselection != null) {
			
			UpgradePopupBehaviour upgradePopup = GenericPopupBehaviour.GetPopup("Update Panel").GetComponent<UpgradePopupBehaviour>();
			
			upgradePopup.Display(currentMultiselection);
		}
		
		else if (currentBuilding != null) {
			
			UpgradePopupBehaviour upgradePopup = GenericPopupBehaviour.GetPopup("Update Panel").GetComponent<UpgradePopupBehaviour>();
			
			upgradePopup.Display(currentBuilding);
		}
	}
	
	
	/**************************************/
	//functions to manage the secondary buttons panel
	
	private void ShowSecondaryButtons(SecondaryPanelType type)
	{
		// While m_hideSecondaryButtons is set the panel is not shown.
		if (m_hideSecondaryButtons) {
			
		    return;
		}

        SecondaryButtonHolder.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        // Buttons sit 120 units apart, centred by integer half-width plus 74: three buttons give a
        // width of 360 and x values of -106, 14 and 134. The holder is reset to scale 1 for the
        // layout and shrunk to 0.8 afterwards.
        int totalWidth = DisplayedSecondaryButtons.Count*120;

        for (int i = 0; i < DisplayedSecondaryButtons.Count; i++) {

            DisplayedSecondaryButtons[i].transform.parent = SecondaryButtonHolder.transform;
            DisplayedSecondaryButtons[i].transform.localPosition =  new Vector3(i * 120 - totalWidth / 2 + 74, 0, -1);
        }

        SecondaryButtonHolder.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);


		//animate it coming in
		SecondaryButtonHolder.BringIn();
		
		//set building name position
		AdjustBuildingNamePosition(type);
	}
	
	
	private void HideSecondaryButtons(SecondaryPanelType type)
	{
		// Unlike ShowSecondaryButtons, this proceeds only when m_hideSecondaryButtons is set. It
		// dismisses the holder, destroys the buttons and repositions the building name.
		if (!m_hideSecondaryButtons) {
			
		    return;
		}
		
		SecondaryButtonHolder.Dismiss();
		
		DestroyDisplayedSecondaryBuildingButtons();
		
		AdjustBuildingNamePosition(type);
	}
	
	
	public void OnBuildingUpgradeCommenced(Building building, BuildingStats newLevelStats)
	{
		Player player = GameManager.GetPlayerData();

        // Nothing is logged without player data.
        if (player != null)
        {
            // Nectar-priced buildings send a nectar log request with the new level's build cost.
            if (building.GetBuildingCurrency() == BuildingStats.BuildingProductionType.Nectar)
            {
                GameManager.Instance.GetNetworkManager().SendNectarLogRequest(
				NectarLogRequest.RequestForBuyingBuilding(player, building.GetType(), newLevelStats.GetBuildCost() ) );
            }


            // A town hall upgrade is logged and also requests a bonus offer from pack 101.
            if (building.GetType() == BuildingStats.TYPE_TOWNHALL) //if town hall
            {
                GameManager.Instance.LogTownhallUpgrade();
                GetBonusOfferFromPack(101);
            }
        }
	}
	
	
	private void DisplayRepairUpgradePopup()
	{
		// Unlike DisplayUpgradePopup, this ignores any multiselection and uses only the single
		// building.
		if (currentBuilding != null) {
			
			UpgradePopupBehaviour upgradePopup = GenericPopupBehaviour.GetPopup("Update Panel").GetComponent<UpgradePopupBehaviour>();
			
			upgradePopup.Display(currentBuilding);
		}
	}
	
	
	#region tutorial
	
	
	public void DisplayTrainPopup()
	{
		// Clears the training tutorial flag before opening the popup. currentBuilding is used
		// without a null check, so a building must be selected.
		IsTutoTrainTroops = false;
		
		TrainingPopupBehaviour trainingPopup = GenericPopupBehaviour.GetPopup("Training Panel").GetComponent<TrainingPopupBehaviour>();
		
		trainingPopup.Display(currentBuilding.GetBuildingData());
	}
	
	public void DisplayAnyTavern(bool nectarTavern)
	{
		// The flag picks the nectar tavern or the beer tavern.
		if (nectarTavern)
			DisplayAvailableNectarTavern();
		else
			DisplayAvailableBeerTavern();
	}

	#endregion tutorial
}
