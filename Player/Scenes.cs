// The scenes of the build, by index: 0 Loading, 1 Edit (the village), 2 Fight, 3 Pause. The scene
// files are not in the repo, so each scene is built here as the set of objects that the game's code
// finds by name or by type, with the game's components its Awake and Start need; their art and
// prefab content stay the engine's blank placeholders. Objects are made in an order where those
// that others refer to come first.
using System;
using System.Reflection;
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
			// the project's script order: the village's back key is read before an open popup closes on it
			EngineLoop.ExecutionOrder[typeof(EditUIManager)] = -1;
			TutorialCutscene();
			EdgeBuildingPrefabs();
			ForgePrefab();
			ItemPlaceholder();
			UnitPlaceholder();
			EmblemPrefab();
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
		/// so that the code can still find it by name, and its close button is a button that closes it; the buttons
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
				// a popup stays active when closed, but for the improvement under way, which counts its forge's time down while active: it stays inactive until shown, as its class has it
				if (!(popup is FinishUpgradePopupBehaviour))
					popup.desactivateOnClose = false;
				if (popup.CloseButton != null && popup.CloseButton.GetComponent<UIButton>() == null)
					popup.CloseButton.AddComponent<UIButton>();
				// the close button closes the popup, where the popup's code gives it no handler of its own (BuyMoreResources' Close lets the second call of its own handler pass)
				if (popup.CloseButton != null && !(popup is MessagePopupBehaviour || popup is BattleRestrictionsPanel || popup is BonusTroopChoicePanel))
					popup.CloseButton.GetComponent<UIButton>().methodToInvoke = "Close";
			}
			// the artifact details' ok (store) button closes it, which from a crafting shows the storage
			ArtifactDetailsPopupBehaviour artifactDetails = go.GetComponent<ArtifactDetailsPopupBehaviour>();
			if (artifactDetails != null)
			{
				Button(go, "okButton", artifactDetails, "Close");
				// its own artifact's details, as the storage's
				Serialized(artifactDetails, "infoBehaviour", ArtifactInfo(go));
			}
			ChatLockBehaviour chatLock = go.GetComponent<ChatLockBehaviour>();
			if (chatLock != null)
				chatLock.ForumButton.methodToInvoke = "Forum";
			AuthenticationChoicePopupBehaviour choice = go.GetComponent<AuthenticationChoicePopupBehaviour>();
			if (choice != null)
			{
				choice.LocalButton.methodToInvoke = "LoginByDeviceID";
				choice.FacebookButton.methodToInvoke = "LoginByFacebook";
				choice.SupportButton.methodToInvoke = "OpenSupportWeb";
			}
			// the stars a level-up or the opening of PvP brings in, each with its cloud of particles, which
			// the popup makes as the star comes in: the generator makes none by itself
			LevelUpPopupBehaviour levelUp = go.GetComponent<LevelUpPopupBehaviour>();
			PvpUnlockPopupBehaviour pvpUnlock = go.GetComponent<PvpUnlockPopupBehaviour>();
			AchievementRewardConfirmationPopupBehaviour achievementReward = go.GetComponent<AchievementRewardConfirmationPopupBehaviour>();
			if (achievementReward != null)
			{
				// an achievement's reward brings in its three stars; the collider in front of the screen takes a tap that skips to the end
				achievementReward.stars = new UIPanel[3];
				for (int i = 0; i < achievementReward.stars.Length; i++)
					achievementReward.stars[i] = Child(go, "Star" + i, typeof(UIPanel)).GetComponent<UIPanel>();
				Child(achievementReward.ClickCollider.gameObject, "", typeof(ClickableBlockCollider)).GetComponent<ClickableBlockCollider>().Clickable = true;
				achievementReward.ClickCollider.size = new Vector3(100000f, 100000f, 0f);
				achievementReward.ClickCollider.transform.localPosition = new Vector3(0f, 0f, -100f);
				achievementReward.ClickCollider.gameObject.SetActive(false);
			}
			UIPanel[] popupStars = levelUp != null ? new[] { levelUp.Star1, levelUp.Star2, levelUp.Star3, levelUp.Star4, levelUp.Star5 }
				: pvpUnlock != null ? new[] { pvpUnlock.Star1, pvpUnlock.Star2, pvpUnlock.Star3 } : achievementReward != null ? achievementReward.stars : new UIPanel[0];
			foreach (UIPanel star in popupStars)
			{
				// off the screen until the popup brings it in; a particle is a prefab the cloud copies, a smoke particle that goes back to the pool at the end of its life
				ParticleGenerator generator = Child(star.gameObject, "", typeof(ParticleGenerator)).GetComponent<ParticleGenerator>();
				generator.enabled = false;
				GameObject particle = generator.particlePrefab;
				Child(particle, "", typeof(SmokeParticle)).GetComponent<SmokeParticle>().isPoolable = true;
				Templates(star.gameObject, particle);
				star.Dismiss();
			}
			CrossPromotionPopup crossPromo = go.GetComponent<CrossPromotionPopup>();
			if (crossPromo != null)
				Button(go, "PlayNowButton", crossPromo, "OnPlayNowButton");
			SettingsPanel settings = go.GetComponent<SettingsPanel>();
			if (settings != null)
			{
				Child(settings.Settings, "", typeof(GenericPopupBehaviour));
				Button(settings.MobilePanel, "Chat Language Set", settings, "DisplayChatLanguagePopup");
				Button(settings.MobilePanel, "Game Language Set", settings, "DisplayGameLanguagePopup");
				foreach (string row in new[] { "Game Language Set", "Chat Language Set" })
				{
					Child(settings.MobilePanel, row + "/Name", typeof(SpriteText));
					Child(settings.MobilePanel, row + "/Value/Label", typeof(SpriteText));
				}
				// the time left until the chat language may change again, shown while its button is locked
				Child(settings.MobilePanel, "Chat Language Set/CooldownLabel", typeof(SpriteText));
				Child(settings.MobilePanel, "GALabel", typeof(SpriteText));
				Child(settings.MobilePanel, "FBLabel", typeof(SpriteText));
				Child(settings.GAConnectionButton.gameObject, "Frame/GADisable", typeof(PackedSprite));
				Child(settings.GAConnectionButton.gameObject, "Frame/Icon", typeof(PackedSprite));
				Child(settings.FBConnectionButton.gameObject, "Frame/FBDisable", typeof(PackedSprite));
				settings.GAConnectionButton.methodToInvoke = "ConnectToGA";
				settings.FBConnectionButton.methodToInvoke = "ConnectToFB";
				// the popup's parts stand on it: each option's button in the row the popup shows or hides, the accounts' buttons on the mobile panel
				foreach (var (part, row) in new (Component, GameObject)[] { (settings.SoundButton, settings.SoundContainer), (settings.MusicButton, settings.MusicContainer),
					(settings.GemButton, settings.GemsContainer), (settings.HeadTrackingButton, settings.HeadTrackingContainer), (settings.HelpButton, settings.HelpContainerContainer),
					(settings.ChatTimeButton, settings.ChatTimeContainer), (settings.GAConnectionButton, settings.MobilePanel), (settings.FBConnectionButton, settings.MobilePanel) })
					part.transform.parent = row.transform;
				foreach (GameObject part in new[] { settings.SoundContainer, settings.MusicContainer, settings.GemsContainer, settings.HeadTrackingContainer, settings.HelpContainerContainer,
					settings.ChatTimeContainer, settings.MobilePanel, settings.MainPanel, settings.LogoutButton.gameObject })
					part.transform.parent = settings.Settings.transform;
			}
			LanguagePopupBehaviour language = go.GetComponent<LanguagePopupBehaviour>();
			if (language != null)
			{
				// the settings open it; a language's row is a prefab, kept under an inactive holder
				Serialized(GameObject.Find("SettingsPanel").GetComponent<SettingsPanel>(), "m_languagePopup", language);
				GameObject templates = Child(go, "Templates");
				templates.SetActive(false);
				GameObject row = Serialized<GameObject>(language, "m_listPrefab");
				row.transform.parent = templates.transform;
				Child(row, "", typeof(UIListItemContainer), typeof(LanguageListEntityBehaviour));
			}
			SaveReminderPopupBehaviour reminder = go.GetComponent<SaveReminderPopupBehaviour>();
			if (reminder != null)
			{
				reminder.GAConnectButton.methodToInvoke = "ConnectToGA";
				reminder.FBConnectButton.methodToInvoke = "ConnectToFB";
			}
			RearmTrapsDialogBehaviour rearm = go.GetComponent<RearmTrapsDialogBehaviour>();
			if (rearm != null)
			{
				// its buttons, whose script DisplayIfNecessary sets: the instant one with its text, the automatic one with its price in gems (and a discount's old price and stamp)
				rearm.InstantRearmAllButton.methodToInvoke = "OnInstantRearmAll";
				rearm.AutoRearmAllButton.methodToInvoke = "OnAutoRearmAll";
				Child(rearm.InstantRearmAllButton.gameObject, "control_text", typeof(SpriteText));
				foreach (string child in new[] { "Label/oldPrice", "Label/discount" })
					Child(rearm.AutoRearmAllButton.gameObject, child);
				Child(rearm.AutoRearmAllButton.gameObject, "Label", typeof(SpriteText));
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
				Templates(go, row);
			}
			LeaguesListPopupBehaviour leaguesList = go.GetComponent<LeaguesListPopupBehaviour>();
			if (leaguesList != null)
			{
				// a league's card, a prefab kept under an inactive holder
				GameObject templates = Child(go, "Templates");
				templates.SetActive(false);
				leaguesList.leagueDetailsPrefab.transform.parent = templates.transform;
				Child(leaguesList.leagueDetailsPrefab, "", typeof(LeagueDetailsBehaviour));
			}
			LeagueChangePopupBehaviour leagueChange = go.GetComponent<LeagueChangePopupBehaviour>();
			if (leagueChange != null)
				Child(leagueChange.logoShine.gameObject, "", typeof(FadingSprite));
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
				// the row is a prefab, kept out of the scene
				GameObject templates = Child(go, "Templates");
				templates.SetActive(false);
				row.transform.parent = templates.transform;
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
				Templates(go, item, Serialized<GameObject>(help, "m_textPrefab"));
				// the forum's button, whose script Start sets
				Serialized<UIButton>(help, "m_ForumButton").methodToInvoke = "Forum";
			}
			AchievementPopupBehaviour achievements = go.GetComponent<AchievementPopupBehaviour>();
			if (achievements != null)
			{
				AchievementItemBahaviour row = Child(achievements.achievementTemplatePrefab, "", typeof(UIListItemContainer), typeof(PackedSprite), typeof(AchievementItemBahaviour)).GetComponent<AchievementItemBahaviour>();
				// its collect and show-me buttons are action buttons, whose data is the achievement
				foreach (UIButton placeholder in new[] { row.collect, row.showMe })
					UnityEngine.Object.Destroy(placeholder.gameObject);
				row.collect = Child(row.gameObject, "CollectButton", typeof(UIActionBtn)).GetComponent<UIActionBtn>();
				// the progress's label stands on its bar, hidden with it
				row.ProgressLabel.transform.parent = row.progress.transform;
				row.showMe = Child(row.gameObject, "ShowMeButton", typeof(UIActionBtn)).GetComponent<UIActionBtn>();
				// a star per level (up to six), full and empty
				row.specialStars = new GameObject[6];
				row.specialStarEmpty = new GameObject[6];
				for (int i = 0; i < 6; i++)
				{
					row.specialStars[i] = Child(row.gameObject, "Star" + i);
					row.specialStarEmpty[i] = Child(row.gameObject, "StarEmpty" + i);
				}
				Child(achievements.Counter, "", typeof(SpriteText));
				// the Google Play achievements button, which Display wires to ShowGoogleAchievements
				Child(achievements.googleAchievementsButton, "", typeof(UIButton));
				// the row template is a prefab, not a row of the scene: kept under an inactive holder
				GameObject templates = Child(go, "Templates");
				templates.SetActive(false);
				row.transform.parent = templates.transform;
			}
			OnlineBonusPopupBehaviour onlineBonus = go.GetComponent<OnlineBonusPopupBehaviour>();
			if (onlineBonus != null)
			{
				// the column of the bonuses and a bonus's row (its icons, an artifact's from the art bundles, and texts); the row is a prefab, kept out of the scene
				Serialized(onlineBonus, "m_bonusContainer", Child(go, "BonusContainer").AddComponent("VerticalLayout"));
				Templates(go, BonusRow(Serialized<GameObject>(onlineBonus, "m_bonusItemPrefab")));
			}
			GuildPanelPopupBehaviour guildPanel = go.GetComponent<GuildPanelPopupBehaviour>();
			if (guildPanel != null)
			{
				// the lobby: the guild's name and emblem, a member's row
				Child(guildPanel.PageLobby, "GuildNameBackground/GuildNameLabel", typeof(SpriteText));
				Child(guildPanel.PageLobby, "GuildNameBackground/Sprite", typeof(PackedSprite));
				GameObject member = guildPanel.ListItemPrefab;
				Child(member, "", typeof(UIListItemContainer), typeof(PackedSprite));
				foreach (string label in new[] { "HonorTitle", "Crowns", "Rank", "Name", "StateLabel", "ThanksLabel" })
					Child(member, label, typeof(SpriteText));
				foreach (string sprite in new[] { "RankIcon", "OnlineStatus", "LeagueIcon" })
					Child(member, sprite, typeof(PackedSprite));
				foreach (string button in new[] { "Details", "RequestButton", "DonateButton", "AcceptButton", "DenyButton" })
					Child(member, button, typeof(UIButton));
				Child(member, "OfficerIcon");
				// the lobby's buttons, the guild's figures and the master's message stand on its page
				foreach (Component part in new Component[] { guildPanel.SettingsButton, guildPanel.MailboxButton, guildPanel.SortHonorButton, guildPanel.SortCrownsButton, guildPanel.EditButton, guildPanel.HoFButton, guildPanel.GuildLogButton, guildPanel.GuildExperienceBar, guildPanel.leaveGuild,
					guildPanel.GuildWarLabel, guildPanel.GuildWarTime, guildPanel.OfficerCount, guildPanel.GuildCrowns, guildPanel.GuildMembers, guildPanel.GuildCountryLabel, guildPanel.GuildRank, guildPanel.LeagueName, guildPanel.LeagueSubName, guildPanel.GuildLevel, guildPanel.GuildXpToNextLevel, guildPanel.messageBoard })
					part.transform.parent = guildPanel.PageLobby.transform;
				// the guild log over the panel, on its own panel off the screen until the log button brings it in: its text, its three filters (a tick each) and its close button
				GuildLogPopupBehaviour log = Child(go, "Guild Log Panel", typeof(GuildLogPopupBehaviour), typeof(UIPanel)).GetComponent<GuildLogPopupBehaviour>();
				guildPanel.GuildLogPopup = log;
				Child(Serialized<GameObject>(log, "OutputPrefab"), "", typeof(UIListItemContainer));
				Child(Serialized<GameObject>(log, "OutputPrefab"), "Output", typeof(SpriteText));
				var filters = new UIButton[3];
				for (int i = 0; i < filters.Length; i++)
				{
					filters[i] = Child(log.gameObject, "GuildLogFilter" + i, typeof(UIButton)).GetComponent<UIButton>();
					Child(filters[i].gameObject, "Tick");
				}
				Serialized(log, "m_settingsButtons", filters);
				Serialized(log, "m_parent", guildPanel);
				Button(log.gameObject, "CloseButton", log, "Close");
				Serialized(log, "m_panel", log.GetComponent<UIPanel>());
				log.GetComponent<UIPanel>().deactivateAllOnDismiss = false;
				log.GetComponent<UIPanel>().Dismiss();
				// the vault: the honor bar's label, a donation kind's row (a prefab, kept under an inactive holder)
				ContributionPage vault = Child(guildPanel.PageVault, "", typeof(ContributionPage)).GetComponent<ContributionPage>();
				Child(Serialized<UIProgressBar>(vault, "m_rankProgressBar").gameObject, "RankProgressLabel", typeof(SpriteText));
				GameObject kind = Serialized<GameObject>(vault, "m_contributionItemPrefab");
				GameObject vaultTemplates = Child(guildPanel.PageVault, "Templates");
				vaultTemplates.SetActive(false);
				kind.transform.parent = vaultTemplates.transform;
				Component kindRow = Child(kind, "", typeof(UIListItemContainer), typeof(ContributionListItem)).GetComponent(typeof(ContributionListItem));
				Serialized(kindRow, "m_donationSizeIcons", new[] { Child(kind, "DonationIcon0"), Child(kind, "DonationIcon1"), Child(kind, "DonationIcon2") });
				WarhornIcon(Serialized<GameObject>(kindRow, "m_warIconRoot"));
				// the war page and its variants (hidden until the page shows one); choosing shows three opponents
				WarPage war = Child(guildPanel.PageWar, "", typeof(WarPage)).GetComponent<WarPage>();
				foreach (var (field, type) in new[] { ("m_loadingVariant", typeof(LoadingVariant)), ("m_infoVariant", typeof(InfoVariant)), ("m_chooseVariant", typeof(ChooseVariant)),
					("m_detailsVariant", typeof(DetailsVariant)), ("m_ticketsVariant", typeof(TicketsVariant)), ("m_participationVariant", typeof(ParticipationVariant)),
					("m_infoVariantAutomatedWars", typeof(InfoVariantAutomatedWars)) })
				{
					Child(guildPanel.PageWar, field).SetActive(false);
					Component variant = Child(guildPanel.PageWar, field, type).GetComponent(type);
					Serialized(war, field, variant);
					Serialized(variant, variant is LoadingVariant || variant is DetailsVariant || variant is TicketsVariant ? "warPage" : "m_warPage", war);
				}
				// each loader is its own (the engine's placeholder would give them the scene's first loader, another popup's)
				LoadingVariant loading = Serialized<LoadingVariant>(war, "m_loadingVariant");
				GameObject loadingAnim = Child(loading.gameObject, "m_loadingAnim");
				ArtLoader(loadingAnim, "WarLoadingAnimation");
				Serialized(loading, "m_loadingAnim", loadingAnim.GetComponent<SpriteLoader>());
				var opponents = new VariantItem[3];
				for (int i = 0; i < opponents.Length; i++)
				{
					opponents[i] = Child(guildPanel.PageWar, "m_chooseVariant/Opponent" + i, typeof(VariantItem)).GetComponent<VariantItem>();
					Serialized(opponents[i], "m_GuildBaner", Emblem(opponents[i].gameObject));
				}
				Serialized(Serialized<ChooseVariant>(war, "m_chooseVariant"), "m_opponentFrames", opponents);
				// a war going on: both guilds' emblems, the guild fight's label, the attack button
				TicketsVariant tickets = Serialized<TicketsVariant>(war, "m_ticketsVariant");
				tickets.GuildEmblems = new[] { Child(tickets.gameObject, "GuildEmblem0", typeof(PackedSprite)).GetComponent<PackedSprite>(), Child(tickets.gameObject, "GuildEmblem1", typeof(PackedSprite)).GetComponent<PackedSprite>() };
				Child(Serialized<UIButton>(tickets, "m_guildFightButton").gameObject, "Label", typeof(SpriteText));
				Button(tickets.gameObject, "AttackButton", tickets, "Attack");
				Button(tickets.gameObject, "m_guildFightButton", tickets, "GuildFight");
				// its buttons to the war's details and to the guild's participation, and the details' parts: what it finds by name, a war's
				// button in the season's list and a member's row with the war points (prefabs, kept under the page's holder)
				Button(tickets.gameObject, "m_detailsButton", tickets, "OnWarDetails");
				Button(tickets.gameObject, "m_participationButton", tickets, "OnWarParticipations");
				DetailsVariant details = Serialized<DetailsVariant>(war, "m_detailsVariant");
				foreach (string part in new[] { "Loading", "NothingToShow", "PlayerInfo", "SeasonInfo/CurrentSeasonButtonInactive", "SeasonInfo/PreviousSeasonButtonInactive", "SeasonInfo/CurrentSeasonButton",
					"SeasonInfo/PreviousSeasonButton", "SeasonInfo/WarList", "WarInfo/OpponentGuildFrame/EmblemPlaceholder", "WarInfo/PlayerGuildFrame/EmblemPlaceholder" })
					Child(details.gameObject, part);
				foreach (string label in new[] { "WarInfo/OpponentGuildFrame/Score", "WarInfo/OpponentGuildFrame/Banner/Label", "WarInfo/PlayerGuildFrame/Score", "WarInfo/PlayerGuildFrame/Banner/Label", "WarInfo/WarStatus/Label" })
					Child(details.gameObject, label, typeof(SpriteText));
				Child(details.warButtonPrefab, "", typeof(UIButton));
				Child(details.warButtonPrefab, "Shine");
				Child(details.warButtonPrefab, "EmblemPlaceholder");
				foreach (string label in new[] { "ButtonLabel", "StatusLabel" })
					Child(details.warButtonPrefab, label, typeof(SpriteText));
				Child(details.listItemPrefab, "", typeof(UIListItemContainer), typeof(PackedSprite));
				foreach (string label in new[] { "Rank", "RankIcon/HonorTitle", "Name", "Compasses", "WarPoints" })
					Child(details.listItemPrefab, label, typeof(SpriteText));
				Child(details.listItemPrefab, "RankIcon", typeof(PackedSprite));
				Child(details.listItemPrefab, "Details", typeof(UIButton));
				Templates(details.gameObject, details.listItemPrefab, details.warButtonPrefab);
				// the season page: the leagues and their buckets to choose from (prefabs, kept under an inactive holder); the button of the wars' ranges
				SeasonPage season = Child(guildPanel.PageSeason, "", typeof(SeasonPage)).GetComponent<SeasonPage>();
				BucketVariant buckets = Child(guildPanel.PageSeason, "m_bucketVariant", typeof(BucketVariant)).GetComponent<BucketVariant>();
				Serialized(season, "m_bucketVariant", buckets);
				GameObject seasonTemplates = Child(guildPanel.PageSeason, "Templates");
				seasonTemplates.SetActive(false);
				foreach (var (field, type) in new[] { ("m_leaguesPrefab", typeof(GuildLeaguesListItemBehaviour)), ("m_bucketsPrefab", typeof(GuildBucketListItem)) })
				{
					GameObject seasonRow = Serialized<GameObject>(buckets, field);
					seasonRow.transform.parent = seasonTemplates.transform;
					Child(seasonRow, "", typeof(UIButton), type);
				}
				// a bucket's button shows its guilds' season table
				GameObject bucketRow = Serialized<GameObject>(buckets, "m_bucketsPrefab");
				Button(bucketRow, "", bucketRow.GetComponent<GuildBucketListItem>(), "OnButtonClick");
				// the bucket's season table (shown in the buckets' place): its list and more button, the rank groups' five rewards, the top three
				// guilds and, kept under the holder, a guild's row (a rewarded one's too: its emblem, its five backgrounds) and a rank group's banner
				GameObject table = Serialized<GameObject>(season, "m_inBuckets");
				Serialized<UIScrollList>(season, "m_guildsList").transform.parent = table.transform;
				Serialized<UIButton>(season, "m_seeOtherButton").transform.parent = table.transform;
				var rewards = new SpriteText[5];
				for (int i = 0; i < rewards.Length; i++)
					rewards[i] = Child(table, "Reward" + i, typeof(SpriteText)).GetComponent<SpriteText>();
				Serialized(season, "m_rewardLabels", rewards);
				var top = new TopSeasonGuildItem[3];
				for (int i = 0; i < top.Length; i++)
				{
					top[i] = Child(table, "TopGuild" + i, typeof(TopSeasonGuildItem)).GetComponent<TopSeasonGuildItem>();
					Serialized(top[i], "m_emblem", Emblem(top[i].gameObject));
				}
				Serialized(season, "m_topGuilds", top);
				foreach (string field in new[] { "m_guildPrefab", "m_guildRewardedPrefab" })
				{
					GameObject guildRow = Serialized<UIListItemContainer>(season, field).gameObject;
					guildRow.transform.parent = seasonTemplates.transform;
					Component item = Child(guildRow, "", typeof(RankedSeasonGuildItem)).GetComponent(typeof(RankedSeasonGuildItem));
					Serialized(item, "m_emblem", Emblem(guildRow));
					var backgrounds = new SolidRect[5];
					for (int i = 0; i < backgrounds.Length; i++)
						backgrounds[i] = Child(guildRow, "Background" + i, typeof(MeshFilter), typeof(SolidRect)).GetComponent<SolidRect>();
					Serialized(item, "m_bgElements", backgrounds);
				}
				UnityEngine.Object.Destroy(Serialized<UIListItemContainer>(season, "m_rewardBannerPrefab").gameObject);
				Serialized(season, "m_rewardBannerPrefab", Child(seasonTemplates, "m_rewardBannerPrefab", typeof(UIListItemFixedContainer), typeof(SeasonRanksItem)).GetComponent<UIListItemFixedContainer>());
				Button(go, "WarRangesButton", guildPanel, "ShowGuildWarRanges");
				// the quest page and its variants (hidden until the page shows one): the quest map, a quest's row to choose, a finished one's
				Component quests = Child(guildPanel.PageQuest, "", typeof(GuildQuestPage)).GetComponent(typeof(GuildQuestPage));
				foreach (var (field, type) in new[] { ("m_chooseQuest", typeof(ChooseQuestVariant)), ("m_activeQuest", typeof(ActiveQuestVariant)), ("m_chroniclesQuest", typeof(QuestChronicelsVariant)), ("m_lockedQuest", typeof(LockedQuestVariant)) })
				{
					Child(guildPanel.PageQuest, field).SetActive(false);
					Component variant = Child(guildPanel.PageQuest, field, type).GetComponent(type);
					Serialized(quests, field, variant);
					if (type != typeof(LockedQuestVariant))
						Serialized(variant, "m_questPage", quests);
				}
				// the difficulty panel holds its buttons and labels: hidden until a quest's start button opens it
				Component chooseQuest = Serialized<Component>(quests, "m_chooseQuest");
				foreach (string field in new[] { "m_startButton", "m_previewButton", "m_closeDifficultyButton", "m_leftArrow", "m_rightArrow", "m_experience", "m_bonus", "m_difficulty" })
					Serialized<Component>(chooseQuest, field).transform.parent = Serialized<GameObject>(chooseQuest, "m_difficultyPanel").transform;
				// the chronicle's side (its labels and map button), hidden while no chronicle is listed
				Component chronicles = Serialized<Component>(quests, "m_chroniclesQuest");
				foreach (string field in new[] { "m_time", "m_villages", "m_attacks", "m_difficulty", "m_reward", "m_mapButton" })
					Serialized<Component>(chronicles, field).transform.parent = Serialized<GameObject>(chronicles, "m_infos").transform;
				Component activeQuest = Serialized<Component>(quests, "m_activeQuest");
				Serialized(activeQuest, "m_guildPanel", guildPanel);
				// an island's attack list and its no-attacks label stand in the attacks panel, hidden on the running map
				Serialized<UIScrollList>(activeQuest, "m_attacksList").transform.parent = Serialized<GameObject>(activeQuest, "m_attacksPanel").transform;
				Serialized<GameObject>(activeQuest, "m_noAttacks").transform.parent = Serialized<GameObject>(activeQuest, "m_attacksPanel").transform;
				Component questMap = Child(activeQuest.gameObject, "m_mapBehaviour", typeof(GuildQuestMapBehavior)).GetComponent(typeof(GuildQuestMapBehavior));
				Serialized(activeQuest, "m_mapBehaviour", questMap);
				// a village's four attack directions, open or locked, with its percent and bonus label in its details, its buttons in their holder: hidden with them
				GameObject villageDetails = Serialized<GameObject>(activeQuest, "m_villageDetails");
				Serialized(activeQuest, "m_unlockedDirecions", new[] { Child(villageDetails, "UnlockedDirection0"), Child(villageDetails, "UnlockedDirection1"), Child(villageDetails, "UnlockedDirection2"), Child(villageDetails, "UnlockedDirection3") });
				Serialized(activeQuest, "m_lockedDirections", new[] { Child(villageDetails, "LockedDirection0"), Child(villageDetails, "LockedDirection1"), Child(villageDetails, "LockedDirection2"), Child(villageDetails, "LockedDirection3") });
				foreach (string field in new[] { "m_damageLabel", "m_bonusLabel" })
					Serialized<Component>(activeQuest, field).transform.parent = villageDetails.transform;
				foreach (string field in new[] { "m_visitButton", "m_attackButton", "m_restrictionsButton" })
					Serialized<Component>(activeQuest, field).transform.parent = Serialized<GameObject>(activeQuest, "m_villageButtons").transform;
				GameObject questTemplates = Child(guildPanel.PageQuest, "Templates");
				questTemplates.SetActive(false);
				// the map's prefabs: an island (with its three stars), a path's piece, a water tile
				foreach (string field in new[] { "m_islandPrefab", "m_connectionPrefab", "m_waterPrefab" })
				{
					GameObject tile = Serialized<GameObject>(questMap, field);
					tile.transform.parent = questTemplates.transform;
					Child(tile, "", typeof(PackedSprite));
				}
				GameObject island = Serialized<GameObject>(questMap, "m_islandPrefab");
				Component islandBehaviour = Child(island, "", typeof(GuildQuestMapIslandBehavior)).GetComponent(typeof(GuildQuestMapIslandBehavior));
				Serialized(islandBehaviour, "m_stars", new[] { Child(island, "Star0"), Child(island, "Star1"), Child(island, "Star2") });
				// the rows of the quests' list, of the chronicles and of an island's attacks
				foreach (var (variant, field, type) in new[] { ("m_chooseQuest", "m_questListItemPrefab", typeof(ChooseQuestItem)), ("m_chroniclesQuest", "m_questChronicleItemPrefab", typeof(GuildQuestChronicleButtonItem)), ("m_activeQuest", "m_attackItems", typeof(GuildQuestAttackItems)) })
				{
					GameObject questRow = Serialized<GameObject>(Serialized<Component>(quests, variant), field);
					questRow.transform.parent = questTemplates.transform;
					Child(questRow, "", typeof(UIListItemContainer), type);
				}
				// the guilds list: a guild's row and the private guilds filter
				GuildsPage guilds = Child(guildPanel.PageGuilds, "", typeof(GuildsPage)).GetComponent<GuildsPage>();
				Child(guilds.PrivateGuildFilterButton.gameObject, "Select");
				GameObject row = guilds.ListItemPrefab;
				Child(row, "", typeof(UIListItemContainer), typeof(PackedSprite));
				foreach (string label in new[] { "Name", "Crowns", "Members", "MinCrowns", "GuildType" })
					Child(row, label, typeof(SpriteText));
				Child(row, "Details", typeof(UIButton));
				Child(row, "Sprite", typeof(PackedSprite));
				Child(guilds.MoreGuildsItemPrefab, "", typeof(UIListItemContainer));
				Child(guilds.MoreGuildsItemPrefab, "ButtonMore", typeof(UIButton));
				// the honor that flies to the honor bar from a donation
				Child(guildPanel.honorParticlePrefab, "", typeof(PackedSprite), typeof(RewardBehaviour));
				Child(guildPanel.honorParticlePrefab, "Count Label", typeof(SpriteText));
				Templates(go, member, row, guilds.MoreGuildsItemPrefab, Serialized<GameObject>(log, "OutputPrefab"), guildPanel.honorParticlePrefab);
			}
			CreateGuildPanelPopupBehaviour createGuild = go.GetComponent<CreateGuildPanelPopupBehaviour>();
			if (createGuild != null)
			{
				// the emblems to choose from, the ticks of the private and war switches
				createGuild.NumberOfIcons = 20;
				Child(createGuild.PrivateGuildButton.gameObject, "Select");
				Child(createGuild.WarParticipationButton.gameObject, "Select");
				Button(go, "WarParticipationButton", createGuild, "OnWarParticipationButton");
			}
			GuildCountryPopupBehaviour guildCountry = go.GetComponent<GuildCountryPopupBehaviour>();
			if (guildCountry != null)
			{
				// its OK button keeps the country chosen; a country's row is a prefab, kept under an inactive holder
				Serialized<UIButton>(guildCountry, "m_okButton").methodToInvoke = "OnOkButton";
				Child(Serialized<GameObject>(guildCountry, "m_listPrefab"), "", typeof(UIListItemContainer), typeof(CountryListEntityBehaviour));
				Templates(go, Serialized<GameObject>(guildCountry, "m_listPrefab"));
			}
			GuildJoinPanelPopupBehaviour joinGuild = go.GetComponent<GuildJoinPanelPopupBehaviour>();
			if (joinGuild != null)
			{
				// a member's row
				GameObject row = joinGuild.ListItemPrefab;
				Child(row, "", typeof(UIListItemContainer));
				foreach (string label in new[] { "Rank", "Crowns", "Name", "Level" })
					Child(row, label, typeof(SpriteText));
				Child(row, "Details", typeof(UIButton));
				Child(row, "LeagueIcon", typeof(PackedSprite));
				Templates(go, row);
			}
			GuildAttackPanelBehaviour guildAttack = go.GetComponent<GuildAttackPanelBehaviour>();
			if (guildAttack != null)
			{
				// an enemy member's row: its attack button and the war point circles of the three difficulties, each with its three stars and its back
				GameObject row = Serialized<GameObject>(guildAttack, "m_listItemPrefab");
				Component item = Child(row, "", typeof(UIListItemContainer), typeof(GuildAttackListItemBehaviour)).GetComponent(typeof(GuildAttackListItemBehaviour));
				var circles = new GuildAttackListItemWarpointsBehaviour[3];
				for (int i = 0; i < circles.Length; i++)
				{
					circles[i] = Child(row, "Circle" + i, typeof(GuildAttackListItemWarpointsBehaviour)).GetComponent<GuildAttackListItemWarpointsBehaviour>();
					Serialized(circles[i], "m_stars", Array.ConvertAll(new[] { 0, 1, 2 }, star => Child(circles[i].gameObject, "Star" + star, typeof(PackedSprite)).GetComponent<PackedSprite>()));
					Serialized(circles[i], "m_rect", Child(circles[i].gameObject, "Rect", typeof(MeshFilter), typeof(SolidRect)).GetComponent<SolidRect>());
				}
				Serialized(item, "m_attackCircles", circles);
				Templates(go, row);
			}
			GuildHallOfFamePanelPopupBehaviour guildHallOfFame = go.GetComponent<GuildHallOfFamePanelPopupBehaviour>();
			if (guildHallOfFame != null)
			{
				// a guild's row: its data, or the dots between the top and the player's guild
				GameObject row = guildHallOfFame.ListItemPrefab;
				Child(row, "", typeof(UIListItemContainer), typeof(PackedSprite));
				Child(row, "Dots");
				foreach (string label in new[] { "Rank", "Name", "Members", "Crowns", "Progress" })
					Child(row, "Data/" + label, typeof(SpriteText));
				foreach (string sprite in new[] { "Sprite", "BlueStripe", "GreenArrow", "RedArrow" })
					Child(row, "Data/" + sprite, typeof(PackedSprite));
				Child(row, "Data/CrownsIcon");
				Child(row, "Data/Details", typeof(UIButton));
				Templates(go, row);
			}
			GuildMemberHallOfFamePopupBehaviour memberHallOfFame = go.GetComponent<GuildMemberHallOfFamePopupBehaviour>();
			if (memberHallOfFame != null)
			{
				// a member's row of the wars, the donations and the battles
				Child(memberHallOfFame.WarListItemPrefab, "", typeof(UIListItemContainer), typeof(PackedSprite), typeof(GuildMemberHoFWarItemTemplateBehaviour));
				Child(memberHallOfFame.DonationsListItemPrefab, "", typeof(UIListItemContainer), typeof(PackedSprite), typeof(GuildMemberHoFDonationsItemTemplateBehaviour));
				Child(memberHallOfFame.PvPListItemPrefab, "", typeof(UIListItemContainer), typeof(PackedSprite), typeof(GuildMemberHoFPvPItemTemplateBehaviour));
				Templates(go, memberHallOfFame.WarListItemPrefab, memberHallOfFame.DonationsListItemPrefab, memberHallOfFame.PvPListItemPrefab);
				// each list and its sort buttons on its page, shown with it; the pages wait hidden for their tabs
				memberHallOfFame.PageDonation.SetActive(false);
				memberHallOfFame.PagePvP.SetActive(false);
				foreach (Component part in new Component[] { memberHallOfFame.selectableWarList, memberHallOfFame.WarsHonorSortButton, memberHallOfFame.WarsSortButton, memberHallOfFame.SeasonPointsSortButton, memberHallOfFame.PrevWarPointsSortButton })
					part.transform.parent = memberHallOfFame.PageWar.transform;
				foreach (Component part in new Component[] { memberHallOfFame.selectableDonationList, memberHallOfFame.DonationsHonorSortButton, memberHallOfFame.GoldSortButton, memberHallOfFame.BeerSortButton, memberHallOfFame.UnitsSortButton })
					part.transform.parent = memberHallOfFame.PageDonation.transform;
				foreach (Component part in new Component[] { memberHallOfFame.selectablePvPList, memberHallOfFame.PvPHonorSortButton, memberHallOfFame.BattlesSortButton, memberHallOfFame.CrownsSortButton })
					part.transform.parent = memberHallOfFame.PagePvP.transform;
			}
			PlayerDetailsPopupBehaviour playerDetails = go.GetComponent<PlayerDetailsPopupBehaviour>();
			if (playerDetails != null)
			{
				Child(playerDetails.ButtonVisit.gameObject, "VisitLabel", typeof(SpriteText));
				playerDetails.ButtonGiveLead.scriptWithMethodToInvoke = playerDetails;
				playerDetails.ButtonGiveLead.methodToInvoke = "OnGiveLeadButton";
			}
			BattleRestrictionsPanel restrictions = go.GetComponent<BattleRestrictionsPanel>();
			if (restrictions != null)
			{
				// a troop's and a hero's row, the small icons of the troops, heroes and special attacks: prefabs kept under an inactive holder
				GameObject templates = Child(go, "Templates");
				templates.SetActive(false);
				foreach (var (field, type) in new[] { ("m_troopItemPrefab", typeof(TroopRestrictionItem)), ("m_heroItemPrefab", typeof(HeroRestrictionItem)), ("m_miniTroopItemPrefab", typeof(MiniTroopRestrictionItem)),
					("m_miniHeroItemPrefab", typeof(MiniHeroRestrictionItem)), ("m_miniAttackItemPrefab", typeof(MiniSpecialAttackRestrictionItem)) })
				{
					GameObject item = Serialized<GameObject>(restrictions, field);
					item.transform.parent = templates.transform;
					Child(item, "", typeof(UIListItemContainer), type);
				}
				// the army view's lists and the all-restrictions view's holders of small icons, which the mode switches
				foreach (string field in new[] { "m_troopsList", "m_heroList" })
					Serialized<Component>(restrictions, field).transform.parent = Serialized<GameObject>(restrictions, "m_armyVariant").transform;
				foreach (string field in new[] { "m_beerTroopsHolder", "m_nectarTroopsHolder", "m_miniHeroHolder", "m_miniSpecialAttacksHolder" })
					Serialized<GameObject>(restrictions, field).transform.parent = Serialized<GameObject>(restrictions, "m_allVariant").transform;
			}
			ReplayRecording recording = go.GetComponent<ReplayRecording>();
			if (recording != null)
			{
				// the record buttons and the recording mark are hidden until the code shows them
				Serialized<UIButton>(recording, "m_recordBattleButton").gameObject.SetActive(false);
				Serialized<UIButton>(recording, "m_startRecordingButton").gameObject.SetActive(false);
				Serialized<GameObject>(recording, "m_recordingCircle").SetActive(false);
			}
			GuildWarsGemRewards gemRewards = go.GetComponent<GuildWarsGemRewards>();
			if (gemRewards != null)
			{
				// a league's reward row, a prefab kept under an inactive holder
				GameObject templates = Child(go, "Templates");
				templates.SetActive(false);
				GameObject row = Serialized<GameObject>(gemRewards, "m_rewardPrefab");
				row.transform.parent = templates.transform;
				Child(row, "", typeof(GuildSeasonRewardListItemBehaviour));
			}
			DonateToGuildPanelBehaviour donateToGuild = go.GetComponent<DonateToGuildPanelBehaviour>();
			if (donateToGuild != null)
			{
				// the level now and the next: each kind's icon and its stars
				foreach (GameObject frame in new[] { donateToGuild.CurrentFrame, donateToGuild.NextFrame })
				{
					Child(frame, "DonationIcon/OrangeGuyIcon2");
					Child(frame, "DonationIcon/OrangeGuyIcon3");
					Child(frame, "GuildSizeIcon", typeof(PackedSprite));
					WarhornIcon(Child(frame, "WarIcon"));
					Child(frame, "StarsList");
				}
				// the bars of the donation and of the kind's value, with their labels
				donateToGuild.contributeBar = new UIProgressBar[2];
				donateToGuild.valueBar = new UIProgressBar[2];
				for (int i = 0; i < 2; i++)
				{
					donateToGuild.contributeBar[i] = Child(go, "ContributeBar" + i, typeof(UIProgressBar)).GetComponent<UIProgressBar>();
					donateToGuild.valueBar[i] = Child(go, "ValueBar" + i, typeof(UIProgressBar)).GetComponent<UIProgressBar>();
					Child(go, "ContributeBar" + i + "/Label", typeof(SpriteText));
					Child(go, "ValueBar" + i + "/Label", typeof(SpriteText));
				}
				Child(go, "ValueBar0/ProgressBar2Label", typeof(SpriteText));
				Child(go, "TitleBack/Title", typeof(SpriteText));
			}
			DonateTroopsPopupBehaviour donate = go.GetComponent<DonateTroopsPopupBehaviour>();
			if (donate != null)
			{
				// the troops to give, and a given troop's row (its count and remove button)
				TroopRow(donate.troopSelectableListTemplatePrefab);
				Child(donate.troopItemTemplatePrefab, "", typeof(UIListItemContainer), typeof(PackedSprite)).SetActive(false);
				Child(donate.troopItemTemplatePrefab, "Amount", typeof(SpriteText));
				Child(donate.troopItemTemplatePrefab, "ButtonRemove", typeof(UIButton));
			}
			ChatPanel chat = go.GetComponent<ChatPanel>();
			if (chat != null)
			{
				Child(chat.LanguageButton.gameObject, "Label", typeof(SpriteText));
				Child(chat.OutputPrefab, "", typeof(UIListItemContainer));
				foreach (string name in new[] { "WorldOutput", "GuildOutput", "RecruitOutput" })
					Child(chat.OutputPrefab, name, typeof(SpriteText));
				Templates(go, chat.OutputPrefab);
				// the context menu of a tapped line, off the screen until a line is tapped
				foreach (Component part in new Component[] { chat.contextMenuName, chat.contextMenuMuteButton, chat.contextMenuDetailsButton, chat.contextMenuCloseButton })
					part.transform.parent = chat.contextMenu.transform;
				chat.contextMenu.Dismiss();
			}
			// the quest's cloud, off the screen until a chapter's progress pops it up
			if (go.GetComponent<QuestInfoCloudBehaviour>() != null)
			{
				go.GetComponent<UIPanel>().deactivateAllOnDismiss = false;
				go.GetComponent<UIPanel>().Dismiss();
			}
			QuestIntroPopupBehaviour questIntro = go.GetComponent<QuestIntroPopupBehaviour>();
			if (questIntro != null)
			{
				Serialized(questIntro, "m_questRewardPrefab", QuestReward());
				Child(Serialized<PackedSprite>(questIntro, "m_titleBanner").gameObject, "Title", typeof(SpriteText));
			}
			TabbedPopupBehaviour activities = go.GetComponent<TabbedPopupBehaviour>();
			if (activities != null)
			{
				// the pages and their tabs, prefabs the popup copies on its first display
				GameObject holder = new GameObject("Prefabs");
				holder.SetActive(false);
				// the discount event's page, with its crafting pack page and buy button
				DiscountPage discount = Child(holder, "DiscountPage", typeof(DiscountPage)).GetComponent<DiscountPage>();
				discount.CraftPackPage = Child(discount.gameObject, "CraftPackPage", typeof(CraftPackPopupBehaviour)).GetComponent<CraftPackPopupBehaviour>();
				// an icon and a name for each discount that the page sets up (7-16); its labels and ok button stand on the discount's side
				discount.DiscountDataArray = new DiscountPage.DiscountData[10];
				for (int i = 0; i < discount.DiscountDataArray.Length; i++)
				{
					EventData.Type type = (EventData.Type)(i + 7);
					discount.DiscountDataArray[i] = new DiscountPage.DiscountData { Type = type, Icon = Child(discount.Discount, "Icon" + type), DiscountName = type.ToString() };
				}
				foreach (Component label in new Component[] { discount.PercentageOff, discount.Subtitle, discount.TimeRemaining, discount.OkButton })
					label.transform.parent = discount.Discount.transform;
				Button(discount.Discount, "OkButton", discount, "OkPressed");
				// hidden until Show sets up a discount: a crafting pack's page leaves it so
				discount.Discount.SetActive(false);
				Button(discount.CraftPackPage.gameObject, "CraftPackBuyButton", discount.CraftPackPage, "OnBuy");
				// hidden until a crafting pack shows it (CraftPackPopupBehaviour.Show): its Update reads the running discount
				discount.CraftPackPage.gameObject.SetActive(false);
				// the arena event's page: its three tiers (each with its battles' label and its gems) and its fight button
				SpecialEventPage arena = Child(holder, "SpecialEventPage", typeof(SpecialEventPage)).GetComponent<SpecialEventPage>();
				arena.Tiers = new PackedSprite[3];
				arena.TiersGemsText = new SpriteText[3];
				for (int i = 0; i < arena.Tiers.Length; i++)
				{
					arena.Tiers[i] = Child(arena.SpecialEvent, "Tier" + i, typeof(PackedSprite)).GetComponent<PackedSprite>();
					Child(arena.Tiers[i].gameObject, "tierText1", typeof(SpriteText));
					arena.TiersGemsText[i] = Child(arena.SpecialEvent, "TierGems" + i, typeof(SpriteText)).GetComponent<SpriteText>();
				}
				Button(arena.SpecialEvent, "EventFightButton", arena, "Fight");
				activities.PagePrefabs = new[]
				{
					new TabbedPopupBehaviour.TabbedPage { Type = TabbedPopupBehaviour.PageType.Quest, Page = Child(holder, "QuestPage", typeof(QuestPage)), Tab = Child(holder, "QuestTab", typeof(UIButton)) },
					new TabbedPopupBehaviour.TabbedPage { Type = TabbedPopupBehaviour.PageType.SpecialEvent, Page = arena.gameObject, Tab = Child(holder, "SpecialEventTab", typeof(UIButton)) },
					new TabbedPopupBehaviour.TabbedPage { Type = TabbedPopupBehaviour.PageType.War, Page = Child(holder, "ActivitiesWarPage", typeof(ActivitiesWarPage)), Tab = Child(holder, "WarTab", typeof(UIButton)) },
					new TabbedPopupBehaviour.TabbedPage { Type = TabbedPopupBehaviour.PageType.Expedition, Page = Child(holder, "ExpeditionPage", typeof(ExpeditionPage)), Tab = Child(holder, "ExpeditionTab", typeof(UIButton)) },
					new TabbedPopupBehaviour.TabbedPage { Type = TabbedPopupBehaviour.PageType.Boosts, Page = Child(holder, "BoostsPage", typeof(BoostsPage)), Tab = Child(holder, "BoostsTab", typeof(UIButton)) },
					new TabbedPopupBehaviour.TabbedPage { Type = TabbedPopupBehaviour.PageType.Discount, Page = discount.gameObject, Tab = Child(holder, "DiscountTab", typeof(UIButton)) },
				};
				// the quest page: where its panels stand in each of its three variants (intro, details, finished), and its rewards
				QuestPage quest = activities.PagePrefabs[0].Page.GetComponent<QuestPage>();
				foreach (string positions in new[] { "m_objectivePanelPositions", "m_timeLeftPositions", "m_questTitlePositions" })
					Serialized(quest, positions, new Vector3[3]);
				Serialized(quest, "m_questRewardPrefab", QuestReward());
				// the chapter's shortcut buttons: to its battle, the tavern, the hero throne
				foreach (string shortcut in new[] { "Fight", "Train", "Craft" })
				{
					Serialized<UIButton>(quest, "m_button" + shortcut).scriptWithMethodToInvoke = quest;
					Serialized<UIButton>(quest, "m_button" + shortcut).methodToInvoke = "On" + shortcut + "Button";
				}
				Child(Serialized<GameObject>(quest, "m_currentRewardHolder"), "", typeof(UIPanel));
				// the sign of a chapter whose reward is taken, with its text
				Child(Serialized<GameObject>(quest, "m_chapterUnavailable"), "Label", typeof(SpriteText));
				QuestProgressBarBehaviour bar = Child(quest.gameObject, "QuestProgressBar", typeof(UIProgressBar), typeof(QuestProgressBarBehaviour)).GetComponent<QuestProgressBarBehaviour>();
				Serialized(quest, "m_questProgressBar", bar);
				// a chapter's totem on the bar, a button
				Serialized(bar, "m_chapterTotemPrefab", Child(holder, "ChapterTotem", typeof(UIButton), typeof(WarTotemBehaviour)).GetComponent<WarTotemBehaviour>());
			}
			UberInfoPopupBehaviour uberInfo = go.GetComponent<UberInfoPopupBehaviour>();
			if (uberInfo != null)
			{
				// its pages (each a private serialized field, with the popup as its parent) and the left menu's stamps
				var pages = new (string field, Type type)[]
				{
					("m_messagePopup", typeof(MessagesPopup)), ("m_promoCodePopup", typeof(PromoCodePopupBehaviour)), ("m_whatsNewPopup", typeof(ChangelogPopupBehaviour)),
					("m_battlePopup", typeof(ReplayPopupBehaviour)), ("m_warLogPopup", typeof(WarLogPopupBehaviour)), ("m_guildBonusPopup", typeof(GuildBonusPopupBehaviour)),
				};
				foreach (var (field, type) in pages)
				{
					GameObject page = new GameObject(type.Name);
					page.transform.parent = go.transform;
					page.SetActive(false);
					Serialized(page.AddComponent(type), "m_parentPanel", uberInfo);
					Complete(page);
					page.SetActive(true);
					Serialized(uberInfo, field, page.GetComponent(type));
				}
				PopupLeftMenuBehaviour menu = Child(go, "PopupLeftMenuPrefab", typeof(PopupLeftMenuBehaviour)).GetComponent<PopupLeftMenuBehaviour>();
				foreach (string stamp in new[] { "m_changelogStamp", "m_replaysStamp", "m_warLogStamp", "m_guildBonusStamp" })
					Child(Serialized<GameObject>(menu, stamp), "Label", typeof(SpriteText));
				// a button per page
				foreach (string page in new[] { "Gifts", "News", "Replays", "WarLog", "GuildBonus" })
					Button(menu.gameObject, page + "Button", menu, "On" + page + "Button");
				Serialized<UIButton>(menu, "m_promoCodeButton").methodToInvoke = "OnPromoCodeButton";
				Serialized<UIButton>(menu, "m_promoCodeButton").scriptWithMethodToInvoke = menu;
				// the promo code page's button sends the code typed
				Serialized<UIButton>(uberInfo.PromoCodePopup, "m_okButton").methodToInvoke = "CheckPromoCode";
			}
			MessagesPopup gifts = go.GetComponent<MessagesPopup>();
			if (gifts != null)
			{
				// the gold and beer requests are on the request page
				gifts.SendGoldRequest.transform.parent = gifts.RequestPage.transform;
				gifts.SendBeetRequest.transform.parent = gifts.RequestPage.transform;
			}
			FriendSelectorPopup friendSelector = go.GetComponent<FriendSelectorPopup>();
			if (friendSelector != null)
			{
				// the tick of the playing-friends filter; a friend's button with its tick, name and picture, a prefab kept under an inactive holder
				Child(friendSelector.PlayingFriendsOnlyButton.gameObject, "Select", typeof(PackedSprite));
				GameObject templates = Child(go, "Templates");
				templates.SetActive(false);
				GameObject friend = friendSelector.FriendItemTemplate;
				friend.transform.parent = templates.transform;
				Child(friend, "", typeof(UIButton));
				Child(friend, "Select", typeof(PackedSprite));
				Child(friend, "Name", typeof(SpriteText));
				Child(friend, "Picture", typeof(PackedSprite));
			}
			ChangelogPopupBehaviour changelog = go.GetComponent<ChangelogPopupBehaviour>();
			if (changelog != null)
			{
				// the back of the page dots, under which a dot (a button, a prefab kept under an inactive holder) stands per news
				Child(changelog.m_backgroundForDots, "", typeof(PackedSprite));
				Child(changelog.m_pageDotPrefab, "", typeof(UIButton));
				Templates(go, changelog.m_pageDotPrefab);
			}
			WarLogPopupBehaviour warLog = go.GetComponent<WarLogPopupBehaviour>();
			if (warLog != null)
			{
				// a war's start and end rows; the templates stay hidden
				warLog.WarStartedPrefab.SetActive(false);
				Child(warLog.WarStartedPrefab, "", typeof(UIListItemContainer), typeof(GuildWarStartedItem));
				warLog.WarEndedPrefab.SetActive(false);
				GuildWarEndItem warEnd = Child(warLog.WarEndedPrefab, "", typeof(UIListItemContainer), typeof(GuildWarEndItem)).GetComponent<GuildWarEndItem>();
				Child(warEnd.LeftFrameLabel.gameObject, "", typeof(UIPanel));
				// the buttons of the banner shown with no row: to the guilds, or to the guild's war page
				Child(warLog.NoGuildButton, "", typeof(UIButton));
				Child(warLog.NoWarButton, "", typeof(UIButton));
			}
			GuildBonusPopupBehaviour guildBonus = go.GetComponent<GuildBonusPopupBehaviour>();
			if (guildBonus != null)
			{
				// a guildmate's bonus row: its gift shown as a quest reward, the guild's emblem (an art bundle's IconHolder), its collect button; the template stays hidden
				GameObject row = guildBonus.GuildBonusPrefab;
				row.SetActive(false);
				Component entity = Child(row, "", typeof(UIListItemContainer), typeof(GuildBonusListEntity)).GetComponent(typeof(GuildBonusListEntity));
				GameObject reward = QuestReward();
				reward.transform.parent = row.transform;
				Serialized(entity, "m_giftIcon", reward.GetComponent<QuestRewardBehaviour>());
				Serialized<UIButton>(entity, "m_collect").methodToInvoke = "OnCollect";
				// the no-guild picture's button (shown to a player in no guild) opens the guild panel
				UIButton noGuild = Serialized<UIButton>(guildBonus, "m_noGuildButton");
				noGuild.transform.parent = Serialized<GameObject>(guildBonus, "m_guildImage").transform;
				noGuild.methodToInvoke = "OnNoGuildButton";
			}
			ReplayPopupBehaviour replays = go.GetComponent<ReplayPopupBehaviour>();
			if (replays != null)
			{
				// a replay's row (PvP, with nectar, guild battle): its buttons, labels and three stars; the templates stay hidden
				foreach (GameObject row in new[] { replays.replayTemplatePrefab, replays.nectarReplayTemplatePrefab, replays.guildReplayTemplatePrefab })
				{
					row.SetActive(false);
					ReplayInfo line = Child(row, "", typeof(UIListItemContainer), typeof(ReplayInfo)).GetComponent<ReplayInfo>();
					var stars = new GameObject[3];
					for (int i = 0; i < stars.Length; i++)
						stars[i] = Child(row, "Star" + i);
					Serialized(line, "m_stars", stars);
				}
				// the tabs of the PvP and the guild battles' lists
				Button(go, "m_pvpReplaysButton", replays, "OnPvpAttackButton");
				Button(go, "m_guildReplaysButton", replays, "OnGuildFightButton");
			}
			EditUIManager ui = go.GetComponent<EditUIManager>();
			if (ui != null)
			{
				ui.ActivitiesPanel = GameObject.Find("ActivitiesPanel").GetComponent<TabbedPopupBehaviour>();
				Serialized<UIButton>(ui.ActivitiesPanel.PagePrefabs[0].Page.GetComponent<QuestPage>(), "m_buttonCollect").AddValueChangedDelegate(ui.CollectChapterReward);
				Child(ui.AchievementButton.gameObject, "AchievementStamp/AchievementStampLabel", typeof(SpriteText));
				// the HUD's bars and buttons are found by Start in the top and bottom bars; no placeholder of the same name stands beside them
				foreach (Component placeholder in new Component[] { ui.GuildButton, ui.LeaguesButton, ui.AttackButton, ui.CrossPromoButton, ui.RedeemCodeButton, ui.BuyButton, ui.EventsButton,
					ui.OrganizeButton, ui.OnlineBonusButton, ui.BeerProgressBar, ui.GoldProgressBar, ui.NectarProgressBar, ui.RubyProgressBar, ui.ExperienceProgressBar })
					UnityEngine.Object.Destroy(placeholder.gameObject);
				ui.AchievementButton.scriptWithMethodToInvoke = ui;
				ui.AchievementButton.methodToInvoke = "DisplayAchievementPopup";
				Child(ui.ButtonHolderPrefab, "", typeof(UIPanel));
				Templates(go, ui.ButtonHolderPrefab, ui.OrganizeModeBuildingItemPrefab);
				// a stashed building's row in the architect mode's list: its picture, name, level, count and button
				Child(ui.OrganizeModeBuildingItemPrefab, "", typeof(UIListItemContainer), typeof(BuildingStashItemBehaviour));
				ui.TopUIPanel = GameObject.Find("Top UI Panel");
				ui.BottomUIPanel = GameObject.Find("Bottom UI Panel");
				ui.SettingsPanel = GameObject.Find("SettingsPanel");
				foreach (GameObject panel in new[] { ui.TopUIPanel, ui.BottomUIPanel, ui.SettingsPanel, ui.BottomCenterUIPanel })
					Child(panel, "", typeof(UIPanel)).GetComponent<UIPanel>().deactivateAllOnDismiss = false;
				// the achievements' button, hidden with the HUD, stands on its one panel that Start finds nothing on
				ui.AchievementButton.transform.parent = ui.BottomCenterUIPanel.transform;
				Hud(ui.TopUIPanel, ui.BottomUIPanel, ui);
				// the notification stamp and the redeem button, which the uber info popup's pages use before Start finds them
				ui.NotificationStamp = ui.BottomUIPanel.transform.Find("ButtonsLeftPanel/EventsButton/Stamp").gameObject;
				ui.RedeemCodeButton = ui.BottomUIPanel.transform.Find("ButtonsRightPanel/RedeemCodeButton").GetComponent<UIButton>();
				ui.RotateActivities = Child(ui.gameObject, "RotateActivities", typeof(RotateActivities)).GetComponent<RotateActivities>();
				BuildingButtons(ui);
				// the architect mode's panel: its hint, its buttons by step (a level each), its save and exit
				Child(ui.ArchitectUIPanel, "", typeof(UIPanel), typeof(LevelSwitcherBehaviour)).GetComponent<UIPanel>().deactivateAllOnDismiss = false;
				Child(ui.ArchitectUIPanel, "BuildingNameLabel", typeof(SpriteText));
				// its buttons and list stand on it, off the screen outside the architect mode
				foreach (Component part in new Component[] { ui.AMSelectRowButton, ui.AMFlipRowButton, ui.AMSaveButton, ui.AMRemoveModeButton, ui.AMRemoveAllButton, ui.AMContinuousPuttingButton,
					ui.AMLeftButtons.transform, ui.AMRightButtons.transform, ui.OrganizeModeBuildingList, ui.OrganizeModeListBackground })
					part.transform.parent = ui.ArchitectUIPanel.transform;
				ui.ArchitectUIPanel.GetComponent<UIPanel>().Dismiss();
				foreach (UIButton walls in new[] { ui.AMSelectRowButton, ui.AMFlipRowButton })
				{
					Child(walls.gameObject, "", typeof(LevelSwitcherBehaviour));
					Child(walls.gameObject, "control_text", typeof(SpriteText));
				}
				// its exit gives up the changes (RestoreOriginalMap); its accept places the building taken out of the stash
				UIButton exit = Child(ui.ArchitectUIPanel, "AMExitButton", typeof(UIButton)).GetComponent<UIButton>();
				UIButton accept = Child(ui.ArchitectUIPanel, "AMAcceptButton", typeof(UIButton)).GetComponent<UIButton>();
				foreach (var (button, method) in new[] { (ui.AMSaveButton, "SaveMap"), (ui.BottomUIPanel.transform.Find("ButtonsLeftPanel/OrganizeButton").GetComponent<UIButton>(), "ToggleArchitectMode"),
					(ui.AMSelectRowButton, "SelectRowOfWalls"), (ui.AMFlipRowButton, "FlipRowOfWalls"), (ui.AMRemoveModeButton, "ToggleRemoveMode"), (ui.AMRemoveAllButton, "AddAllBuildingsToStash"),
					(ui.AMContinuousPuttingButton, "ToggleContinuousPuting"), (exit, "RestoreOriginalMap"), (accept, "AcceptPutting") })
				{
					button.scriptWithMethodToInvoke = ui;
					button.methodToInvoke = method;
				}
				// the bar of the buy mode: place the new building or give it up; off the screen outside the buy mode
				Child(ui.BuyUIPanel, "", typeof(UIPanel)).GetComponent<UIPanel>().deactivateAllOnDismiss = false;
				ui.BuyUIPanel.GetComponent<UIPanel>().Dismiss();
				foreach (var (button, method) in new[] { ("AcceptBuyButton", "AcceptBuy"), ("RefuseBackModeButton", "CancelBuy") })
				{
					UIButton buy = Child(ui.BuyUIPanel, button, typeof(UIButton)).GetComponent<UIButton>();
					buy.scriptWithMethodToInvoke = ui;
					buy.methodToInvoke = method;
				}
			}
			TrainingPopupBehaviour training = go.GetComponent<TrainingPopupBehaviour>();
			if (training != null)
			{
				// its pages: the tavern's troops and queue, the army templates, a template's troops; the first
				// page's button shows the templates, the last page's button saves its template
				MainTrainingPage main = Child(go, "MainTrainingPage", typeof(MainTrainingPage)).GetComponent<MainTrainingPage>();
				TemplatesTrainingPage templates = Child(go, "TemplatesTrainingPage", typeof(TemplatesTrainingPage)).GetComponent<TemplatesTrainingPage>();
				TemplateEditTrainingPage edit = Child(go, "TemplateEditTrainingPage", typeof(TemplateEditTrainingPage)).GetComponent<TemplateEditTrainingPage>();
				foreach (TrainingPage page in new TrainingPage[] { main, templates, edit })
					Serialized(page, "m_parentPanel", training);
				Serialized(training, "m_mainTrainingPage", main);
				Serialized(training, "m_templatesTrainingPage", templates);
				Serialized(training, "m_templateEditTrainingPage", edit);
				templates.gameObject.SetActive(false);
				edit.gameObject.SetActive(false);
				Button(main.gameObject, "TemplatesButton", training, "DisplayTemplates");
				Button(edit.gameObject, "SaveButton", edit, "SaveTemplateAndClose");
				// the window that buys a template, over the popup
				Serialized(templates, "m_buyTemplatePanel", Child(go, "BuyTemplatePanel", typeof(UIPanel), typeof(BuyArmyTemplatePopupBehaviour)).GetComponent<UIPanel>());
				Button(go, "BuyTemplatePanel/m_buySingle", templates, "BuyArmyTemplate");
				// and the window that names a template
				ArmyTemplateSetNamePopupBehaviour name = Child(go, "TemplateNamePanel", typeof(UIPanel), typeof(ArmyTemplateSetNamePopupBehaviour)).GetComponent<ArmyTemplateSetNamePopupBehaviour>();
				Serialized(name, "m_parent", templates);
				Serialized(templates, "m_setNamePanel", name);
			}
			MainTrainingPage trainingPage = go.GetComponent<MainTrainingPage>();
			if (trainingPage != null)
			{
				// the buttons that apply the tavern's five templates, and their locks
				var templateButtons = new ArmyTemplateButton[5];
				var templateLocks = new GameObject[5];
				for (int i = 0; i < 5; i++)
				{
					templateButtons[i] = Child(go, "TemplateButton" + i, typeof(ArmyTemplateButton)).GetComponent<ArmyTemplateButton>();
					templateLocks[i] = Child(go, "TemplateLock" + i);
				}
				Serialized(trainingPage, "m_templateButtons", templateButtons);
				Serialized(trainingPage, "m_templateLocks", templateLocks);
			}
			TemplatesTrainingPage templatesPage = go.GetComponent<TemplatesTrainingPage>();
			if (templatesPage != null)
			{
				// a template's row: its icon, the prefab of its troops' icons, its discount stamp
				GameObject row = Child(go, "m_templatePrefab", typeof(UIListItemContainer), typeof(ArmyTemplateListItemBehaviour));
				row.SetActive(false);
				Serialized(row.GetComponent<ArmyTemplateListItemBehaviour>(), "m_icon", Child(row, "m_icon", typeof(ArmyTemplateButton)).GetComponent<ArmyTemplateButton>());
				Child(row, "m_troopIconPrefab", typeof(ArmyTemplateButton)).SetActive(false);
				Child(row, "m_discountStamp/Text", typeof(SpriteText));
				// the icons to choose from
				Child(go, "m_setIconPrefab", typeof(UIButton), typeof(ArmyTemplateButton)).SetActive(false);
				Child(go, "m_setIconPanel/ButtonsHolder");
			}
			if (go.GetComponent<MainTrainingPage>() != null || go.GetComponent<TemplateEditTrainingPage>() != null)
			{
				TroopRow(Child(go, "m_troopSelectableListTemplatePrefab"));
				// a queued troop's row
				Child(go, "m_troopQueuedListTemplatePrefab", typeof(UIListItemContainer), typeof(QueuedTroopItemBehaviour)).SetActive(false);
				Child(go, "m_messageFrame/Message Label", typeof(SpriteText));
			}
			AttackPanelPopupBehaviour attackPanel = go.GetComponent<AttackPanelPopupBehaviour>();
			if (attackPanel != null)
			{
				attackPanel.blackStripes = new GameObject[4];
				for (int i = 0; i < 4; i++)
					attackPanel.blackStripes[i] = Child(go, "BlackStripe" + i);
				// the campaign's map is the list's one item; its levels go under Levels, sixty of them, one above the other
				GameObject campaign = Child(go, "Map", typeof(UIListItemContainer));
				Child(campaign, "Levels");
				attackPanel.selectableList.AddItem(campaign);
				attackPanel.levelPositions = new AttackPanelPopupBehaviour.LevelPosition[60];
				for (int i = 0; i < 60; i++)
					attackPanel.levelPositions[i] = new AttackPanelPopupBehaviour.LevelPosition { xy = new[] { i % 2 * 200f - 100f, i * 120f } };
				// a level: its flag (a button, over the stars it won) and the skull of a level not reached
				GameObject holder = new GameObject("Prefabs");
				holder.SetActive(false);
				attackPanel.LevelPrefab = Child(holder, "Level");
				attackPanel.LastUnlockedLevelPrefab = Child(holder, "LastUnlockedLevel");
				foreach (GameObject level in new[] { attackPanel.LevelPrefab, attackPanel.LastUnlockedLevelPrefab })
				{
					Child(level, "Flag", typeof(UIButton)).GetComponent<UIButton>().controlIsEnabled = false;
					for (int star = 0; star < 3; star++)
						Child(level, "Flag/Stars/Star" + star, typeof(PackedSprite));
					Child(level, "Flag/Stars", typeof(PackedSprite));
					Child(level, "Skull");
				}
				Child(attackPanel.QuestDetailsPanel.gameObject, "CloseButtonContainer/Close Button", typeof(UIButton));
				// the arena event's button, brought in with its panel, back to the event's page
				Child(attackPanel.specialEventButton, "", typeof(UIPanel));
				Button(attackPanel.specialEventButton, "", attackPanel, "ShowSpecialEventPopup");
				// the pages of PvP (its fight button attacks a random player) and of the guild war: private serialized fields
				BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
				GameObject pvp = Child(go, "PvpPage", typeof(AttackPanelPvpPageBehaviour));
				typeof(AttackPanelPopupBehaviour).GetField("m_pvpPage", field).SetValue(attackPanel, pvp.GetComponent<AttackPanelPvpPageBehaviour>());
				AttackPanelWarPageBehaviour warPage = Child(go, "WarPage", typeof(AttackPanelWarPageBehaviour)).GetComponent<AttackPanelWarPageBehaviour>();
				typeof(AttackPanelPopupBehaviour).GetField("m_warPage", field).SetValue(attackPanel, warPage);
				// the war page's buttons: a battle in the war, and the enemy guild's members to choose one from
				Button(Serialized<GameObject>(warPage, "m_pvpButton"), "", attackPanel, "PvPAttackButtonCallback");
				Button(Serialized<GameObject>(warPage, "m_guildFightButton"), "", attackPanel, "OnGuildFightButton");
			}
			AttackPanelPvpPageBehaviour pvpPage = go.GetComponent<AttackPanelPvpPageBehaviour>();
			if (pvpPage != null)
			{
				BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
				GameObject attackButton = (GameObject)typeof(AttackPanelPvpPageBehaviour).GetField("m_attackButton", field).GetValue(pvpPage);
				UIButton fight = Child(attackButton, "ButtonFight", typeof(UIButton)).GetComponent<UIButton>();
				Child(fight.gameObject, "ButtonStamp");
				fight.scriptWithMethodToInvoke = go.transform.parent.GetComponent<AttackPanelPopupBehaviour>();
				fight.methodToInvoke = "PvPAttackButtonCallback";
				Child((GameObject)typeof(AttackPanelPvpPageBehaviour).GetField("m_leagueNotAvailableHolder", field).GetValue(pvpPage), "Label", typeof(SpriteText));
				Child((GameObject)typeof(AttackPanelPvpPageBehaviour).GetField("m_leagueIconHolder", field).GetValue(pvpPage), "LeagueIcon", typeof(PackedSprite));
			}
			AttackUIManager attackUI = go.GetComponent<AttackUIManager>();
			if (attackUI != null)
			{
				// the battle map is a prefab that AttackUIManager instantiates for the defender's map
				GameObject holder = new GameObject("Prefabs");
				holder.SetActive(false);
				attackUI.VikingsMapManager = attackUI.UndeadsMapManager = Child(holder, "AttackMapManager", typeof(AttackMapManager));
				// a private serialized field: its placeholder child, the worthy opponent's star with its glow and flare
				foreach (string part in new[] { "", "Star", "Glow", "Glow/Glow" })
					Child(go, "m_worthyOpponnentIcon/" + part, part.Length == 0 ? typeof(UIPanel) : typeof(PackedSprite));
				// the top panel and the summary switch their layout by level
				attackUI.TopPanels = new[] { Child(GameObject.Find("Top Panel"), "", typeof(UIPanel), typeof(LevelSwitcherBehaviour)).GetComponent<UIPanel>() };
				Child(attackUI.SummaryScreen.gameObject, "", typeof(LevelSwitcherBehaviour));
				// the summary comes in when the battle ends with the loot and crowns won; its buttons: back to the village, or an instant battle
				attackUI.SummaryScreen.gameObject.SetActive(false);
				foreach (string loot in new[] { "Gold", "Beer", "Nectar", "Crowns" })
					Child(attackUI.SummaryScreen.gameObject, loot, typeof(SpriteText));
				foreach (string press in new[] { "LeaveBattleButtonPress", "InstantBattleButtonPress" })
				{
					UIButton button = Child(attackUI.SummaryScreen.gameObject, press.Replace("Press", ""), typeof(UIButton)).GetComponent<UIButton>();
					button.scriptWithMethodToInvoke = attackUI;
					button.methodToInvoke = press;
				}
				// the bonus of the attacker's battle artifact, brought in when the battle starts; the top panel's
				// war part, which leaves with the banner of a PvP battle when the battle starts
				Child(attackUI.BattleArtifactInfo.gameObject, "", typeof(UIPanel));
				Child(GameObject.Find("Top Panel"), "Panel", typeof(UIPanel));
				// the next opponent's button (PvP, before the first troop is released), dismissed as a panel once the battle starts
				attackUI.NextButton.methodToInvoke = "NextBattle";
				// the finish button: home before the first troop, the battle's end after it (a PvP battle's asks first once started)
				attackUI.FinishBattleButton.methodToInvoke = "FinishBattle";
				// a replay's speed button: twice as fast each tap, up to four times, then normal again
				attackUI.ReplayButton.methodToInvoke = "FastForwardReplay";
				Child(attackUI.NextButton.gameObject, "", typeof(UIPanel));
				// the stars earned, hidden until won
				for (int i = 1; i <= 3; i++)
					Child(attackUI.StarEarnedPanel, "Star" + i, typeof(PackedSprite)).GetComponent<PackedSprite>().hideAtStart = true;
				// the report of a bad battle
				attackUI.ReportBattleButton.scriptWithMethodToInvoke = attackUI;
				attackUI.ReportBattleButton.methodToInvoke = "DisplayReportBattle";
				// a troop's button: its count, its icon, its lock and the wall breaker's target icon
				Child(attackUI.ActionsButtonsPanel.gameObject, "TroopButtonsContainer", typeof(CenteredButtonLayout));
				attackUI.AddUnitButtonPrefab = Child(holder, "AddUnitButton", typeof(UIRadioBtn));
				Child(attackUI.AddUnitButtonPrefab, "Left", typeof(SpriteText));
				Child(attackUI.AddUnitButtonPrefab, "Icon", typeof(PackedSprite));
				Child(attackUI.AddUnitButtonPrefab, "SpecialTargetIcon", typeof(PackedSprite));
				Child(attackUI.AddUnitButtonPrefab, "Locked").SetActive(false);
				// the three hero buttons, each a panel that comes in or leaves as a hero is released: face, name, level, health, lock and special attack
				for (int i = 0; i < attackUI.heroButtons.Length; i++)
				{
					GameObject hero = Child(GameObject.Find("Hero Panel Container"), "HeroButton" + i, typeof(UIRadioBtn), typeof(UIPanel));
					Child(hero, "Hero Face", typeof(PackedSprite), typeof(FadingSprite));
					Child(hero, "Hero Name", typeof(SpriteText));
					Child(hero, "Hero Level", typeof(SpriteText));
					Child(hero, "Hero Health", typeof(UIProgressBar));
					Child(hero, "Locked");
					Child(hero, "SpecialAttack").AddComponent("MiniSpecialAttackRestrictionItem"); // an internal class of the game
					attackUI.heroButtons[i] = hero.GetComponent<UIRadioBtn>();
				}
				// a guild fight's panel of the opponent (under a panel that brings it in) and its buttons to the previous and next member, each filled by the war data and hidden until a guild fight shows them;
				// the battle's cost, under a frame of its own that a guild fight hides
				attackUI.guildWarPanel.transform.parent = Child(go, "GuildWarPanel", typeof(UIPanel)).transform;
				attackUI.battleCostLabel.transform.parent = Child(go, "BattleCost").transform;
				Child(attackUI.guildWarPanel.gameObject, "", typeof(GuildAttackVisualsFiller));
				foreach (UIButton button in new[] { attackUI.NextOponentButton, attackUI.PrevOponentButton })
					Child(button.gameObject, "", typeof(UIPanel), typeof(GuildAttackVisualsFiller)).SetActive(false);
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
				upgrade.UnlockList = UnlockList(go);
				Child(upgrade.NotAvailableFrame, "Message Label", typeof(SpriteText));
				Child(upgrade.Multiplicator, "", typeof(SpriteText));
				Child(upgrade.Equation, "", typeof(SpriteText));
				upgrade.UpgradeButton.scriptWithMethodToInvoke = upgrade;
				upgrade.UpgradeButton.methodToInvoke = "ValidateUpgrade";
			}
			BuyMoreResourcesPopupBehaviour buyMore = go.GetComponent<BuyMoreResourcesPopupBehaviour>();
			if (buyMore != null)
			{
				// its five offers (the missing amount, a fill-up, asking friends, a builder, a speed-up): each a frame with a picture, a text and a button showing its price
				buyMore.Frames = new GameObject[5];
				buyMore.Images = new PackedSprite[5];
				buyMore.ItemLabel = new SpriteText[5];
				buyMore.Buttons = new UIButton[5];
				buyMore.ButtonLabel = new SpriteText[5];
				for (int i = 0; i < 5; i++)
				{
					buyMore.Frames[i] = Child(go, "Frame" + i);
					buyMore.Images[i] = Child(buyMore.Frames[i], "Image", typeof(PackedSprite)).GetComponent<PackedSprite>();
					buyMore.ItemLabel[i] = Child(buyMore.Frames[i], "Label", typeof(SpriteText)).GetComponent<SpriteText>();
					buyMore.Buttons[i] = Child(buyMore.Frames[i], "Button", typeof(UIButton)).GetComponent<UIButton>();
					foreach (string label in new[] { "Price", "discount", "oldPrice" })
						Child(buyMore.Buttons[i].gameObject, label, typeof(SpriteText));
					buyMore.ButtonLabel[i] = buyMore.Buttons[i].transform.Find("Price").GetComponent<SpriteText>();
				}
			}
			TownhallUpPopupBehaviour townhallUp = go.GetComponent<TownhallUpPopupBehaviour>();
			if (townhallUp != null)
				townhallUp.UnlockList = UnlockList(go);
			InfoPopupBehaviour info = go.GetComponent<InfoPopupBehaviour>();
			if (info != null)
			{
				// a building's bars (up to four for a boost tower) and the list of the troops a camp holds
				info.ProgressBars = ProgressBars(go);
				info.troopList = Child(go, "TroopList", typeof(TroopListBehaviour)).GetComponent<TroopListBehaviour>();
			}
			TroopInfoPopupBehaviour troopInfo = go.GetComponent<TroopInfoPopupBehaviour>();
			if (troopInfo != null)
			{
				// a troop's bars: health, speed, damage, attack speed
				troopInfo.ProgressBars = ProgressBars(go);
			}
			TroopListBehaviour troopList = go.GetComponent<TroopListBehaviour>();
			if (troopList != null)
			{
				// a troop's row: its picture and count
				Child(troopList.troopItemTemplatePrefab, "", typeof(UIListItemContainer));
				Child(troopList.troopItemTemplatePrefab, "Thumb", typeof(PackedSprite));
				Child(troopList.troopItemTemplatePrefab, "Amount", typeof(SpriteText));
				Templates(go, troopList.troopItemTemplatePrefab);
			}
			RegainTroopsPopupBehaviour regain = go.GetComponent<RegainTroopsPopupBehaviour>();
			if (regain != null)
			{
				// a regained troop's row (a template): its picture and count; the buttons take the troops or leave them
				Child(regain.regainedTroopsListObjectPrefab, "", typeof(UIListItemContainer));
				Child(regain.regainedTroopsListObjectPrefab, "BigThumbTroops", typeof(PackedSprite));
				Child(regain.regainedTroopsListObjectPrefab, "TroopsNumber", typeof(SpriteText));
				Templates(go, regain.regainedTroopsListObjectPrefab);
				regain.collectButton.methodToInvoke = "CollectTroops";
				regain.noButton.methodToInvoke = regain.closeButton.methodToInvoke = "Rejected";
				// the orange star makes its cloud of particles once it is in place, none by itself
				Child(regain.orangeStar.gameObject, "", typeof(ParticleGenerator)).GetComponent<ParticleGenerator>().enabled = false;
			}
			InstantBattlePopupBehaviour instantBattle = go.GetComponent<InstantBattlePopupBehaviour>();
			if (instantBattle != null)
			{
				// the troops to recruit again and the button that pays for them and the next battle
				instantBattle.troopList = Child(go, "TroopList", typeof(TroopListBehaviour)).GetComponent<TroopListBehaviour>();
				instantBattle.buyButton.methodToInvoke = "BuyInstantBattle";
			}
			CreateNicknamePopupBehaviour nickname = go.GetComponent<CreateNicknamePopupBehaviour>();
			if (nickname != null)
			{
				// the suggested names
				Child(nickname.Proposition1Button.gameObject, "Proposition1", typeof(SpriteText));
				Child(nickname.Proposition2Button.gameObject, "Proposition2", typeof(SpriteText));
			}
			BonusTroopChoicePanel troopChoice = go.GetComponent<BonusTroopChoicePanel>();
			if (troopChoice != null)
			{
				// a choice's option hides its button where the troops can't all go, with its value in its background; the troops' icons, one per kind of the reward (an online bonus holds two kinds at most, four leave room for a chapter's), stand in the top panel
				foreach (string kind in new[] { "Boats", "Taverns", "Resources", "Discard" })
				{
					BonusTroopOption option = Child(go, "Option" + kind, typeof(BonusTroopOption)).GetComponent<BonusTroopOption>();
					Serialized(troopChoice, "m_option" + kind, option);
					Serialized(option, "m_button", Serialized<UIButton>(troopChoice, "m_button" + kind).gameObject);
					Serialized<SpriteText>(option, "m_value").transform.parent = Serialized<GameObject>(option, "m_valueBackground").transform;
				}
				var troopIcons = new BonusTroopIcon[4];
				for (int i = 0; i < troopIcons.Length; i++)
					troopIcons[i] = Child(Serialized<GameObject>(troopChoice, "m_topPanel"), "TroopIcon" + i, typeof(BonusTroopIcon)).GetComponent<BonusTroopIcon>();
				Serialized(troopChoice, "m_troopIcons", troopIcons);
			}
			ArtifactCraftingPopupBehaviour artifactCrafting = go.GetComponent<ArtifactCraftingPopupBehaviour>();
			if (artifactCrafting != null)
			{
				// the basic artifact's picture comes from the art bundles; the buy buttons show their price
				artifactCrafting.BasicPicture = Child(go, "BasicPicture", typeof(SpriteLoader)).GetComponent<SpriteLoader>();
				Serialized(artifactCrafting.BasicPicture, "m_prefabName", "ArtifactBasicPicture");
				GameObject picture = Resources.Load("Prefab/ArtifactBasicPicture") as GameObject;
				Child(picture, "", typeof(PackedSprite));
				Child(picture, "Front", typeof(PackedSprite));
				foreach (var (button, method) in new[] { (artifactCrafting.BasicItemBuyButton, "OnCraftClicked"), (artifactCrafting.MasterItemBuyButton, "OnGemCraftClicked"), (artifactCrafting.BasicItemShowButton, "OnShowMeNectarClicked") })
				{
					Child(button, "", typeof(UIButton)).GetComponent<UIButton>().methodToInvoke = method;
					Child(button, "Price", typeof(SpriteText));
				}
				// a master artifact to pick per artifact type, each the button of its frame (which marks the picked one), and a special artifact whose tap opens its details
				var masterFrames = new ArtifactCraftingFrameBehaviour[Enum.GetValues(typeof(SOLNOZO.Model.Artifact.Type)).Length];
				var icons = new GameObject[masterFrames.Length + 1];
				for (int i = 0; i < masterFrames.Length; i++)
				{
					masterFrames[i] = Child(go, "MasterFrame" + i, typeof(ArtifactCraftingFrameBehaviour)).GetComponent<ArtifactCraftingFrameBehaviour>();
					icons[i] = Serialized<UIButton>(masterFrames[i], "m_artifactButton").gameObject;
					icons[i].name = "MasterIcon" + i;
				}
				icons[masterFrames.Length] = Child(go, "SpecialIcon");
				ArtifactCraftingSpecialIconBehaviour[] iconBehaviours = Array.ConvertAll(icons, icon =>
				{
					Child(icon, "", typeof(UIButton)).GetComponent<UIButton>().methodToInvoke = "OnIconButton";
					var behaviour = Child(icon, "", typeof(ArtifactCraftingSpecialIconBehaviour)).GetComponent<ArtifactCraftingSpecialIconBehaviour>();
					Serialized(behaviour, "m_artifactIconLoader", ArtifactIcon(Child(icon, "Icon")).GetComponent<SpriteLoader>());
					Serialized(behaviour, "m_iconFrame", Child(icon, "Frame", typeof(ItemFrameBehaviour)).GetComponent<ItemFrameBehaviour>());
					return behaviour;
				});
				Serialized(artifactCrafting, "masterFrames", masterFrames);
				Serialized(artifactCrafting, "masterIcons", iconBehaviours[..masterFrames.Length]);
				Serialized(artifactCrafting, "specialIcons", iconBehaviours[masterFrames.Length..]);
			}
			ItemCraftPopupBehaviour crafting = go.GetComponent<ItemCraftPopupBehaviour>();
			if (crafting != null)
			{
				// the crafting's title, its four stage buttons (a sprite with a label), the icons it shows and the collider that takes the hammer's taps
				Child(Serialized<PackedSprite>(crafting, "m_TitleBanner").gameObject, "Label", typeof(SpriteText));
				crafting.StageButton = new GameObject[4];
				for (int i = 0; i < crafting.StageButton.Length; i++)
					crafting.StageButton[i] = Child(Child(go, "StageButton" + i, typeof(UIPanel)), "Sprite/Label", typeof(SpriteText)).transform.parent.gameObject.AddComponent<PackedSprite>().transform.parent.gameObject;
				ArtifactIcon(Serialized<GameObject>(crafting, "m_ArtifactIcon"));
				Child(Serialized<GameObject>(crafting, "m_ArtifactShadow"), "", typeof(PackedSprite));
				Child(crafting.ItemIcon, "", typeof(HeroItemIcon));
				Child(crafting.ItemShadow, "", typeof(PackedSprite));
				Child(crafting.StageText, "", typeof(SpriteText));
				Child(crafting.ItemShining, "", typeof(UIPanel));
				Child(crafting.ClickCollider.gameObject, "", typeof(ClickableBlockCollider));
				// the collider covers the screen in front of the map and takes the taps while the popup shows
				crafting.ClickCollider.GetComponent<ClickableBlockCollider>().Clickable = true;
				crafting.ClickCollider.size = new Vector3(100000f, 100000f, 0f);
				crafting.ClickCollider.transform.localPosition = new Vector3(0f, 0f, -100f);
				crafting.ClickCollider.gameObject.SetActive(false);
				// the hammer, and the five stones it breaks at each stage (sprites that shake as panels)
				Child(crafting.Hammer, "", typeof(PackedSprite));
				crafting.Stones = new GameObject[5];
				for (int i = 0; i < crafting.Stones.Length; i++)
					crafting.Stones[i] = Child(go, "Stone" + i, typeof(PackedSprite), typeof(UIPanel));
			}
			ArtifactStoragePopupBehaviour storage = go.GetComponent<ArtifactStoragePopupBehaviour>();
			if (storage != null)
			{
				// the selected artifact's details, a frame per artifact type for the active ones, and the list's frame and icon
				Serialized(storage, "m_artifactInfo", ArtifactInfo(go));
				var active = new ActiveArtifactBehaviour[Enum.GetValues(typeof(SOLNOZO.Model.Artifact.Type)).Length];
				for (int i = 0; i < active.Length; i++)
				{
					active[i] = Child(go, "ActiveArtifact" + i, typeof(ActiveArtifactBehaviour)).GetComponent<ActiveArtifactBehaviour>();
					Serialized(active[i], "m_artifactIconLoader", ArtifactIcon(Child(active[i].gameObject, "Icon")).GetComponent<SpriteLoader>());
				}
				Serialized(storage, "m_activeArtifacts", active);
				foreach (string button in new[] { "Craft", "Activate", "Deactivate", "Sell", "Help" })
					Serialized<UIButton>(storage, "m_" + button.ToLower() + "Button").methodToInvoke = "On" + button + "Button";
				Child(Serialized<GameObject>(storage, "m_artifactFramePrefab"), "", typeof(UIButton), typeof(ItemFrameBehaviour));
				ArtifactIcon(Serialized<GameObject>(storage, "m_artifactIconPrefab"));
				Templates(go, Serialized<GameObject>(storage, "m_artifactFramePrefab"), Serialized<GameObject>(storage, "m_artifactIconPrefab"));
			}
			HeroHotelPopupBehaviour hotel = go.GetComponent<HeroHotelPopupBehaviour>();
			if (hotel != null)
			{
				// a hero's icon in the list is a button; the popup, the icon and the unlock button show a discount's stamp and old price
				Child(hotel.heroIconPrefab, "", typeof(UIButton), typeof(HeroIconBehaviour));
				foreach (GameObject discounted in new[] { go, hotel.heroIconPrefab, hotel.unlockButton.gameObject })
				{
					Child(discounted, "discount");
					Child(discounted, "oldPrice");
				}
				Templates(go, hotel.heroIconPrefab);
			}
			HeroInfoPopupBehaviour heroInfo = go.GetComponent<HeroInfoPopupBehaviour>();
			if (heroInfo != null)
			{
				// a stat's row (its icon and labels), the equipped items' slots, an item's frame (a button with its level) and icon, the skill boxes' labels
				heroInfo.equipmentPage.SetActive(false); // the stats page shows first
				StatRow(heroInfo.HeroBigStatPrefab);
				StatRow(heroInfo.HeroSmallStatPrefab);
				foreach (GameObject slot in new[] { heroInfo.equipedItemHolder1, heroInfo.equipedItemHolder2, heroInfo.equipedItemHolder3 })
					Child(slot, "", typeof(PackedSprite));
				Child(heroInfo.itemFramePrefab, "", typeof(UIButton), typeof(ItemFrameBehaviour));
				Child(heroInfo.itemFramePrefab, "Thumbnail", typeof(SpriteText));
				Child(heroInfo.itemIconPrefab, "", typeof(HeroItemIcon));
				Templates(go, heroInfo.HeroBigStatPrefab, heroInfo.HeroSmallStatPrefab, heroInfo.itemFramePrefab, heroInfo.itemIconPrefab);
				Child(heroInfo.specialAttackActivationBox.gameObject, "SpecialAttackLabel", typeof(SpriteText));
				Child(heroInfo.specialAttackUnlockBox.gameObject, "ProgressLabel", typeof(SpriteText));
			}
			HeroTrainPopupBehaviour heroTrain = go.GetComponent<HeroTrainPopupBehaviour>();
			if (heroTrain != null)
			{
				// the bars of the hero's level, its level cap, the next cap and the highest
				heroTrain.progressbars = new UIProgressBar[4];
				for (int i = 0; i < heroTrain.progressbars.Length; i++)
					heroTrain.progressbars[i] = Child(go, "ProgressBar" + i, typeof(UIProgressBar)).GetComponent<UIProgressBar>();
			}
			ItemCraftMenuPopupBehaviour itemCrafting = go.GetComponent<ItemCraftMenuPopupBehaviour>();
			if (itemCrafting != null)
			{
				// the buy buttons show their price (their first child), the basic item's frame is a sprite
				foreach (var (button, method) in new[] { (itemCrafting.BasicItemBuyButton, "OnCraftClicked"), (itemCrafting.MasterItemBuyButton, "OnGemCraftClicked"), (itemCrafting.BasicItemShowButton, "OnShowMeNectarClicked") })
				{
					Child(button, "", typeof(UIButton)).GetComponent<UIButton>().methodToInvoke = method;
					Child(button, "Price", typeof(SpriteText));
				}
				Child(itemCrafting.BasicItemFrame, "", typeof(PackedSprite));
				// the chosen set's frame: the set's item for each of the hero's three item types (an icon in a button, its frame and lock) and its bonus
				ItemSetFrameContainer set = Child(go, "masterSetFrame", typeof(ItemSetFrameContainer)).GetComponent<ItemSetFrameContainer>();
				Serialized(itemCrafting, "masterSetFrame", set);
				var items = new GameObject[3];
				var locks = new GameObject[3];
				for (int i = 0; i < items.Length; i++)
				{
					items[i] = Child(set.gameObject, "SpecialItem" + i, typeof(UIButton));
					Child(items[i], "Hero Item Icon", typeof(HeroItemIcon));
					Child(items[i], "BetterFrameLeft", typeof(PackedSprite));
					Child(items[i], "BetterFrameRight", typeof(PackedSprite));
					locks[i] = Child(set.gameObject, "Lock" + i);
				}
				Serialized(set, "m_specialItemList", items);
				Serialized(set, "m_locks", locks);
				Child(set.BonusItemIcon, "Hero Item Icon", typeof(HeroItemIcon));
				Child(set.BonusSkillIcon, "", typeof(UIButton));
				Child(set.BonusInfoButton, "", typeof(UIButton));
				// a set's button in the list, with the tint that marks the chosen one
				GameObject setButton = Child(Serialized<GameObject>(itemCrafting, "m_setIconPrefab"), "", typeof(UIButton));
				setButton.AddComponent("ItemSetButtonContainer"); // an internal class of the game
				Child(setButton, "ItemSpecial/ItemSpecialTint", typeof(PackedSprite));
				Templates(go, setButton);
			}
			ItemDetailsPopupBehaviour itemDetails = go.GetComponent<ItemDetailsPopupBehaviour>();
			if (itemDetails != null)
			{
				// its own item icon and frame, a bonus's row, and the buttons (with their labels) that equip on a hero's first or second slot of a type
				itemDetails.ItemIcon = Child(go, "ItemIcon", typeof(HeroItemIcon)).GetComponent<HeroItemIcon>();
				itemDetails.itemFrame = Child(go, "itemFrame", typeof(ItemFrameBehaviour)).GetComponent<ItemFrameBehaviour>();
				StatRow(itemDetails.ItemStatPrefab);
				Templates(go, itemDetails.ItemStatPrefab);
				itemDetails.equipOnSlotsButtons = new UIButton[2];
				itemDetails.equipOnSlotsLabels = new SpriteText[2];
				for (int i = 0; i < 2; i++)
				{
					Button(go, "EquipOnSlot" + (i + 1), itemDetails, "OnEquipItemOnSlot" + (i + 1));
					itemDetails.equipOnSlotsButtons[i] = go.transform.Find("EquipOnSlot" + (i + 1)).GetComponent<UIButton>();
					itemDetails.equipOnSlotsLabels[i] = Child(itemDetails.equipOnSlotsButtons[i].gameObject, "Label", typeof(SpriteText)).GetComponent<SpriteText>();
				}
			}
			FinishUpgradePopupBehaviour finishUpgrade = go.GetComponent<FinishUpgradePopupBehaviour>();
			if (finishUpgrade != null)
			{
				// the improvement under way, which the improvements' popup shows for a busy forge; its button speeds it up
				finishUpgrade.improvePopup.finishUpgradePopup = finishUpgrade;
				finishUpgrade.accelerateButton.methodToInvoke = "OnAccelerate";
			}
			HeroLevelUpPopupBehaviour heroLevelUp = go.GetComponent<HeroLevelUpPopupBehaviour>();
			if (heroLevelUp != null)
			{
				// a stat's row, which the popup copies for each of the hero's five stats and brings in
				Child(heroLevelUp.heroStatPrefab, "", typeof(UIPanel));
				StatRow(heroLevelUp.heroStatPrefab);
				Templates(go, heroLevelUp.heroStatPrefab);
			}
			BonusOfferPopupBehaviour bonusOffer = go.GetComponent<BonusOfferPopupBehaviour>();
			if (bonusOffer != null)
			{
				// a row per bonus in the column; the time's and the discount's labels stand in their holders, which the popup moves and hides; the guildmate bonus as the sale's
				Serialized(bonusOffer, "m_itemContainer", Child(go, "ItemContainer").AddComponent("VerticalLayout"));
				Templates(go, BonusRow(Serialized<GameObject>(bonusOffer, "m_itemPrefab")));
				Serialized(bonusOffer, "m_timeLabel", Child(go, "Time/Label", typeof(SpriteText)).GetComponent<SpriteText>());
				Serialized(bonusOffer, "m_discount", Child(go, "Discount/Label", typeof(SpriteText)).GetComponent<SpriteText>());
				Serialized(bonusOffer, "m_guildmateBonus", new[] { GuildmateBonus(go) });
			}
			OfferPopupBehaviour offer = go.GetComponent<OfferPopupBehaviour>();
			if (offer != null && go.name == "Offer Panel Loki")
				offer.offerId = 1003;
			ImprovePopupBehaviour improve = go.GetComponent<ImprovePopupBehaviour>();
			if (improve != null)
			{
				// a troop's button in the list: its picture, its radio button, its in-progress mark and lock label
				GameObject troop = improve.troopSelectableListTemplatePrefab;
				Child(troop, "BigThumbTroops", typeof(PackedSprite));
				Child(troop, "RadioButton", typeof(UIRadioBtn));
				Child(troop, "InProgress");
				Child(troop, "Locked", typeof(SpriteText));
				// an upgrade's leaf in the tree: a button with its icon and labels, its halo (done) and sandglass (under way)
				Child(improve.leafTemplatePrefab, "", typeof(UIButton));
				StatRow(improve.leafTemplatePrefab);
				Child(improve.leafTemplatePrefab, "Halo", typeof(MeshRenderer));
				Child(improve.leafTemplatePrefab, "Sandglass").SetActive(false);
				// the troop levels' titles and bands (with their title strip), the locked columns' text and shade
				Child(Serialized<GameObject>(improve, "m_levelTitlePrefab"), "", typeof(SpriteText));
				Child(Child(Serialized<GameObject>(improve, "m_levelBgPrefab"), "", typeof(MeshRenderer), typeof(MeshFilter), typeof(GradientRect)), "TitleStrip", typeof(MeshFilter), typeof(SolidRect));
				Child(Serialized<GameObject>(improve, "m_lockedTextPrefab"), "", typeof(SpriteText));
				Child(Serialized<GameObject>(improve, "m_lockedBgPrefab"), "", typeof(MeshFilter), typeof(GradientRect));
				Templates(go, troop, improve.leafTemplatePrefab, improve.treeContainerPrefab, Serialized<GameObject>(improve, "m_levelTitlePrefab"), Serialized<GameObject>(improve, "m_levelBgPrefab"),
					Serialized<GameObject>(improve, "m_lockedTextPrefab"), Serialized<GameObject>(improve, "m_lockedBgPrefab"));
				// the troop list's frame in four pieces, the tree's completion
				var frame = new PackedSprite[4];
				for (int i = 0; i < frame.Length; i++)
					frame[i] = Child(go, "TroopsFrame" + i, typeof(PackedSprite)).GetComponent<PackedSprite>();
				Serialized(improve, "m_selectableTroopFame", frame);
				Child(go, "TreeCompletion/ProgressBarLabel", typeof(SpriteText));
				// the chosen upgrade's details: a panel with its title, its speed-up price and its arrows' two texts each; its buy button buys
				ImproveDetailsBehaviour details = Child(go, "DetailPanel", typeof(UIPanel), typeof(ImproveDetailsBehaviour)).GetComponent<ImproveDetailsBehaviour>();
				improve.detailPanel = details;
				Child(details.gameObject, "Title", typeof(SpriteText));
				Child(Serialized<Transform>(details, "m_accelerateButton").gameObject, "control_text", typeof(SpriteText));
				foreach (string arrows in new[] { "m_singleArrowTexts", "m_firstArrowTexts", "m_secondArrowTexts", "m_doubleArrowTitle" })
				{
					var texts = new SpriteText[2];
					for (int i = 0; i < texts.Length; i++)
						texts[i] = Child(details.gameObject, arrows + "/Text" + i, typeof(SpriteText)).GetComponent<SpriteText>();
					Serialized(details, arrows, texts);
				}
				improve.detailPanelBuyButton = Serialized<UIButton>(details, "m_buyButton");
				improve.detailPanelBuyButton.methodToInvoke = "Buy";
				improve.detailPanelCloseButton.methodToInvoke = "CloseDetailPanel";
				improve.beerButton.methodToInvoke = improve.nectarButton.methodToInvoke = "SwitchMode";
			}
			SummonHeroPopupBehaviour summon = go.GetComponent<SummonHeroPopupBehaviour>();
			if (summon != null)
			{
				Child(summon.heroIconPrefab, "", typeof(UIButton), typeof(HeroIconBehaviour));
				Templates(go, summon.heroIconPrefab);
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
				// a shop item: its buy button (with the building's price on it), its name, picture and texts; a gem pack's amounts
				foreach (GameObject item in new[] { shopDetail.buildingTemplatePrefab, shopDetail.currencyTemplatePrefab, shopDetail.shieldTemplatePrefab })
				{
					Child(item, "", typeof(UIListItemContainer), typeof(PackedSprite));
					Child(item, "ButtonBuy", typeof(UIButton));
					foreach (string label in new[] { "ButtonBuy/Price", "Name", "Time", "Quantity", "Stamp/Label", "Locked", "Label", "Price", "Price/oldPrice", "Price/discount", "GemAmount", "OldAmount", "ExtraText", "TextBestValue", "RedDotLabel" })
						Child(item, label, typeof(SpriteText));
					// a gem pack's background, the old amount's line, the extra's back, its shines and blinks
					foreach (string sprite in new[] { "Image", "Banner", "GemBackground", "OldAmountLine", "ExtraBack", "Shine", "Shine2", "Blink1", "Blink2", "Blink3" })
						Child(item, sprite, typeof(PackedSprite));
					Child(item, "InfoButtonContainer/InfoButton", typeof(UIButton));
				}
				Templates(go, shopDetail.buildingTemplatePrefab, shopDetail.currencyTemplatePrefab, shopDetail.shieldTemplatePrefab);
			}
			SaleOfferPopupBehaviour sale = go.GetComponent<SaleOfferPopupBehaviour>();
			if (sale != null)
			{
				// the offer's three options: each a frame with its amounts, title and price, its buy button and its guildmate bonus
				var frames = new GameObject[3];
				var buttons = new UIButton[3];
				var bonuses = new GuildmateBonusFrameBehaviour[3];
				for (int i = 0; i < frames.Length; i++)
				{
					frames[i] = Child(go, "Offer" + i);
					foreach (string label in new[] { "AmountBackground/OldAmount", "AmountBackground/Amount", "OfferTitleBackground/OfferLabel", "Price" })
						Child(frames[i], label, typeof(SpriteText));
					buttons[i] = Child(frames[i], "OfferBuyButton" + i, typeof(UIButton)).GetComponent<UIButton>();
					bonuses[i] = GuildmateBonus(frames[i]);
				}
				sale.singleOffer = frames;
				Serialized(sale, "m_items", Array.ConvertAll(frames, f => f.transform));
				Serialized(sale, "m_buyButtons", buttons);
				Serialized(sale, "m_guildmateBonus", bonuses);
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
				// the weapon that the tables' indexes name (the towers' 0, a troop's its type: one for all), the
				// hole a dance of death's zombies come out of (41), and the explosion of index 0; the other
				// explosions are absent, which the code allows for
				GameObject prefabs = new GameObject("Prefabs");
				prefabs.SetActive(false);
				map.WeaponsPrefab = new GameObject[42];
				for (int i = 0; i < 41; i++)
					map.WeaponsPrefab[i] = Child(prefabs, "Weapon", typeof(BulletBehaviour));
				map.WeaponsPrefab[41] = Child(prefabs, "Hole", typeof(PackedSprite), typeof(HoleDig));
				map.ExplosionPrefab = new GameObject[22];
				map.ExplosionPrefab[0] = Child(prefabs, "Explosion", typeof(ExplosionGenerator));
				// its flying particles (a frame of art each), and the death of a troop
				Child(map.ExplosionPrefab[0].GetComponent<ExplosionGenerator>().particleExplosionPrefab, "", typeof(PackedSprite), typeof(ExplosionParticleBehaviour))
					.GetComponent<PackedSprite>().animations = new[] { new UVAnimation { frameCount = 1 } };
				Child(map.DeathEffectPrefab, "", typeof(PackedSprite));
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
					// the arrow a "show me" button points with, brought in as a panel
					Child(editMap.InGameArrowPrefab, "", typeof(UIPanel));
				}
				// a square of the zone where no troop may be dropped
				Child(map.AttackSquare, "", typeof(MeshFilter), typeof(IsometricSolidRect));
				// the grass under a building shows its scaffold while it is built or upgraded
				foreach (GameObject grass in new[] { map.Grass2x2Prefab, map.Grass3x3Prefab, map.Grass4x4Prefab })
					Child(grass, "Scaffold", typeof(PackedSprite));
			}
			AttackMapManager attackMap = go.GetComponent<AttackMapManager>();
			if (attackMap != null)
			{
				attackMap.BuildingsAttackBehaviourNames = new string[map.BuildingsSpritesPrefabNames.Length];
				attackMap.SpecialAttackPrefabs = SpecialAttackPrefabs();
				// the marker of an effect on a troop (courage, rage, healing), over its life bar
				Child(attackMap.CourageMarkerPrefab, "", typeof(PackedSprite));
				// the death touch's effect over the building it strikes
				attackMap.ExplosionPrefab[21] = Child(attackMap.ExplosionPrefab[0].transform.parent.gameObject, "DeathTouch", typeof(DeathTouchAnimation));
				// the markers of the hero's orders: the building it was sent to attack, the tile it was sent to
				Child(attackMap.HeroTargetPrefab, "", typeof(HeroTargetBehaviour));
				Child(attackMap.HeroMoveTargetPrefab, "", typeof(HeroTargetBehaviour)).GetComponent<HeroTargetBehaviour>().isPositionTarget = true;
				// a building's life bar
				Child(attackMap.LifebarPrefab, "", typeof(HealthBar));
				Child(attackMap.DefendersLifebarPrefab, "", typeof(HealthBar));
				// the marker a tower shows when its ability fires
				Child(attackMap.AbilityMarkerPrefab, "", typeof(SpriteText), typeof(AbilityMarker));
				// the ellipse an attacker shows over its first target, brought in as a panel
				Child(attackMap.TargetPrefab, "", typeof(UIPanel));
				// the grass is a sprite (hidden under the invisible graveyard); under a destroyed building it shows its burn, hidden until then
				foreach (GameObject grass in new[] { attackMap.Grass2x2Prefab, attackMap.Grass3x3Prefab, attackMap.Grass4x4Prefab })
				{
					Child(grass, "", typeof(PackedSprite));
					Child(grass, "Explosion", typeof(PackedSprite)).GetComponent<PackedSprite>().hideAtStart = true;
				}
			}
		}

		/// <summary>
		/// The heroes' special attacks, a prefab for each SpecialAttackStats.Id holding the attack's
		/// behaviour (of the game's assembly, some internal); the feast for crows has none. The parts
		/// of an attack are sprites it brings in as panels; the overcharge's shockwave has its waves, and
		/// Grendel's ball trails a flame.
		/// </summary>
		static GameObject[] SpecialAttackPrefabs()
		{
			string[] behaviours = { "ThunderGround", "DeathSpin", "NatureHealing", "FireBlast", "SheepStorm", "BloodRage", "DeathTouch", "TowerFreeze", "AncientMist",
				"MiningTunnel", "SiegeCannon", "GrendelSmash", null, "AlchemistReaction", "PoisonCloud", "LokiClone", "ChronoTrigger", "DanceOfDeath", "Reflection", "HighFlame", "Overcharge" };
			GameObject holder = new GameObject("Prefabs");
			holder.SetActive(false);
			var prefabs = new GameObject[behaviours.Length];
			for (int i = 0; i < behaviours.Length; i++)
				if (behaviours[i] != null)
				{
					prefabs[i] = Child(holder, behaviours[i], typeof(AttackMapManager).Assembly.GetType(behaviours[i] + "Behaviour"));
					foreach (Transform part in prefabs[i].transform)
						Child(part.gameObject, "", typeof(PackedSprite), typeof(UIPanel));
				}
			GameObject overcharge = prefabs[(int)SOLNOZO.Model.SpecialAttackStats.Id.OVERCHARGE];
			Child(overcharge, "", typeof(ShockwaveWave));
			foreach (string wave in new[] { "Wave0", "Wave1", "Wave2", "WaveAir" })
				Child(overcharge, "Waves/" + wave, typeof(PackedSprite));
			Serialized(prefabs[(int)SOLNOZO.Model.SpecialAttackStats.Id.GRENDEL_SMASH].GetComponent<GrendelSmashBehaviour>(), "m_flameTrail", new[] { Child(prefabs[(int)SOLNOZO.Model.SpecialAttackStats.Id.GRENDEL_SMASH], "Flame", typeof(PackedSprite)) });
			return prefabs;
		}

		/// <summary>
		/// The name of each building type's art (its prefab in the asset bundles), by type: the
		/// type's name, but "Forge" for the forge, whose art the improve popup finds by that name
		/// under the building. The asset table puts them in the base bundle; each loads as its
		/// blank prefab.
		/// </summary>
		static string[] BuildingPrefabNames()
		{
			var names = new string[(int)SOLNOZO.Model.Building.BUILDING_TYPE.MAX_TYPE_OF_BUILDING + 1];
			for (int i = 0; i < names.Length; i++)
				names[i] = Enum.IsDefined(typeof(SOLNOZO.Model.Building.BUILDING_TYPE), i) ? ((SOLNOZO.Model.Building.BUILDING_TYPE)i).ToString() : "Building" + i;
			names[(int)SOLNOZO.Model.Building.BUILDING_TYPE.RADAR] = "Forge";
			return names;
		}

		/// <summary>The village's top and bottom bars: the bars, labels and buttons EditUIManager.Start looks up.</summary>
		static void Hud(GameObject top, GameObject bottom, EditUIManager ui)
		{
			GameObject resources = top.GetComponent<TopUIPanelBehaviour>().ResourcePanel;
			// the bar switches its layout to show nectar once the village has a nectar container
			Child(resources, "", typeof(LevelSwitcherBehaviour));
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
			Child(resources, "CenteredResourcesPanel/AtWarBackground/AtWar", typeof(SpriteText));
			Child(resources, "CenteredResourcesPanel/ProtectionBar/PlayerProtectionLabel", typeof(SpriteText));
			Child(resources, "CenteredResourcesPanel/ProtectionBar/AddCurrencyButton", typeof(UIButton)).GetComponent<UIButton>().methodToInvoke = "AddProtection";
			Child(resources, "CenteredResourcesPanel/WorkerBar/WorkerNumberLabel", typeof(SpriteText));
			Child(resources, "CenteredResourcesPanel/WorkerBar/AddCurrencyButton", typeof(UIButton)).GetComponent<UIButton>().methodToInvoke = "AddWorker";
			Child(top, "BackgroundPersonal/ExpierienceProgressBar", typeof(UIProgressBar), typeof(ProgressBarBehaviour)).GetComponent<ProgressBarBehaviour>().resourceType = SOLNOZO.Model.BuildingStats.BuildingProductionType.Experience;
			Child(top, "BackgroundPersonal/ExpierienceProgressBar/PlayerLabel", typeof(SpriteText));
			Child(top, "BackgroundPersonal/ExpierienceProgressBar/PlayerLevelLabel", typeof(SpriteText));
			Child(top, "BackgroundPersonal/CrownsProgressBar/PlayerCrownsLabel", typeof(SpriteText));
			// the offers' side buttons: hidden until an offer shows one
			foreach (string name in new[] { "SpecialOfferButton", "SpecialOfferButtonSale", "SpecialOfferButtonLoki", "BeerOfferButtonSale", "GoldOfferButtonSale", "NectarOfferButtonSale", "MasterCraftingOfferButtonSale", "MasterArtifactCraftingOfferButtonSale" })
			{
				// the account-age offers' buttons open their offer, the others the running sale
				GameObject button = Child(top, "BackgroundPersonal/OfferButtons/" + name, typeof(UIButton), typeof(SideButtonController));
				button.GetComponent<UIButton>().methodToInvoke = name == "SpecialOfferButton" || name == "SpecialOfferButtonLoki" ? "DisplayOfferPopup" : "DisplaySalePopup";
				button.GetComponent<UIButton>().scriptWithMethodToInvoke = ui;
				button.SetActive(false);
			}
			// the activity side buttons (the discount event's shows the event's icon), each with the popup it opens: hidden until the rotation of activities shows one
			foreach (var side in new[] { ("SpecialEventButtonDiscount", typeof(EventDiscoutButtonController), "DisplayCurrentDiscount"), ("QuestButton", typeof(QuestSideButtonController), "DisplayQuestPopup"),
				("BattleEventButton", typeof(SideButtonController), "DisplaySpecialEventPopup"), ("ActivitiesButton", typeof(SideButtonController), "DisplayActivitiesPopup") })
			{
				GameObject button = Child(top, "BackgroundPersonal/ActivitiesButtons/" + side.Item1, typeof(UIButton), typeof(UIPanel), side.Item2);
				button.GetComponent<UIButton>().methodToInvoke = side.Item3;
				button.GetComponent<UIButton>().scriptWithMethodToInvoke = ui;
				button.SetActive(false);
			}
			// the button shown while no activity runs has no end to count down to: no time label
			top.transform.Find("BackgroundPersonal/ActivitiesButtons/ActivitiesButton").GetComponent<SideButtonController>().TimeLeft = null;
			foreach (string name in new[] { "OrganizeButton", "BuildButton", "EventsButton", "BonusButton" })
				Child(bottom, "ButtonsLeftPanel/" + name, typeof(UIButton));
			Child(bottom, "ButtonsLeftPanel/BonusButton/Bar/time_text", typeof(SpriteText));
			Child(bottom, "ButtonsLeftPanel/BonusButton/Icon", typeof(UIPanel));
			Child(bottom, "ButtonsLeftPanel/BonusButton/SkillShining", typeof(UIPanel));
			Child(bottom, "ButtonsLeftPanel/EventsButton/Stamp/Label", typeof(SpriteText));
			Child(bottom, "ButtonsLeftPanel/OrganizeButton/ShowMeArrow", typeof(PackedSprite));
			Child(bottom, "ButtonsLeftPanel/BuildButton/ButtonStamp/control_text", typeof(SpriteText));
			foreach (string name in new[] { "HallOfFameButton", "AttackButton", "GuildButton", "CrossPromoButton", "RedeemCodeButton" })
				Child(bottom, "ButtonsRightPanel/" + name, typeof(UIButton));
			Child(bottom, "ButtonsRightPanel/RedeemCodeButton", typeof(UIPanel));
			// the cross-promotion's button, hidden until a promotion brings it in: its picture, title and colours come with the promotion
			Child(bottom, "ButtonsRightPanel/CrossPromoButton", typeof(UIPanel)).GetComponent<UIButton>().methodToInvoke = "DisplayCrossPromoPopup";
			Child(bottom, "ButtonsRightPanel/CrossPromoButton").SetActive(false);
			Child(bottom, "ButtonsRightPanel/CrossPromoButton/Icon", typeof(MeshRenderer));
			Child(bottom, "ButtonsRightPanel/CrossPromoButton/QuestLabel", typeof(SpriteText));
			foreach (string name in new[] { "Shine", "Rim" })
				Child(bottom, "ButtonsRightPanel/CrossPromoButton/" + name, typeof(PackedSprite));
			Child(bottom, "ButtonsRightPanel/HallOfFameButton").GetComponent<UIButton>().methodToInvoke = "DisplayLeaguesPopup";
			Child(bottom, "ButtonsRightPanel/AttackButton").GetComponent<UIButton>().methodToInvoke = "GoToAttackMode";
			Child(bottom, "ButtonsRightPanel/AttackButton/ButtonStamp");
			Child(bottom, "ButtonsRightPanel/GuildButton").GetComponent<UIButton>().methodToInvoke = "DisplayGuildPopup";
			Child(bottom, "ButtonsLeftPanel/BuildButton").GetComponent<UIButton>().methodToInvoke = "DisplayShopPopup";
		}

		/// <summary>
		/// An artifact's icon: a loader of the art bundles' "ArtifactIcon", whose prefab shows a
		/// group of sprites (an effect and its parts) per artifact type.
		/// </summary>
		static GameObject ArtifactIcon(GameObject go)
		{
			Child(go, "", typeof(ArtifactIconLoader));
			GameObject icon = ArtLoader(go, "ArtifactIcon");
			if (icon.GetComponent<ArtifactIconBehaviour>() == null)
			{
				var groups = new GameObject[Enum.GetValues(typeof(SOLNOZO.Model.Artifact.Type)).Length];
				for (int i = 0; i < groups.Length; i++)
				{
					groups[i] = Child(icon, "Type" + i + "/Parts").transform.parent.gameObject;
					Child(groups[i], "Effect", typeof(PackedSprite));
				}
				Serialized(icon.AddComponent<ArtifactIconBehaviour>(), "m_nonSpecial", groups);
			}
			return go;
		}

		/// <summary>
		/// A quest's reward (a prefab, parked): its shine, and the icons of its kinds of reward: hero,
		/// troop (the troop's thumb), currency or token (a sprite), artifact and the artifact's frame.
		/// </summary>
		static GameObject QuestReward()
		{
			GameObject holder = new GameObject("Prefabs");
			holder.SetActive(false);
			GameObject reward = Child(holder, "QuestReward", typeof(QuestRewardBehaviour));
			Child(reward, "Glow/Shine", typeof(PackedSprite));
			Child(reward, "Glow", typeof(PackedSprite));
			QuestRewardBehaviour behaviour = reward.GetComponent<QuestRewardBehaviour>();
			Serialized(behaviour, "m_heroIconPrefab", Child(holder, "HeroIcon", typeof(UIButton), typeof(HeroIconBehaviour)));
			Serialized(behaviour, "m_troopIconPrefab", Child(holder, "TroopIcon/SmallThumbTroop", typeof(PackedSprite)).transform.parent.gameObject);
			Serialized(behaviour, "m_currencyIconPrefab", Child(holder, "CurrencyIcon", typeof(PackedSprite)));
			Serialized(behaviour, "m_artifactIconPrefab", ArtifactIcon(Child(holder, "ArtifactIcon")));
			Serialized(behaviour, "m_artifactFramePrefab", Child(holder, "ArtifactFrame", typeof(UIButton), typeof(ItemFrameBehaviour)));
			return reward;
		}

		/// <summary>A bonus's row: its icons (an artifact's from the art bundles) and texts, its claim toggle with the mark it shows, and an artifact's details button.</summary>
		static GameObject BonusRow(GameObject row)
		{
			Component item = row.AddComponent("BonusItem");
			Serialized(item, "m_artifactIcon", ArtifactIcon(Child(row, "ArtifactIcon")).GetComponent<ArtifactIconLoader>());
			Serialized(item, "m_artifactFrame", Child(row, "ArtifactFrame", typeof(ItemFrameBehaviour)).GetComponent<ItemFrameBehaviour>());
			Child(Serialized<UIButton>(item, "m_claimButton").gameObject, "Select");
			UIButton info = Serialized<UIButton>(item, "m_infoButton");
			info.scriptWithMethodToInvoke = (MonoBehaviour)item;
			info.methodToInvoke = "OnBonusInfoClicked";
			return row;
		}

		/// <summary>An offer's guildmate bonus under the object: its two claim toggles, each with the mark it shows.</summary>
		static GuildmateBonusFrameBehaviour GuildmateBonus(GameObject parent)
		{
			GuildmateBonusFrameBehaviour bonus = Child(parent, "GuildmateBonus", typeof(GuildmateBonusFrameBehaviour)).GetComponent<GuildmateBonusFrameBehaviour>();
			foreach (string claim in new[] { "m_resourcesClaimButton", "m_noResourcesClaimButton" })
				Child(Serialized<UIButton>(bonus, claim).gameObject, "Select");
			return bonus;
		}

		/// <summary>An artifact's details under the popup: its texts, its icon's loader and its frame.</summary>
		static ArtifactInfoBehaviour ArtifactInfo(GameObject popup)
		{
			ArtifactInfoBehaviour details = Child(popup, "ArtifactInfo", typeof(ArtifactInfoBehaviour)).GetComponent<ArtifactInfoBehaviour>();
			Serialized(details, "m_artifactIconLoader", ArtifactIcon(Child(details.gameObject, "Icon")).GetComponent<SpriteLoader>());
			Serialized(details, "m_iconFrame", Child(details.gameObject, "Frame", typeof(ItemFrameBehaviour)).GetComponent<ItemFrameBehaviour>());
			return details;
		}

		/// <summary>The list of what a town hall level unlocks, under the popup: a row per building type, its count and level.</summary>
		static UnlockListBehaviour UnlockList(GameObject popup)
		{
			UnlockListBehaviour list = Child(popup, "UnlockList", typeof(UnlockListBehaviour)).GetComponent<UnlockListBehaviour>();
			Child(list.unlockItemTemplatePrefab, "", typeof(UIListItemContainer));
			Child(list.unlockItemTemplatePrefab, "Amount", typeof(SpriteText));
			Child(list.unlockItemTemplatePrefab, "Level", typeof(SpriteText));
			Child(list.unlockItemTemplatePrefab, "TitleFrame");
			Templates(list.gameObject, list.unlockItemTemplatePrefab);
			return list;
		}

		/// <summary>A loader of the art bundles' prefab of that name on the object; returns the (blank) prefab.</summary>
		static GameObject ArtLoader(GameObject go, string prefab)
		{
			Child(go, "", typeof(SpriteLoader));
			Serialized(go.GetComponent<SpriteLoader>(), "m_prefabName", prefab);
			return Resources.Load("Prefab/" + prefab) as GameObject;
		}

		/// <summary>A guild's emblem: a loader of the art bundle's IconHolder.</summary>
		static SpriteLoader Emblem(GameObject row)
		{
			GameObject emblem = Child(row, "Emblem");
			ArtLoader(emblem, "IconHolder");
			return emblem.GetComponent<SpriteLoader>();
		}

		/// <summary>A loader of the guild's war horns: the prefab shows up to three.</summary>
		static void WarhornIcon(GameObject go)
		{
			GameObject icon = ArtLoader(go, "WarhornIcon");
			for (int i = 0; i < 3; i++)
				Child(icon, "Warhorn" + i);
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
				(ui.ShowImprovesButtonPrefab, "DisplayImprovePopup"), (ui.MailButtonPrefab, ""), (ui.TroopButtonPrefab, ""), (ui.AsgardButtonPrefab, "DisplayAsgardGatePopup"), (ui.RearmAllButtonPrefab, "DisplayRearmAllPopup"),
			};
			Templates(ui.gameObject, Array.ConvertAll(buttons, b => b.prefab));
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
			// a trap's rearm button pays in gold or nectar
			foreach (string icon in new[] { "IconGold", "IconNectar" })
				Child(ui.RearmButtonPrefab, icon, typeof(PackedSprite));
			// a boost's button: its gain, its price and switch time, the mark of the boost in effect, where its icon goes
			foreach (GameObject boost in new[] { ui.BoostCritButtonPrefab, ui.BoostDmgButtonPrefab, ui.BoostProtButtonPrefab })
			{
				foreach (string label in new[] { "BoostPercent", "BoostPrice", "TimeCircle/Time" })
					Child(boost, label, typeof(SpriteText));
				Child(boost, "BoostActive");
				Child(boost, "IconPosition");
			}
		}

		/// <summary>
		/// A troop to train or give: its picture, its add button and price, its frame, its info buttons,
		/// its lock; the prefab stays hidden.
		/// </summary>
		static void TroopRow(GameObject troop)
		{
			Child(troop, "", typeof(UIListItemContainer), typeof(PackedSprite));
			troop.SetActive(false);
			Child(troop, "BigThumbTroops", typeof(PackedSprite));
			Child(troop, "ButtonAddTroop/Price", typeof(SpriteText));
			Child(troop, "ButtonAddTroop", typeof(UIActionBtn));
			foreach (string button in new[] { "Frame", "InfoButtonContainer/InfoButton", "SpecialInfoButtonContainer/InfoButton", "SpecialInfoButtonContainer/InfoButtonBlack" })
				Child(troop, button, typeof(UIButton));
			Child(troop, "QuestionMark").SetActive(false);
			Child(troop, "Locked", typeof(SpriteText));
			Child(troop, "LockedIcon");
		}

		/// <summary>A button at the path under the object that calls the script's method when tapped.</summary>
		static void Button(GameObject root, string path, MonoBehaviour script, string method)
		{
			UIButton button = Child(root, path, typeof(UIButton)).GetComponent<UIButton>();
			button.scriptWithMethodToInvoke = script;
			button.methodToInvoke = method;
		}

		/// <summary>Sets a field that the scene file sets, a private one too (declared in the component's class or a base).</summary>
		static void Serialized(Component component, string field, object value)
		{
			for (Type t = component.GetType(); t != null; t = t.BaseType)
			{
				System.Reflection.FieldInfo f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
				if (f != null)
				{
					f.SetValue(component, value);
					return;
				}
			}
			throw new MissingFieldException(component.GetType().Name, field);
		}

		/// <summary>Keeps prefabs out of the scene: under an inactive holder of the object, from which the code copies them.</summary>
		static void Templates(GameObject go, params GameObject[] prefabs)
		{
			GameObject templates = Child(go, "Templates");
			templates.SetActive(false);
			foreach (GameObject prefab in prefabs)
				prefab.transform.parent = templates.transform;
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
			Make("Notification", typeof(SpriteText), typeof(NotificationPanel));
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
			Make("Bonus Troops Panel", typeof(BonusTroopChoicePanel));
			Make("CreateNickname", typeof(CreateNicknamePopupBehaviour));
			Make("Chat Lock Info Panel", typeof(ChatLockBehaviour));
			Make("League Panel", typeof(LeaguesPopupBehaviour));
			Make("Leagues List Panel", typeof(LeaguesListPopupBehaviour));
			Make("League Reward Panel", typeof(LeagueRewardPopupPanel));
			Make("League Change Panel", typeof(PackedSprite), typeof(LeagueChangePopupBehaviour));
			Make("Hall Of Fame Panel", typeof(HallOfFamePanelPopupBehaviour));
			Make("Help Panel", typeof(HelpPopupBehaviour));
			Make("Achievements Panel", typeof(AchievementPopupBehaviour));
			Make("AchievementRewardConfirmationPanel", typeof(AchievementRewardConfirmationPopupBehaviour));
			Make("Upgrade Triple Bar", typeof(TripleUpgradeBarBehaviour));
			Make("Update Panel", typeof(UpgradePopupBehaviour));
			Make("Info Panel", typeof(InfoPopupBehaviour));
			Make("Townhall Up Panel", typeof(TownhallUpPopupBehaviour));
			Make("Level Up Panel", typeof(LevelUpPopupBehaviour));
			Make("Pvp Unlock Panel", typeof(PvpUnlockPopupBehaviour));
			Make("Unit Improved Panel", typeof(UnitImprovedBahaviour));
			Make("HonorLevelUp", typeof(HonorLevelUpBehaviour));
			Make("BuyMoreResources", typeof(BuyMoreResourcesPopupBehaviour));
			Make("Training Panel", typeof(TrainingPopupBehaviour));
			Make("Troop Info Panel", typeof(TroopInfoPopupBehaviour));
			Make("Item Craft Panel", typeof(ItemCraftPopupBehaviour));
			Make("Artifact Crafting Panel", typeof(ArtifactCraftingPopupBehaviour));
			Make("ArtifactStoragePanel", typeof(ArtifactStoragePopupBehaviour));
			Make("Artifact Details Panel", typeof(ArtifactDetailsPopupBehaviour));
			Make("ArtifactConfirmationPanel", typeof(ArtifactConfirmationPanelBehaviour));
			Make("Asgard Gate Panel", typeof(HeroHotelPopupBehaviour));
			Make("Skill Unlocked Panel", typeof(NewSkillPopupBehaviour));
			Make("Item Details Panel", typeof(ItemDetailsPopupBehaviour));
			Make("Item Craft Menu Panel", typeof(ItemCraftMenuPopupBehaviour));
			Make("Hero Train Panel", typeof(HeroTrainPopupBehaviour));
			Make("Summon Hero Panel", typeof(SummonHeroPopupBehaviour));
			Make("Hero Info Panel", typeof(HeroInfoPopupBehaviour));
			Make("Hero LevelUp Popup", typeof(HeroLevelUpPopupBehaviour));
			Make("Improve Panel", typeof(ImprovePopupBehaviour));
			Make("Finish Upgrade Panel", typeof(FinishUpgradePopupBehaviour));
			Make("GuildCastleNotRepairedPanel", typeof(GuildCastleIsNotBuiltBehaviour));
			Make("Guild Panel", typeof(GuildPanelPopupBehaviour));
			Make("Create Guild Panel", typeof(CreateGuildPanelPopupBehaviour));
			Make("Guild Country Popup", typeof(GuildCountryPopupBehaviour));
			Make("Guild Join Panel", typeof(GuildJoinPanelPopupBehaviour));
			Make("DonateTroopsPopup", typeof(DonateTroopsPopupBehaviour));
			Make("DonateToGuildPanel", typeof(DonateToGuildPanelBehaviour));
			Make("Guild War Start", typeof(GuildWarsStart));
			Make("Guild War Gem Rewards", typeof(GuildWarsGemRewards));
			Make("Guild Attack Panel", typeof(GuildAttackPanelBehaviour));
			Make("Player Details Panel", typeof(PlayerDetailsPopupBehaviour));
			Make("ConfirmationPanel", typeof(ConfirmationPopupBehaviour));
			Make("CreateMessage", typeof(CreateMessagePopupBehaviour));
			Make("Guild Hall Of Fame Panel", typeof(GuildHallOfFamePanelPopupBehaviour));
			Make("Guild Member Hall Of Fame Panel", typeof(GuildMemberHallOfFamePopupBehaviour));
			Make("Guild Quest Cancel Panel", typeof(GenericPopupBehaviour));
			Make("Guild Quest Finish Panel", typeof(GuildQuestFinishPopupBehavior));
			Make("Guild Quest Map Destroyed Panel", typeof(GuildQuestMapDestroyedPopupBehavior));
			Make("BattleRestricionsPanel", typeof(BattleRestrictionsPanel));
			Make("NewConfirmationPanel", typeof(NewConfirmationPopupBehaviour));
			Make("RearmTrapsDialog", typeof(RearmTrapsDialogBehaviour));
			Make("Shop Details Panel", typeof(ShopDetailPopupBehaviour));
			Make("Shop Menu Panel", typeof(ShopMenuPopupBehaviour));
			Make("Quest Introduction Panel", typeof(QuestIntroPopupBehaviour));
			Make("Quest Finish Panel", typeof(QuestFinishPopupBehaviour));
			Make("QuestInfoCloud", typeof(UIPanel), typeof(QuestInfoCloudBehaviour));
			Make("Sale Offer Panel", typeof(SaleOfferPopupBehaviour));
			Make("Bonus Offer Panel", typeof(BonusOfferPopupBehaviour));
			Make("Offer Panel", typeof(OfferPopupBehaviour));
			Make("Offer Panel Loki", typeof(OfferPopupBehaviour));
			Make("Cross Promo Panel", typeof(CrossPromotionPopup));
			Make("ActivitiesPanel", typeof(TabbedPopupBehaviour));
			Make("UberInfoPanel", typeof(UberInfoPopupBehaviour));
			Make("Save Reminder Panel", typeof(SaveReminderPopupBehaviour));
			Make("Language Panel", typeof(LanguagePopupBehaviour));
			Make("FriendSelectorPopup", typeof(FriendSelectorPopup));
			Make("EditUIManager", typeof(ResizeGuard), typeof(EditUIManager));
			Make("EditMapManager", typeof(EditMapManager));
			Tutorial();
		}

		static void Fight()
		{
			Interface();
			Make("SettingsPanel Container/SettingsPanel", typeof(SettingsPanel));
			// the top panel stands in the top left corner; a visit hides it and the top right corner
			Make("Top Left Container/Top Panel");
			Make("Top Right Container");
			Make("Hero Panel Container");
			Make("Bottom Right Container/ActionsButtonsPanel");
			Make("Countdown", typeof(UIPanel), typeof(SpriteText));
			Make("WhiteSplash");
			Make("Sequence Title");
			Make("Report Battle Panel", typeof(ReportBattlePopupBehaviour));
			Make("ReplayRecording", typeof(ReplayRecording));
			Make("Troops Regained Panel", typeof(RegainTroopsPopupBehaviour));
			Make("Instant Battle Panel", typeof(InstantBattlePopupBehaviour));
			Make("ConfirmationPanel", typeof(ConfirmationPopupBehaviour));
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
		/// The art of the buildings placed on the map's edge: the battle map finds by name the troop
		/// gatherer's boat, the hall of ancestors' building and Loki's son's dragon, and puts it beside the building.
		/// </summary>
		static void EdgeBuildingPrefabs()
		{
			GameObject prefab = Resources.Load("Prefab/" + BuildingPrefabNames()[(int)SOLNOZO.Model.Building.BUILDING_TYPE.ARMY_CAMP_UPGRADE]) as GameObject;
			Child(prefab, "Boat", typeof(PackedSprite));
			Child(Resources.Load("Prefab/" + BuildingPrefabNames()[(int)SOLNOZO.Model.Building.BUILDING_TYPE.ARTIFACT_FACTORY]) as GameObject, "SelectShadow/Building", typeof(PackedSprite));
			Child(Resources.Load("Prefab/" + BuildingPrefabNames()[(int)SOLNOZO.Model.Building.BUILDING_TYPE.TOMB_OF_RESURRECTION]) as GameObject, "SelectShadow/Dragon", typeof(PackedSprite));
		}

		/// <summary>The forge's art: its smith, who works when an improvement is bought.</summary>
		static void ForgePrefab()
		{
			Child(Resources.Load("Prefab/" + BuildingPrefabNames()[(int)SOLNOZO.Model.Building.BUILDING_TYPE.RADAR]) as GameObject, "Forgerer", typeof(PackedSprite));
		}

		/// <summary>A stat's row in the hero and item popups: its icon and its name and value labels.</summary>
		static void StatRow(GameObject row)
		{
			Child(row, "Thumb", typeof(PackedSprite));
			Child(row, "Title Label", typeof(SpriteText));
			Child(row, "Value Label", typeof(SpriteText));
		}

		/// <summary>An info popup's four bars, ProgressBar0..3.</summary>
		static UIProgressBar[] ProgressBars(GameObject popup)
		{
			var bars = new UIProgressBar[4];
			for (int i = 0; i < bars.Length; i++)
				bars[i] = Child(popup, "ProgressBar" + i, typeof(UIProgressBar)).GetComponent<UIProgressBar>();
			return bars;
		}

		/// <summary>
		/// A guild's emblem, the art bundles' "IconHolder": a sprite that a list takes as an item (the
		/// guild creation's emblems), with the sprite "Icon" whose frame is the emblem as its first child,
		/// and the sprite "IconShine", its border that the war's and the season's lists colour.
		/// </summary>
		static void EmblemPrefab()
		{
			GameObject holder = Child(Resources.Load("Prefab/IconHolder") as GameObject, "", typeof(UIListItemContainer), typeof(PackedSprite));
			Child(holder, "Icon", typeof(PackedSprite));
			Child(holder, "IconShine", typeof(PackedSprite));
		}

		/// <summary>The art an item's icon shows until the item's own art is downloaded: a sprite.</summary>
		static void ItemPlaceholder()
		{
			Child(Resources.Load("Prefab/Placeholders/Item") as GameObject, "", typeof(PackedSprite));
		}

		/// <summary>
		/// The art a unit shows until its own is loaded, which here (no bundle holds the units) it keeps:
		/// a sprite with the animations a battle plays (the directions, the death, the victory dance,
		/// the special attack, Alviss' finisher) and the parts of it found by name: the hero's ring and
		/// passive aura, the beer of a passive aura, the tune, the attack sprites.
		/// </summary>
		static void UnitPlaceholder()
		{
			GameObject unit = Resources.Load("Prefab/Placeholders/Unit") as GameObject;
			PackedSprite sprite = Child(unit, "", typeof(PackedSprite)).GetComponent<PackedSprite>();
			sprite.animations = new UVAnimation[(int)SpecialAnimations.ALVISS_FINISHER + 1];
			for (int i = 0; i < sprite.animations.Length; i++)
				sprite.animations[i] = new UVAnimation { index = i, frameCount = 1 };
			foreach (string part in new[] { "Aura/RotatingCircles", "Passive Aura/RotatingCircles", "Beer Particles", "Tune", "Attack Sprites" })
				Child(unit, part);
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
