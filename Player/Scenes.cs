// The scenes of the build, by index: 0 Loading, 1 Edit (the village), 2 Fight, 3 Pause. The scene
// files are not in the repo, so each scene is built here as the set of objects that the game's code
// finds by name or by type, with the game's components its Awake and Start need; their art and
// prefab content stay the engine's blank placeholders. Objects are made in an order where those
// that others refer to come first.
using System;
using UnityEngine;

namespace GamePlayer
{
	public static class Scenes
	{
		static readonly string[] Names = { "Loading", "Edit", "Fight", "Pause" };

		/// <summary>Registers the scene names and the loader with the frame loop.</summary>
		public static void Register()
		{
			EngineLoop.SceneNames.Clear();
			EngineLoop.SceneNames.AddRange(Names);
			EngineLoop.SceneLoader = Load;
			TutorialCutscene();
		}

		static void Load(int index, string name)
		{
			switch (index)
			{
				case GameManager.LOADING_SCENE:
					Loading();
					break;
				case GameManager.EDIT_SCENE:
					Edit();
					GameStart.VillageToReport = true;
					break;
				case GameManager.FIGHT_SCENE:
					Fight();
					break;
				case GameManager.PAUSE_SCENE:
					Make("PauseScene", typeof(PauseScene));
					break;
			}
			Debug.Log("Scene " + index + " (" + name + ") loaded");
		}

		/// <summary>
		/// Makes the object at the path ("Parent/Child"), making the parents that are missing, and
		/// adds the components to it. As in a scene file, their content is complete before their
		/// Awake runs: the object is made inactive and activated once Complete has filled it.
		/// </summary>
		static GameObject Make(string path, params Type[] components)
		{
			Transform parent = null;
			string[] names = path.Split('/');
			for (int i = 0; i < names.Length - 1; i++)
			{
				Transform found = parent != null ? parent.Find(names[i]) : Root(names[i]);
				if (found == null)
				{
					found = new GameObject(names[i]).transform;
					found.parent = parent;
				}
				parent = found;
			}
			var go = new GameObject(names[names.Length - 1]);
			go.transform.parent = parent;
			go.SetActive(false);
			foreach (Type t in components)
				go.AddComponent(t);
			Complete(go);
			go.SetActive(true);
			return go;
		}

		/// <summary>
		/// Gives the object's components the scene content their Awake and Start use, before they
		/// run, as the scene file does: a popup is an EZ GUI panel that stays active when dismissed,
		/// so that the code can still find it by name, and its close button is a button; the buttons
		/// of the sign-in choice call their methods (LocalButton plays as a guest on a device
		/// account); the map managers have their per-building-type names, the battle's map is
		/// AttackUIManager's prefab, and the children that the code looks up by name under its
		/// objects are made blank.
		/// </summary>
		static void Complete(GameObject go)
		{
			if (go.GetComponent<GenericPopupBehaviour>() != null && go.GetComponent<UIPanel>() == null)
				go.AddComponent<UIPanel>().deactivateAllOnDismiss = false;
			foreach (GenericPopupBehaviour popup in go.GetComponents<GenericPopupBehaviour>())
			{
				popup.desactivateOnClose = false;
				if (popup.CloseButton != null && popup.CloseButton.GetComponent<UIButton>() == null)
					popup.CloseButton.AddComponent<UIButton>();
			}
			AuthenticationChoicePopupBehaviour choice = go.GetComponent<AuthenticationChoicePopupBehaviour>();
			if (choice != null)
			{
				choice.LocalButton.methodToInvoke = "LoginByDeviceID";
				choice.FacebookButton.methodToInvoke = "LoginByFacebook";
				choice.SupportButton.methodToInvoke = "OpenSupportWeb";
			}
			SettingsPanel settings = go.GetComponent<SettingsPanel>();
			if (settings != null)
			{
				Child(settings.Settings, "", typeof(GenericPopupBehaviour));
				Child(settings.MobilePanel, "Chat Language Set", typeof(UIButton));
				foreach (string row in new[] { "Game Language Set", "Chat Language Set" })
				{
					Child(settings.MobilePanel, row + "/Name", typeof(SpriteText));
					Child(settings.MobilePanel, row + "/Value/Label", typeof(SpriteText));
				}
				Child(settings.MobilePanel, "GALabel", typeof(SpriteText));
				Child(settings.MobilePanel, "FBLabel", typeof(SpriteText));
				Child(settings.GAConnectionButton.gameObject, "Frame/GADisable", typeof(PackedSprite));
				Child(settings.GAConnectionButton.gameObject, "Frame/Icon", typeof(PackedSprite));
				Child(settings.FBConnectionButton.gameObject, "Frame/FBDisable", typeof(PackedSprite));
				settings.GAConnectionButton.methodToInvoke = "ConnectToGA";
				settings.FBConnectionButton.methodToInvoke = "ConnectToFB";
			}
			LeaguesPopupBehaviour leagues = go.GetComponent<LeaguesPopupBehaviour>();
			if (leagues != null)
			{
				foreach (string league in new[] { "Rookie", "Advanced", "Hard", "Rock", "Invincible", "Mighty" })
				{
					Child(leagues.LeagueIcon, league + "LeagueIcon");
					Child(leagues.NextLeague, league + "LeagueIconSmall");
				}
				Child(leagues.LeagueIcon, "InfoButton", typeof(UIButton));
				Child(leagues.LeagueIcon, "LeagueIconBanner/LeagueLabelBaner", typeof(SpriteText));
				foreach (string label in new[] { "CongratsLabel", "Congrats2Label", "NextLeagueLabel", "NextLeagueCrownsLabel", "InLeagueLabel" })
					Child(leagues.NextLeague, label, typeof(SpriteText));
				GameObject row = leagues.ListLeagueItemPrefab;
				Child(row, "", typeof(UIListItemContainer), typeof(PackedSprite));
				foreach (string label in new[] { "Rank", "Reward", "Crowns", "Name", "LevelStar/Level", "GuildName", "Progress" })
					Child(row, label, typeof(SpriteText));
				foreach (string sprite in new[] { "RankShining", "BlueStripe", "GreenArrow", "OrangeArrow", "RedArrow", "Sprite" })
					Child(row, sprite, typeof(PackedSprite));
				Child(row, "Details", typeof(UIButton));
			}
			HallOfFamePanelPopupBehaviour hallOfFame = go.GetComponent<HallOfFamePanelPopupBehaviour>();
			if (hallOfFame != null)
			{
				GameObject row = hallOfFame.ListItemPrefab;
				Child(row, "", typeof(UIListItemContainer), typeof(PackedSprite));
				foreach (string label in new[] { "Rank", "Crowns", "PlayerName", "GuildName", "LevelStar/Level", "Progress" })
					Child(row, label, typeof(SpriteText));
				foreach (string sprite in new[] { "LeagueIcon", "BlueStripe", "GreenArrow", "RedArrow", "Sprite" })
					Child(row, sprite, typeof(PackedSprite));
				Child(row, "DetailsButton", typeof(UIButton));
			}
			HelpPopupBehaviour help = go.GetComponent<HelpPopupBehaviour>();
			if (help != null)
			{
				GameObject item = Serialized<GameObject>(help, "m_helpItemPrefab");
				Child(item, "", typeof(UIListItemContainer));
				Child(item, "DescriptionTitle", typeof(SpriteText));
				Child(item, "Selection");
				Child(item, "AxeIcon");
				foreach (string icon in new[] { "IconUI2", "HeroIcon", "CharacterIcon", "NectarIcon", "GuildIcon" })
					Child(item, icon, typeof(PackedSprite), typeof(LevelSwitcherBehaviour));
				Child(item, "Button", typeof(UIRadioBtn));
				Child(Serialized<GameObject>(help, "m_textPrefab"), "", typeof(SpriteText));
			}
			ChatPanel chat = go.GetComponent<ChatPanel>();
			if (chat != null)
			{
				Child(chat.LanguageButton.gameObject, "Label", typeof(SpriteText));
				Child(chat.OutputPrefab, "", typeof(UIListItemContainer));
				foreach (string name in new[] { "WorldOutput", "GuildOutput", "RecruitOutput" })
					Child(chat.OutputPrefab, name, typeof(SpriteText));
			}
			EditUIManager ui = go.GetComponent<EditUIManager>();
			if (ui != null)
			{
				Child(ui.AchievementButton.gameObject, "AchievementStamp/AchievementStampLabel", typeof(SpriteText));
				Child(ui.ButtonHolderPrefab, "", typeof(UIPanel));
				ui.TopUIPanel = GameObject.Find("Top UI Panel");
				ui.BottomUIPanel = GameObject.Find("Bottom UI Panel");
				ui.SettingsPanel = GameObject.Find("SettingsPanel");
				foreach (GameObject panel in new[] { ui.TopUIPanel, ui.BottomUIPanel, ui.SettingsPanel, ui.BottomCenterUIPanel })
					Child(panel, "", typeof(UIPanel)).GetComponent<UIPanel>().deactivateAllOnDismiss = false;
				Hud(ui.TopUIPanel, ui.BottomUIPanel);
				ui.RotateActivities = Child(ui.gameObject, "RotateActivities", typeof(RotateActivities)).GetComponent<RotateActivities>();
				BuildingButtons(ui);
				// the bar of the buy mode: place the new building or give it up
				Child(ui.BuyUIPanel, "", typeof(UIPanel)).GetComponent<UIPanel>().deactivateAllOnDismiss = false;
				foreach (var (button, method) in new[] { ("AcceptBuyButton", "AcceptBuy"), ("RefuseBackModeButton", "CancelBuy") })
				{
					UIButton buy = Child(ui.BuyUIPanel, button, typeof(UIButton)).GetComponent<UIButton>();
					buy.scriptWithMethodToInvoke = ui;
					buy.methodToInvoke = method;
				}
			}
			AttackPanelPopupBehaviour attackPanel = go.GetComponent<AttackPanelPopupBehaviour>();
			if (attackPanel != null)
			{
				attackPanel.blackStripes = new GameObject[4];
				for (int i = 0; i < 4; i++)
					attackPanel.blackStripes[i] = Child(go, "BlackStripe" + i);
			}
			AttackUIManager attackUI = go.GetComponent<AttackUIManager>();
			if (attackUI != null)
			{
				// the battle map is a prefab that AttackUIManager instantiates for the defender's map
				GameObject holder = new GameObject("Prefabs");
				holder.SetActive(false);
				attackUI.VikingsMapManager = attackUI.UndeadsMapManager = Child(holder, "AttackMapManager", typeof(AttackMapManager));
				Child(go, "m_worthyOpponnentIcon", typeof(UIPanel)); // a private serialized field: its placeholder child
				// the top panel and the summary switch their layout by level
				attackUI.TopPanels = new[] { Child(GameObject.Find("Top Panel"), "", typeof(UIPanel), typeof(LevelSwitcherBehaviour)).GetComponent<UIPanel>() };
				Child(attackUI.SummaryScreen.gameObject, "", typeof(LevelSwitcherBehaviour));
				// the summary comes in when the battle ends; its buttons: back to the village, or an instant battle
				attackUI.SummaryScreen.gameObject.SetActive(false);
				foreach (string press in new[] { "LeaveBattleButtonPress", "InstantBattleButtonPress" })
				{
					UIButton button = Child(attackUI.SummaryScreen.gameObject, press.Replace("Press", ""), typeof(UIButton)).GetComponent<UIButton>();
					button.scriptWithMethodToInvoke = attackUI;
					button.methodToInvoke = press;
				}
				// a troop's button: its count, its icon, its lock and the wall breaker's target icon
				Child(attackUI.ActionsButtonsPanel.gameObject, "TroopButtonsContainer", typeof(CenteredButtonLayout));
				attackUI.AddUnitButtonPrefab = Child(holder, "AddUnitButton", typeof(UIRadioBtn));
				Child(attackUI.AddUnitButtonPrefab, "Left", typeof(SpriteText));
				Child(attackUI.AddUnitButtonPrefab, "Icon", typeof(PackedSprite));
				Child(attackUI.AddUnitButtonPrefab, "SpecialTargetIcon", typeof(PackedSprite));
				Child(attackUI.AddUnitButtonPrefab, "Locked").SetActive(false);
				// the three hero buttons: face, name, level, health, lock and special attack
				for (int i = 0; i < attackUI.heroButtons.Length; i++)
				{
					GameObject hero = Child(GameObject.Find("Hero Panel Container"), "HeroButton" + i, typeof(UIRadioBtn));
					Child(hero, "Hero Face", typeof(PackedSprite), typeof(FadingSprite));
					Child(hero, "Hero Name", typeof(SpriteText));
					Child(hero, "Hero Level", typeof(SpriteText));
					Child(hero, "Hero Health", typeof(UIProgressBar));
					Child(hero, "Locked");
					Child(hero, "SpecialAttack").AddComponent("MiniSpecialAttackRestrictionItem"); // an internal class of the game
					attackUI.heroButtons[i] = hero.GetComponent<UIRadioBtn>();
				}
			}
			UpgradePopupBehaviour upgrade = go.GetComponent<UpgradePopupBehaviour>();
			if (upgrade != null)
			{
				// a building's bars (production or damage, capacity or range, health), the list of what a town hall level unlocks, the upgrade button
				upgrade.ProgressBars = new UIProgressBar[3];
				upgrade.ProgressBarUpgrades = new UIProgressBar[3];
				upgrade.ProgressBarLabels = new SpriteText[3];
				for (int i = 0; i < 3; i++)
				{
					upgrade.ProgressBars[i] = Child(go, "ProgressBar" + i, typeof(UIProgressBar)).GetComponent<UIProgressBar>();
					upgrade.ProgressBarUpgrades[i] = Child(go, "ProgressBarUpgrade" + i, typeof(UIProgressBar)).GetComponent<UIProgressBar>();
					upgrade.ProgressBarLabels[i] = Child(go, "ProgressBarLabel" + i, typeof(SpriteText)).GetComponent<SpriteText>();
				}
				upgrade.UnlockList = Child(go, "UnlockList", typeof(UnlockListBehaviour)).GetComponent<UnlockListBehaviour>();
				Child(upgrade.UnlockList.unlockItemTemplatePrefab, "", typeof(UIListItemContainer));
				Child(upgrade.UnlockList.unlockItemTemplatePrefab, "Amount", typeof(SpriteText));
				Child(upgrade.UnlockList.unlockItemTemplatePrefab, "Level", typeof(SpriteText));
				Child(upgrade.UnlockList.unlockItemTemplatePrefab, "TitleFrame");
				Child(upgrade.NotAvailableFrame, "Message Label", typeof(SpriteText));
				Child(upgrade.Multiplicator, "", typeof(SpriteText));
				Child(upgrade.Equation, "", typeof(SpriteText));
				upgrade.UpgradeButton.scriptWithMethodToInvoke = upgrade;
				upgrade.UpgradeButton.methodToInvoke = "ValidateUpgrade";
			}
			InfoPopupBehaviour info = go.GetComponent<InfoPopupBehaviour>();
			if (info != null)
			{
				// a building's bars (up to four for a boost tower) and the list of the troops a camp holds
				info.ProgressBars = new UIProgressBar[4];
				for (int i = 0; i < info.ProgressBars.Length; i++)
					info.ProgressBars[i] = Child(go, "ProgressBar" + i, typeof(UIProgressBar)).GetComponent<UIProgressBar>();
				info.troopList = Child(go, "TroopList", typeof(TroopListBehaviour)).GetComponent<TroopListBehaviour>();
				Child(info.troopList.troopItemTemplatePrefab, "", typeof(UIListItemContainer));
				Child(info.troopList.troopItemTemplatePrefab, "Thumb", typeof(PackedSprite));
				Child(info.troopList.troopItemTemplatePrefab, "Amount", typeof(SpriteText));
			}
			CreateNicknamePopupBehaviour nickname = go.GetComponent<CreateNicknamePopupBehaviour>();
			if (nickname != null)
			{
				// the suggested names
				Child(nickname.Proposition1Button.gameObject, "Proposition1", typeof(SpriteText));
				Child(nickname.Proposition2Button.gameObject, "Proposition2", typeof(SpriteText));
			}
			ShopMenuPopupBehaviour shopMenu = go.GetComponent<ShopMenuPopupBehaviour>();
			if (shopMenu != null)
			{
				// the shop's categories, each opening its list; the stamps count what can still be built
				string[] opens = { "OpenResources", "OpenDefenses", "OpenArmy", "OpenCurrencies", "OpenShields", "OpenShopExtra" };
				UIButton[] options = { shopMenu.option1, shopMenu.option2, shopMenu.option3, shopMenu.option4, shopMenu.option5, shopMenu.option6 };
				for (int i = 0; i < options.Length; i++)
					Child(options[i].gameObject, "", typeof(UIButton)).GetComponent<UIButton>().methodToInvoke = opens[i];
				Child(shopMenu.option6.gameObject, "control_text", typeof(SpriteText));
				shopMenu.stamps = new GameObject[5];
				for (int i = 0; i < shopMenu.stamps.Length; i++)
					Child(shopMenu.stamps[i] = Child(go, "Stamp" + i), "Label", typeof(SpriteText));
				shopMenu.detailPopup = GameObject.Find("Shop Details Panel").GetComponent<ShopDetailPopupBehaviour>();
			}
			ShopDetailPopupBehaviour shopDetail = go.GetComponent<ShopDetailPopupBehaviour>();
			if (shopDetail != null)
			{
				// a shop item: its buy button (with the building's price on it), its name, picture and texts
				foreach (GameObject item in new[] { shopDetail.buildingTemplatePrefab, shopDetail.currencyTemplatePrefab, shopDetail.shieldTemplatePrefab })
				{
					Child(item, "", typeof(UIListItemContainer), typeof(PackedSprite));
					Child(item, "ButtonBuy", typeof(UIButton));
					foreach (string label in new[] { "ButtonBuy/Price", "Name", "Time", "Quantity", "Stamp/Label", "Locked", "Label", "Price", "Price/oldPrice", "Price/discount" })
						Child(item, label, typeof(SpriteText));
					foreach (string sprite in new[] { "Image", "Banner" })
						Child(item, sprite, typeof(PackedSprite));
					Child(item, "InfoButtonContainer/InfoButton", typeof(UIButton));
				}
			}
			TutorialEngine tutorial = go.GetComponent<TutorialEngine>();
			if (tutorial != null)
				Child(tutorial.SpriteText, "", typeof(SpriteText));
			MapManager map = go.GetComponent<MapManager>();
			if (map != null)
			{
				// the map's collider spans its terrain, which keeps the camera on the map: wide
				// enough that the battle's intro scroll (from x 2048 to 0) is not clamped
				go.AddComponent<BoxCollider>().size = new Vector3(8192f, 4096f, 0f);
				map.BuildingsSpritesPrefabNames = BuildingPrefabNames();
				map.sheepGroups = new System.Collections.Generic.List<int>();
				// the weapon and the explosion that the tables' index 0 names; the other explosions are
				// absent, which the code allows for
				GameObject prefabs = new GameObject("Prefabs");
				prefabs.SetActive(false);
				map.WeaponsPrefab = new[] { Child(prefabs, "Weapon", typeof(BulletBehaviour)) };
				map.ExplosionPrefab = new GameObject[22];
				map.ExplosionPrefab[0] = Child(prefabs, "Explosion", typeof(ExplosionGenerator));
				// the collected rewards that fly to the top bar, by index: gold, beer, experience, nectar, gems, honor, crowns
				map.RewardsPrefab = new GameObject[7];
				for (int i = 0; i < map.RewardsPrefab.Length; i++)
				{
					map.RewardsPrefab[i] = Child(prefabs, "Reward" + i, typeof(PackedSprite), typeof(RewardBehaviour));
					Child(map.RewardsPrefab[i], "Count Label", typeof(SpriteText));
				}
				// the gems a cut gem tree gives, shown over it
				if (map is EditMapManager editMap)
				{
					editMap.GemTreeAnimPrefab = Child(prefabs, "GemTreeAnim", typeof(UIPanel), typeof(GemTreeAnimationBehaviour));
					// the price a new building cost, shown over it
					Child(editMap.FloatingCashPrefab, "", typeof(SpriteText), typeof(UIPanel));
				}
				// the grass under a building shows its scaffold while it is built or upgraded
				foreach (GameObject grass in new[] { map.Grass2x2Prefab, map.Grass3x3Prefab, map.Grass4x4Prefab })
					Child(grass, "Scaffold", typeof(PackedSprite));
			}
			AttackMapManager attackMap = go.GetComponent<AttackMapManager>();
			if (attackMap != null)
			{
				attackMap.BuildingsAttackBehaviourNames = new string[map.BuildingsSpritesPrefabNames.Length];
				// a building's life bar
				Child(attackMap.LifebarPrefab, "", typeof(HealthBar));
				Child(attackMap.DefendersLifebarPrefab, "", typeof(HealthBar));
				// the marker a tower shows when its ability fires
				Child(attackMap.AbilityMarkerPrefab, "", typeof(SpriteText), typeof(AbilityMarker));
			}
		}

		/// <summary>
		/// The name of each building type's art (its prefab in the asset bundles), by type: the
		/// type's name. The asset table puts them in the base bundle; each loads as its blank prefab.
		/// </summary>
		static string[] BuildingPrefabNames()
		{
			var names = new string[(int)SOLNOZO.Model.Building.BUILDING_TYPE.MAX_TYPE_OF_BUILDING + 1];
			for (int i = 0; i < names.Length; i++)
				names[i] = Enum.IsDefined(typeof(SOLNOZO.Model.Building.BUILDING_TYPE), i) ? ((SOLNOZO.Model.Building.BUILDING_TYPE)i).ToString() : "Building" + i;
			return names;
		}

		/// <summary>The village's top and bottom bars: the bars, labels and buttons EditUIManager.Start looks up.</summary>
		static void Hud(GameObject top, GameObject bottom)
		{
			GameObject resources = top.GetComponent<TopUIPanelBehaviour>().ResourcePanel;
			foreach (string kind in new[] { "Beer", "Gold", "Nectar", "Gems" })
			{
				// the bar counts up to the resource's new amount when a collected reward reaches it
				Child(resources, kind + "ProgressBar", typeof(UIProgressBar), typeof(ProgressBarBehaviour)).GetComponent<ProgressBarBehaviour>().resourceType =
					(SOLNOZO.Model.BuildingStats.BuildingProductionType)Enum.Parse(typeof(SOLNOZO.Model.BuildingStats.BuildingProductionType), kind);
				Child(resources, kind + "ProgressBar/AddCurrencyButton", typeof(UIButton)).GetComponent<UIButton>().methodToInvoke = "Add" + kind;
				if (kind != "Gems")
					Child(resources, kind + "ProgressBar/Player" + kind + "MaxLabel", typeof(SpriteText));
			}
			Child(resources, "CenteredResourcesPanel/AtWarBackground/PlaceholderSprite", typeof(PackedSprite));
			Child(resources, "CenteredResourcesPanel/AtWarBackground/Details", typeof(UIButton));
			Child(resources, "CenteredResourcesPanel/ProtectionBar/PlayerProtectionLabel", typeof(SpriteText));
			Child(resources, "CenteredResourcesPanel/ProtectionBar/AddCurrencyButton", typeof(UIButton)).GetComponent<UIButton>().methodToInvoke = "AddProtection";
			Child(resources, "CenteredResourcesPanel/WorkerBar/WorkerNumberLabel", typeof(SpriteText));
			Child(resources, "CenteredResourcesPanel/WorkerBar/AddCurrencyButton", typeof(UIButton)).GetComponent<UIButton>().methodToInvoke = "AddWorker";
			Child(top, "BackgroundPersonal/ExpierienceProgressBar", typeof(UIProgressBar));
			Child(top, "BackgroundPersonal/ExpierienceProgressBar/PlayerLabel", typeof(SpriteText));
			Child(top, "BackgroundPersonal/ExpierienceProgressBar/PlayerLevelLabel", typeof(SpriteText));
			Child(top, "BackgroundPersonal/CrownsProgressBar/PlayerCrownsLabel", typeof(SpriteText));
			foreach (string name in new[] { "SpecialOfferButton", "SpecialOfferButtonSale", "SpecialOfferButtonLoki", "BeerOfferButtonSale", "GoldOfferButtonSale", "NectarOfferButtonSale", "MasterCraftingOfferButtonSale", "MasterArtifactCraftingOfferButtonSale" })
				Child(top, "BackgroundPersonal/OfferButtons/" + name, typeof(UIButton), typeof(SideButtonController));
			foreach (string name in new[] { "SpecialEventButtonDiscount", "QuestButton", "BattleEventButton", "ActivitiesButton" })
				Child(top, "BackgroundPersonal/ActivitiesButtons/" + name, typeof(UIButton), typeof(SideButtonController));
			foreach (string name in new[] { "OrganizeButton", "BuildButton", "EventsButton", "BonusButton" })
				Child(bottom, "ButtonsLeftPanel/" + name, typeof(UIButton));
			Child(bottom, "ButtonsLeftPanel/BonusButton/Bar/time_text", typeof(SpriteText));
			Child(bottom, "ButtonsLeftPanel/BonusButton/Icon", typeof(UIPanel));
			Child(bottom, "ButtonsLeftPanel/BonusButton/SkillShining", typeof(UIPanel));
			Child(bottom, "ButtonsLeftPanel/EventsButton/Stamp");
			Child(bottom, "ButtonsLeftPanel/BuildButton/ButtonStamp/control_text", typeof(SpriteText));
			foreach (string name in new[] { "HallOfFameButton", "AttackButton", "GuildButton", "CrossPromoButton", "RedeemCodeButton" })
				Child(bottom, "ButtonsRightPanel/" + name, typeof(UIButton));
			Child(bottom, "ButtonsRightPanel/HallOfFameButton").GetComponent<UIButton>().methodToInvoke = "DisplayLeaguesPopup";
			Child(bottom, "ButtonsLeftPanel/BuildButton").GetComponent<UIButton>().methodToInvoke = "DisplayShopPopup";
		}

		/// <summary>A private serialized field of a component, as the scene file sets it.</summary>
		static T Serialized<T>(Component component, string field)
		{
			return (T)component.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(component);
		}

		/// <summary>
		/// The buttons a selected building shows (EditUIManager's button prefabs): each a button that
		/// calls its EditUIManager method, with the children RefreshCurrentButtons looks up by name.
		/// </summary>
		static void BuildingButtons(EditUIManager ui)
		{
			var buttons = new (GameObject prefab, string method)[]
			{
				(ui.InfoButtonPrefab, "DisplayInfoPopup"), (ui.UpgradeButtonPrefab, "DisplayUpgradePopup"), (ui.RepairButtonPrefab, "DisplayRepairUpgradePopup"),
				(ui.CollectGoldButtonPrefab, "Collect"), (ui.CollectBeerButtonPrefab, "Collect"), (ui.CollectNectarButtonPrefab, "Collect"),
				(ui.DeleteButtonPrefab, "Delete"), (ui.AccelerateButtonPrefab, "Accelerate"), (ui.CancelButtonPrefab, "CancelAction"),
				(ui.TrainButtonPrefab, "DisplayTrainPopup"), (ui.ImproveButtonPrefab, "DisplayImprovePopup"), (ui.SelectRowOfWallPrefab, "SelectRowOfWalls"),
				(ui.RearmMenuButtonPrefab, "DisplayRearmButtons"), (ui.RearmButtonPrefab, "InstantRearmSelectedTrap"), (ui.AutoRearmButtonPrefab, "AutoRearmAllTraps"),
				(ui.BoostButtonPrefab, "DisplayBoostButtons"), (ui.BoostCritButtonPrefab, "OnBoostCrit"), (ui.BoostDmgButtonPrefab, "OnBoostDmg"), (ui.BoostProtButtonPrefab, "OnBoostProt"),
				(ui.CraftButtonPrefab, "DisplayCraftingPopup"), (ui.ArtifactsButtonPrefab, "DisplayArtifactStoragePopup"), (ui.HeroButtonPrefab, "DisplayHeroInfoPopup"),
				(ui.TrainHeroButtonPrefab, "DisplayTrainHeroPopup"), (ui.SummonHeroButtonPrefab, "DisplaySummonHeroPopup"), (ui.GuildButtonPrefab, "DisplayGuildPopup"),
				(ui.ShowImprovesButtonPrefab, ""), (ui.MailButtonPrefab, ""), (ui.TroopButtonPrefab, ""), (ui.AsgardButtonPrefab, ""), (ui.RearmAllButtonPrefab, ""),
			};
			foreach (var (prefab, method) in buttons)
			{
				Child(prefab, "", typeof(UIButton)).GetComponent<UIButton>().methodToInvoke = method;
				foreach (string child in new[] { "control_text", "left_text", "cost_text" })
					Child(prefab, child, typeof(SpriteText));
				foreach (string child in new[] { "Arrow", "Icon" })
					Child(prefab, child, typeof(PackedSprite));
				Child(prefab, "discount");
				Child(prefab, "oldPrice");
			}
		}

		/// <summary>Finds or makes the child at the path under the object ("" is the object) and gives it the components it lacks.</summary>
		static GameObject Child(GameObject root, string path, params Type[] components)
		{
			Transform t = root.transform;
			foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				Transform found = t.Find(name);
				if (found == null)
				{
					found = new GameObject(name).transform;
					found.parent = t;
				}
				t = found;
			}
			bool active = t.gameObject.activeSelf;
			t.gameObject.SetActive(false);
			foreach (Type c in components)
				if (t.gameObject.GetComponent(c) == null)
					t.gameObject.AddComponent(c);
			Complete(t.gameObject);
			t.gameObject.SetActive(active);
			return t.gameObject;
		}

		static Transform Root(string name)
		{
			GameObject go = GameObject.Find(name);
			return go != null && go.transform.parent == null ? go.transform : null;
		}

		/// <summary>The cameras Device looks up by name, and the main one.</summary>
		static void Cameras()
		{
			Make("CameraMain", typeof(Camera));
			Make("CameraGUI", typeof(Camera));
			Make("CameraList", typeof(Camera));
			Make("CameraList2", typeof(Camera));
			Make("ChatCameraInput", typeof(Camera));
			Make("ChatCameraOutput", typeof(Camera));
			Make("Camera Tutorial", typeof(Camera));
		}

		/// <summary>What every scene's interface holds: the EZ GUI manager, notifications, the dimmer and the message popup.</summary>
		static void Interface()
		{
			Cameras();
			Make("UIManager", typeof(UIManager));
			Make("Notification", typeof(NotificationPanel));
			Make("BlackBackground", typeof(MeshRenderer), typeof(FadingSprite));
			Make("Message Panel", typeof(MessagePopupBehaviour));
			Make("LoadingPanel", typeof(LoadingPanel));
		}

		static void Loading()
		{
			Cameras();
			Make("Message Panel", typeof(MessagePopupBehaviour));
			Make("Social Platform Panel Loading", typeof(SocialPlatformPopupBehaviour));
			Make("Authentication Choice Panel", typeof(AuthenticationChoicePopupBehaviour));
			Make("MergeAccountsChoicePanel", typeof(MergeAccountsChoicePanelBehaviour));
			Make("PreviousErrorLabel", typeof(SpriteText));
			Make("VersionLabel", typeof(SpriteText));
			Make("LoadingLabel", typeof(SpriteText), typeof(LoadingBehaviour));
		}

		static void Edit()
		{
			Interface();
			Make("SettingsPanel Container/SettingsPanel", typeof(SettingsPanel));
			Make("ChatPanel Container/ChatPanel", typeof(ChatPanel));
			Make("Top UI Panel Container/Top UI Panel", typeof(TopUIPanelBehaviour));
			Make("Bottom UI Panel Container/Bottom UI Panel");
			Make("Attack Panel Container/Attack Panel", typeof(AttackPanelPopupBehaviour));
			Make("Online Bonus Panel", typeof(OnlineBonusPopupBehaviour));
			Make("CreateNickname", typeof(CreateNicknamePopupBehaviour));
			Make("Chat Lock Info Panel", typeof(ChatLockBehaviour));
			Make("League Panel", typeof(LeaguesPopupBehaviour));
			Make("Hall Of Fame Panel", typeof(HallOfFamePanelPopupBehaviour));
			Make("Help Panel", typeof(HelpPopupBehaviour));
			Make("Upgrade Triple Bar", typeof(TripleUpgradeBarBehaviour));
			Make("Update Panel", typeof(UpgradePopupBehaviour));
			Make("Info Panel", typeof(InfoPopupBehaviour));
			Make("NewConfirmationPanel", typeof(NewConfirmationPopupBehaviour));
			Make("Shop Details Panel", typeof(ShopDetailPopupBehaviour));
			Make("Shop Menu Panel", typeof(ShopMenuPopupBehaviour));
			Make("EditUIManager", typeof(ResizeGuard), typeof(EditUIManager));
			Make("EditMapManager", typeof(EditMapManager));
			Tutorial();
		}

		static void Fight()
		{
			Interface();
			Make("SettingsPanel Container/SettingsPanel", typeof(SettingsPanel));
			Make("Top Panel/Top Left Container");
			Make("Top Panel/Top Right Container");
			Make("Hero Panel Container");
			Make("Bottom Right Container/ActionsButtonsPanel");
			Make("Countdown", typeof(UIPanel), typeof(SpriteText));
			Make("WhiteSplash");
			Make("Sequence Title");
			Make("Report Battle Panel", typeof(ReportBattlePopupBehaviour));
			Make("ReplayRecording", typeof(ReplayRecording));
			Make("Troops Regained Panel", typeof(RegainTroopsPopupBehaviour));
			Make("AttackUIManager", typeof(ResizeGuard), typeof(AttackUIManager));
			// after AttackUIManager: the map it makes clears the resource manager's registrations
			Tutorial();
		}

		/// <summary>
		/// The tutorial's engine (it destroys itself when the player is past the tutorial); the
		/// text the cutscene shows is a SpriteText. It starts before the map, so the map's loading
		/// panel shows while the tutorial's cutscene downloads and tells it when it closes.
		/// </summary>
		static void Tutorial()
		{
			Make("TutorialEngine", typeof(TutorialEngine));
		}

		/// <summary>
		/// The content of the "TutorialCutscene" prefab that the tutorial loads from its art bundle:
		/// a Cutscene whose panels, character and cloud are blank sprites, and the children
		/// TutorialEngine finds by name (PointAt, TextPanel). The prefab sits under an inactive
		/// holder kept across scenes, so it does not run itself; a copy of it is active.
		/// </summary>
		internal static GameObject TutorialCutscene()
		{
			GameObject prefab = Resources.Load("Prefab/TutorialCutscene") as GameObject;
			if (prefab.GetComponent<Cutscene>() != null)
				return prefab;
			GameObject holder = new GameObject("Prefabs");
			holder.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(holder);
			prefab.transform.parent = holder.transform;
			prefab.SetActive(true);
			Cutscene cutscene = prefab.AddComponent<Cutscene>();
			Child(cutscene.Character.gameObject, "", typeof(PackedSprite));
			Child(cutscene.TextPanel.gameObject, "", typeof(PackedSprite));
			Child(cutscene.Area.gameObject, "", typeof(UIPanel));
			Child(prefab, "PointAt", typeof(PackedSprite), typeof(UIPanel));
			return prefab;
		}
	}
}
