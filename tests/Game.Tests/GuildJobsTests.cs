using System;
using System.IO;
using System.Linq;
using GamePlayer;
using SOLNOZO.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The guilds' jobs (area G), from the program's start against the game-server stand-in.</summary>
	public class GuildJobsTests : GameRun
	{
		GameServer.Server m_server;

		internal GameServer.Server NewServer()
		{
			return m_server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), UnityEngine.Resources.Root);
		}

		/// <summary>
		/// Enters the village, whose stored copy is then given a guild house of the level (level 1 is
		/// its ruin) before the game logs in again.
		/// </summary>
		Player EnterWithGuildHouse(int level, int goldContainers = 0, GameServer.Record guild = null, int role = 0, Action<Player, GameServer.Record> setup = null)
		{
			Player player = EnterVillage(m_server);
			GameServer.Record account = m_server.Store.Get("accounts", player.id);
			if (guild != null)
			{
				account.Set("gid", guild.Id);
				account.Set("role", role);
			}
			Player stored = Player.FromStringV01(m_server.Village(player.id), false);
			stored.InsertBuilding(new Building(24, level, 0, 27, 27, 0, 0, 0, false));
			// full gold containers at their top level beside the village
			for (int i = 0; i < goldContainers; i++)
				stored.InsertBuilding(new Building(4, 3, 3000, 30 + 3 * (i % 3), 30 + 3 * (i / 3), 0, 0, 0, false));
			setup?.Invoke(stored, account);
			m_server.Store.Save("accounts", account);
			m_server.Store.WriteText("players", player.id, stored.SerializeToStringV01());
			GameManager.RestartGame();
			return WaitForRestartIntoVillage();
		}

		/// <summary>The village's notification button, once the popup has its pages ready: the uber info popup opens.</summary>
		static UberInfoPopupBehaviour OpenUberInfo()
		{
			UberInfoPopupBehaviour uberInfo = ImportantGameObjectHolder.editUIManager.uberInfoPopup;
			Assert.True(Run(() =>
			{
				GameStart.Perform("tap ButtonsLeftPanel/EventsButton");
				return uberInfo.isVisible;
			}, 20), "no uber info popup");
			return uberInfo;
		}

		static T Popup<T>() where T : GenericPopupBehaviour
		{
			return UnityEngine.Object.FindObjectOfType<T>();
		}

		/// <summary>With the guild house in ruins (level 1) the guild button tells the castle is not repaired.</summary>
		[Fact]
		public void GuildButtonWithoutAGuildHouseShowsTheCastleNotRepaired()
		{
			using (NewServer())
			{
				EnterWithGuildHouse(1);
				Assert.True(Run(() => GameManager.Instance.notificationManager.IsScreenEmpty(), 10), "the screen did not clear");
				GameStart.Perform("tap ButtonsRightPanel/GuildButton");
				Assert.True(Popup<GuildCastleIsNotBuiltBehaviour>().isVisible, "no castle popup");
				Assert.False(Popup<GuildPanelPopupBehaviour>().isPanelVisible);
			}
		}

		GameServer.Record StoreGuild(string name)
		{
			GameServer.Record guild = m_server.Store.Create("guilds");
			guild.Set("name", name);
			m_server.Store.Save("guilds", guild);
			return guild;
		}

		/// <summary>
		/// The guilds page's create button opens the guild creation, where a name typed in and
		/// the create button make the guild for 20000 gold (cgd): the player is its master, the
		/// server keeps it and, once the success message is closed, the panel shows its lobby.
		/// </summary>
		[Fact]
		public void CreatedGuildHasThePlayerAsItsMaster()
		{
			using (NewServer())
			{
				Player player = EnterWithGuildHouse(2, 7);
				int gold = player.GetGold();
				GuildsPage page = OpenGuildPanel().PageGuilds.GetComponent<GuildsPage>();
				Assert.True(Run(() => page.selectableList.gameObject.activeSelf, 10), "no guilds list");
				GameStart.Perform("tap PageGuilds/CreateGuildButton");
				Assert.True(Popup<CreateGuildPanelPopupBehaviour>().isVisible, "no guild creation");
				GameStart.Perform("tap GuildNameInputField");
				GameStart.Perform("Vikings");
				Assert.True(Run(() => Popup<CreateGuildPanelPopupBehaviour>().CreateGuildButton.controlIsEnabled, 5), "the name did not enable the create button");
				GameStart.Perform("tap Create Guild Panel/CreateGuildButton");
				Assert.True(Run(() => player.gid > 0, 10), "no guild made");
				GameServer.Record guild = m_server.Store.Get("guilds", player.gid);
				Assert.Equal("Vikings", guild.Get("name"));
				GameServer.Record account = m_server.Store.Get("accounts", player.id);
				Assert.Equal(guild.Id, account.GetInt("gid"));
				Assert.Equal(1, account.GetInt("role"));
				Assert.Equal(1, player.guildRole);
				Assert.Equal(gold - 20000, player.GetGold());
				GameStart.Perform("tap OkButton");
				GuildPanelPopupBehaviour panel = Popup<GuildPanelPopupBehaviour>();
				Assert.True(Run(() => panel.isPanelVisible && panel.activePage == GuildPanelPopupBehaviour.Page.Lobby && panel.selectableList.gameObject.activeSelf, 10), "no lobby");
				Assert.Equal("Vikings", panel.PageLobby.transform.FindChild("GuildNameBackground/GuildNameLabel").GetComponent<SpriteText>().Text);
				Assert.Equal(new[] { player.pseudo }, LobbyMembers(panel));
			}
		}

		/// <summary>
		/// A name typed into the guild creation after it was closed and opened again is the
		/// only text of the field (the keyboard went with the closed panel, so the tap on the field
		/// clears its placeholder again).
		/// </summary>
		[Fact]
		public void ReopenedGuildCreationTakesOnlyTheNewName()
		{
			using (NewServer())
			{
				EnterWithGuildHouse(2, 7);
				GuildsPage page = OpenGuildPanel().PageGuilds.GetComponent<GuildsPage>();
				Assert.True(Run(() => page.selectableList.gameObject.activeSelf, 10), "no guilds list");
				UITextField field = Popup<CreateGuildPanelPopupBehaviour>().GuildNameInputField;
				GameStart.Perform("tap PageGuilds/CreateGuildButton");
				GameStart.Perform("tap GuildNameInputField");
				GameStart.Perform("Ab");
				Assert.True(Run(() => field.Text == "Ab", 5), "the name was not typed: " + field.Text + " focus " + UIManager.instance.FocusObject + " shown " + UIManager.IsShown(field.gameObject));
				GameStart.Perform("tap Create Guild Panel/CloseButton");
				Run(() => false, 1);
				GameStart.Perform("tap PageGuilds/CreateGuildButton");
				GameStart.Perform("tap GuildNameInputField");
				GameStart.Perform("Vikings");
				Assert.True(Run(() => field.Text == "Vikings", 5), "the field holds " + field.Text);
			}
		}

		/// <summary>
		/// A listed guild's details show its members; the join button there joins the public
		/// guild (jg): the server keeps the player as a member and, once the message is closed, the
		/// panel shows the guild's lobby with both members.
		/// </summary>
		[Fact]
		public void JoiningAListedGuildShowsItsLobby()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				Player player = EnterWithGuildHouse(2);
				StoreMembers(guild, 1);
				GuildJoinPanelPopupBehaviour join = ShowListedGuild(1);
				Assert.False(join.JoinGuildButton.IsHidden());
				GameStart.Perform("tap JoinGuildButton");
				Assert.True(Run(() => m_server.Store.Get("accounts", player.id).GetInt("gid") == guild.Id, 10), "not joined on the server");
				Assert.Equal(0, m_server.Store.Get("accounts", player.id).GetInt("role"));
				Assert.True(Run(() => Popup<MessagePopupBehaviour>().isVisible, 5), "no message");
				GameStart.Perform("tap OkButton");
				Assert.Equal(guild.Id, player.gid);
				GuildPanelPopupBehaviour panel = Popup<GuildPanelPopupBehaviour>();
				Assert.True(Run(() => panel.activePage == GuildPanelPopupBehaviour.Page.Lobby && LobbyMembers(panel).Length == 2, 10), "no lobby");
			}
		}

		/// <summary>
		/// A member's guild button opens the guild's lobby; its leave button asks to confirm,
		/// and yes leaves the guild (lg): the server and the game have the player in no guild, and
		/// the game says so.
		/// </summary>
		[Fact]
		public void LeavingTheGuildFromItsLobby()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				StoreMembers(guild, 1);
				Player player = EnterWithGuildHouse(2, 0, guild, 0);
				Assert.Equal(guild.Id, player.gid);
				GuildPanelPopupBehaviour panel = OpenGuildPanel();
				Assert.True(Run(() => panel.activePage == GuildPanelPopupBehaviour.Page.Lobby && LobbyMembers(panel).Length == 2, 10), "no lobby");
				GameStart.Perform("tap leaveGuild");
				ConfirmationPopupBehaviour confirm = Popup<ConfirmationPopupBehaviour>();
				Assert.True(confirm.isVisible, "no confirmation");
				GameStart.Perform("tap ConfirmationPanel/OKButton");
				Assert.True(Run(() => player.gid == 0, 10), "the guild was not left");
				Assert.Equal(0, m_server.Store.Get("accounts", player.id).GetInt("gid"));
				Assert.Equal("{guild_left_guild}", Popup<MessagePopupBehaviour>().bodyText.Text);
			}
		}

		/// <summary>
		/// The master's lobby shows a player asking to join with accept and deny buttons;
		/// accept (ag) makes the player a member on the server, and the lobby comes back without
		/// the buttons.
		/// </summary>
		[Fact]
		public void MasterAcceptsAPlayerAskingToJoin()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				GameServer.Record asking = m_server.Store.Create("accounts");
				asking.Set("gid", guild.Id);
				asking.Set("role", -1);
				m_server.Store.Save("accounts", asking);
				EnterWithGuildHouse(2, 0, guild, 1);
				GuildPanelPopupBehaviour panel = OpenGuildPanel();
				Assert.True(Run(() => LobbyMembers(panel).Length == 2, 10), "no lobby");
				Assert.True(AcceptButtonShown(panel), "no accept button");
				GameStart.Perform("tap ListItemPrefab(Clone)/AcceptButton");
				Assert.True(Run(() => m_server.Store.Get("accounts", asking.Id).GetInt("role") == 0, 10), "not accepted on the server");
				Assert.True(Run(() => !AcceptButtonShown(panel) && LobbyMembers(panel).Length == 2, 10), "the lobby still asks");
			}
		}

		/// <summary>
		/// The master opens a member's details from the lobby; its promote button makes the member
		/// an officer (spp), and its kick button, once confirmed, puts the officer out of the guild (lg).
		/// </summary>
		[Fact]
		public void MasterPromotesAMemberAndKicksTheOfficer()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				Player player = EnterWithGuildHouse(2, 0, guild, 1);
				GameServer.Record mate = StoreMate(guild, player, "Sigrid");
				GuildPanelPopupBehaviour panel = OpenGuildPanel();
				Assert.True(Run(() => LobbyMembers(panel).FirstOrDefault() == "Sigrid", 10), "no lobby");
				PlayerDetailsPopupBehaviour details = ShowFirstMembersDetails();
				GameStart.Perform("tap Player Details Panel/ButtonPromote");
				Assert.True(Run(() => m_server.Store.Get("accounts", mate.Id).GetInt("role") == 2, 10), "not promoted on the server");
				Assert.True(Run(() => panel.isPanelVisible && LobbyMembers(panel).Length == 2, 10), "no lobby after the promotion");
				Assert.True(Run(() => panel.OfficerCount.Text.StartsWith("2/"), 10), "the lobby does not count the new officer");
				ShowFirstMembersDetails();
				Assert.Equal("{Player_Details_Popup_Leave_Btn_Kick}", details.ButtonLeaveLabel.Text);
				GameStart.Perform("tap Player Details Panel/ButtonLeave");
				Assert.True(Popup<ConfirmationPopupBehaviour>().isVisible, "no confirmation");
				GameStart.Perform("tap ConfirmationPanel/OKButton");
				Assert.True(Run(() => m_server.Store.Get("accounts", mate.Id).GetInt("gid") == 0, 10), "not kicked on the server");
				Assert.Equal(1, m_server.Store.Get("accounts", player.id).GetInt("role"));
			}
		}

		/// <summary>Enters the village as the master of a guild whose officer (Sigrid) the lobby shows.</summary>
		GameServer.Record EnterAsMasterWithAnOfficer(out Player player)
		{
			GameServer.Record guild = StoreGuild("Northmen");
			player = EnterWithGuildHouse(2, 0, guild, 1);
			GameServer.Record mate = StoreMate(guild, player, "Sigrid", 2);
			GuildPanelPopupBehaviour panel = OpenGuildPanel();
			Assert.True(Run(() => LobbyMembers(panel).FirstOrDefault() == "Sigrid", 10), "no lobby");
			return mate;
		}

		/// <summary>
		/// The master's give lead button in an officer's details hands the guild over (spp): the
		/// server has the officer as master and the old master as an officer, as the game has.
		/// </summary>
		[Fact]
		public void MasterGivesTheLeadToAnOfficer()
		{
			using (NewServer())
			{
				GameServer.Record mate = EnterAsMasterWithAnOfficer(out Player player);
				Assert.True(ShowFirstMembersDetails().ButtonGiveLead.gameObject.activeSelf, "no give lead button");
				GameStart.Perform("tap Player Details Panel/ButtonGiveLead");
				Assert.True(Run(() => GameManager.GetPlayerData().guildRole == 2, 10), "the lead was not given");
				Assert.Equal(1, m_server.Store.Get("accounts", mate.Id).GetInt("role"));
				Assert.Equal(2, m_server.Store.Get("accounts", player.id).GetInt("role"));
			}
		}

		/// <summary>
		/// A master with an officer leaves from the lobby (gmlg): the officer is the guild's master on
		/// the server and the player is in no guild.
		/// </summary>
		[Fact]
		public void MasterLeavesTheGuildToItsOfficer()
		{
			using (NewServer())
			{
				GameServer.Record mate = EnterAsMasterWithAnOfficer(out Player player);
				GameStart.Perform("tap leaveGuild");
				GameStart.Perform("tap ConfirmationPanel/OKButton");
				Assert.True(Run(() => player.gid == 0, 10), "the guild was not left");
				Assert.Equal(1, m_server.Store.Get("accounts", mate.Id).GetInt("role"));
				Assert.Equal(0, m_server.Store.Get("accounts", player.id).GetInt("gid"));
			}
		}

		/// <summary>
		/// In the automated wars the master's settings button in the lobby opens the guild's
		/// settings, whose war switch and update button sign the guild up for the wars (ugd): the
		/// server keeps it ready, and the war page tells the guild is ready for war.
		/// </summary>
		[Fact]
		public void MasterSignsTheGuildUpForTheWarsInItsSettings()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				StoreMembers(guild, 4, false);
				EnterWithGuildHouse(2, 0, guild, 1);
				GuildPanelPopupBehaviour panel = OpenGuildPanel();
				Assert.True(Run(() => LobbyMembers(panel).Length == 5, 10), "no lobby");
				GameStart.Perform("tap PageLobby/SettingsButton");
				Assert.True(Popup<CreateGuildPanelPopupBehaviour>().isVisible, "no settings");
				GameStart.Perform("tap Create Guild Panel/WarParticipationButton");
				GameStart.Perform("tap Create Guild Panel/CreateGuildButton");
				Assert.True(Run(() => m_server.Store.Get("guilds", guild.Id).GetInt("ready") == 1, 10), "not ready on the server");
				Assert.True(Run(() => Popup<MessagePopupBehaviour>().isVisible, 5), "no message");
				GameStart.Perform("tap OkButton");
				// the lobby reloads the guild, which the war page shows
				Assert.True(Run(() => panel.isPanelVisible && !panel.loadingMessage.activeSelf
					&& Serialized<SOLNOZO.Model.Guild>(panel, "guild").readyForWarStatus >= 1, 10), "no lobby after the update");
				GameStart.Perform("tap Guild Panel/WarsButton");
				InfoVariantAutomatedWars info = null;
				Assert.True(Run(() => (info = UnityEngine.Object.FindObjectOfType<InfoVariantAutomatedWars>()) != null
					&& Serialized<SpriteText>(info, "m_msgText").Text == "{guild_war_page_ready_for_war_notice}", 10), "the war page does not tell the guild is ready");
			}
		}

		/// <summary>
		/// The guild's settings choose its country in the Guild Country Popup, which lists the
		/// countries; its OK button shows the country chosen on the settings, whose button keeps it on
		/// the server (ugd).
		/// </summary>
		[Fact]
		public void MasterChoosesTheGuildsCountryInItsSettings()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				EnterWithGuildHouse(2, 0, guild, 1);
				GuildPanelPopupBehaviour panel = OpenGuildPanel();
				Assert.True(Run(() => LobbyMembers(panel).Length == 1, 10), "no lobby");
				GameStart.Perform("tap PageLobby/SettingsButton");
				CreateGuildPanelPopupBehaviour settings = Popup<CreateGuildPanelPopupBehaviour>();
				GameStart.Perform("tap ChooseCountryButton");
				Assert.True(Run(() => !Serialized<GameObject>(Popup<GuildCountryPopupBehaviour>(), "m_loadingLabel").activeSelf, 10), "no countries listed");
				// the chosen country's row (the first) takes no tap, so the second that does is the third row
				GameStart.Perform("tap m_listPrefab(Clone)/m_button 2");
				GameStart.Perform("tap m_okButton");
				Assert.True(Run(() => settings.isVisible, 5), "the settings did not come back");
				Assert.Equal(WorldStats.GetInstance().GetCountryName(2), settings.CountryLabel.Text);
				GameStart.Perform("tap Create Guild Panel/CreateGuildButton");
				Assert.True(Run(() => m_server.Store.Get("guilds", guild.Id).GetInt("country") == 3, 10), "the country was not kept");
			}
		}

		/// <summary>The details of the lobby's first member, with its guild's buttons.</summary>
		static PlayerDetailsPopupBehaviour ShowFirstMembersDetails()
		{
			GameStart.Perform("tap ListItemPrefab(Clone)/Details");
			PlayerDetailsPopupBehaviour details = Popup<PlayerDetailsPopupBehaviour>();
			Assert.True(Run(() => details.isVisible && details.ButtonLeave.gameObject.activeSelf, 10), "no member's details");
			return details;
		}

		/// <summary>Another stored player of the guild, a copy of the player's village with more crowns, so first in the lobby.</summary>
		GameServer.Record StoreMate(GameServer.Record guild, Player player, string name, int role = 0)
		{
			GameServer.Record mate = m_server.Store.Create("accounts");
			mate.Set("gid", guild.Id);
			mate.Set("role", role);
			m_server.Store.Save("accounts", mate);
			Player village = Player.FromStringV01(m_server.Village(player.id), false);
			village.id = mate.Id;
			village.pseudo = name;
			village.AddCrowns(100);
			m_server.Store.WriteText("players", mate.Id, village.SerializeToStringV01());
			return mate;
		}

		/// <summary>
		/// The vault page lists the guild's donation kinds; the first (the guild's size, in gold)
		/// opens the donation, whose donate button gives 1000 gold (dong): the guild keeps it on the
		/// server, the player's gold drops, and the vault says when the next donation may come.
		/// </summary>
		[Fact]
		public void GoldGivenToTheGuildsSize()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				Player player = EnterWithGuildHouse(2, 1, guild, 0);
				int gold = player.GetGold();
				GuildPanelPopupBehaviour panel = OpenGuildPanel();
				Assert.True(Run(() => LobbyMembers(panel).Length == 1, 10), "no lobby");
				GameStart.Perform("tap Guild Panel/VaultButton");
				Assert.True(Run(() => GameObject.Find("m_contributionItemPrefab(Clone)/m_button") != null, 10), "no donation kinds");
				GameStart.Perform("tap m_contributionItemPrefab(Clone)/m_button");
				DonateToGuildPanelBehaviour donate = Popup<DonateToGuildPanelBehaviour>();
				Assert.True(donate.isVisible, "no donation");
				Assert.Equal("1000", donate.donationValueLabel.Text);
				GameStart.Perform("tap DonateToGuildPanel/donateButton");
				Assert.True(Run(() => m_server.Store.Get("guilds", guild.Id).GetLong("don.0") == 1000, 10), "the gold was not given");
				Assert.Equal(gold - 1000, player.GetGold());
				Assert.True(Run(() => panel.activePage == GuildPanelPopupBehaviour.Page.Vault && GameObject.Find("m_contributionItemPrefab(Clone)/m_timerLabel") != null, 10), "the vault does not wait for the next donation");
			}
		}

		/// <summary>
		/// In the old wars' group, the master's war page lists three guilds ready for war (gtw),
		/// each frame filled with its emblem; the second's fight button asks to confirm, and
		/// confirming starts the war against it (cgw).
		/// </summary>
		[Fact]
		public void MasterStartsAWarAgainstAChosenGuild()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				StoreMembers(guild, 4, false);
				GameServer.Record[] ready = System.Linq.Enumerable.Range(0, 3).Select(i => StoreGuild("Southmen" + i)).ToArray();
				foreach (GameServer.Record other in ready)
				{
					other.Set("ready", 1);
					m_server.Store.Save("guilds", other);
				}
				EnterWithGuildHouse(2, 0, guild, 1, (village, account) => account.Set("abGroup", (int)AbTest.Group.OldWars));
				GuildPanelPopupBehaviour panel = OpenGuildPanel();
				Assert.True(Run(() => LobbyMembers(panel).Length == 5, 10), "no lobby");
				GameStart.Perform("tap Guild Panel/WarsButton");
				VariantItem second = null;
				Assert.True(Run(() => (second = GameObject.Find("Opponent1")?.GetComponent<VariantItem>()) != null
					&& Serialized<SpriteText>(second, "m_GuildNameLabel").Text.StartsWith("Southmen"), 10), "no opponents to choose");
				string name = Serialized<SpriteText>(second, "m_GuildNameLabel").Text;
				GameStart.Perform("tap m_ButtonFight 2");
				Assert.True(Popup<GuildWarsStart>().isVisible, "no war start");
				GameStart.Perform("tap Guild War Start/ConfirmButton");
				Assert.True(Run(() => m_server.Store.Get("guilds", guild.Id).GetInt("war") > 0, 10), "no war started");
				GameServer.Record war = m_server.Store.Get("wars", m_server.Store.Get("guilds", guild.Id).GetInt("war"));
				Assert.Equal(name, m_server.Store.Get("guilds", war.GetInt("receiver")).Get("name"));
			}
		}

		/// <summary>A gift of the server (sender 0) waiting for the player.</summary>
		void StoreGift(int recipient, Gift.GiftType type, string content)
		{
			m_server.Store.AppendLine("gifts", recipient, m_server.Store.NextId("gifts") + "|0|" + recipient + "|" + (int)type + "|" + content + "|");
		}

		/// <summary>A war of the two guilds, started now, for 48 hours.</summary>
		GameServer.Record StoreWar(GameServer.Record guild, GameServer.Record enemy)
		{
			GameServer.Record war = m_server.Store.Create("wars");
			war.Set("attacker", guild.Id);
			war.Set("receiver", enemy.Id);
			war.Set("start", DateTime.UtcNow.Ticks);
			war.Set("end", DateTime.UtcNow.AddHours(48).Ticks);
			m_server.Store.Save("wars", war);
			foreach (GameServer.Record side in new[] { guild, enemy })
			{
				side.Set("war", war.Id);
				m_server.Store.Save("guilds", side);
			}
			return war;
		}

		/// <summary>
		/// During a war the war page shows both guilds (ggw); its attack button takes the player
		/// to a battle of the war.
		/// </summary>
		[Fact]
		public void AttackDuringAWarLeadsToItsBattle()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				GameServer.Record enemy = StoreGuild("Southmen");
				GameServer.Record war = StoreWar(guild, enemy);
				Player player = EnterWithGuildHouse(2, 0, guild, 1);
				StoreMate(enemy, player, "Sigrid");
				Assert.True(player.IsAtWar(GameManager.GetTimeNowInMiliseconds()), "the war's end is not ahead");
				GuildPanelPopupBehaviour panel = OpenGuildPanel();
				Assert.True(Run(() => LobbyMembers(panel).Length == 1, 10), "no lobby");
				GameStart.Perform("tap Guild Panel/WarsButton");
				TicketsVariant tickets = null;
				Assert.True(Run(() => (tickets = UnityEngine.Object.FindObjectOfType<TicketsVariant>()) != null && Serialized<SpriteText>(tickets, "m_oponentGuildName").Text == "Southmen", 10), "no war shown");
				GameStart.Perform("tap AttackButton");
				Assert.True(Run(() => Application.loadedLevel == GameManager.FIGHT_SCENE && ImportantGameObjectHolder.attackMapManager != null, 30), "no battle");
				Assert.Equal(war.Id, GameManager.Instance.GuildWarData.warId);
			}
		}

		/// <summary>
		/// During a war the war page's details button shows the war's details, its members with
		/// their war points as the server counts them (gwmp), once the guilds' emblem art has come; its
		/// participation button the guild's part in the wars.
		/// </summary>
		[Fact]
		public void WarPagesDetailsAndParticipationButtonsOpenTheirPages()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				GameServer.Record war = StoreWar(guild, StoreGuild("Southmen"));
				EnterWithGuildHouse(2, 0, guild, 1, (stored, account) =>
				{
					war.Set("att." + account.Id, 7);
					m_server.Store.Save("wars", war);
				});
				GuildPanelPopupBehaviour panel = OpenGuildPanel();
				Assert.True(Run(() => LobbyMembers(panel).Length == 1, 10), "no lobby");
				GameStart.Perform("tap Guild Panel/WarsButton");
				Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<TicketsVariant>() != null, 10), "no war shown");
				GameStart.Perform("tap m_detailsButton");
				Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<DetailsVariant>()?.selectableList.GetItem(0)?.gameObject.transform.Find("WarPoints").GetComponent<SpriteText>().Text == "7", 10), "no member's war points");
				GameStart.Perform("tap Guild Panel/LobbyButton");
				GameStart.Perform("tap Guild Panel/WarsButton");
				Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<TicketsVariant>() != null, 10), "no war shown again");
				GameStart.Perform("tap m_participationButton");
				Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<ParticipationVariant>() != null, 10), "no participation");
			}
		}

		/// <summary>
		/// Enters as the master of Northmen (old wars group, the given missions won) at war with
		/// Southmen, whose member Sigrid is returned.
		/// </summary>
		GameServer.Record EnterAtOldWarWithSigrid(int missionsWon)
		{
			GameServer.Record guild = StoreGuild("Northmen");
			GameServer.Record enemy = StoreGuild("Southmen");
			StoreWar(guild, enemy);
			Player player = EnterWithGuildHouse(2, 0, guild, 1, (village, account) =>
			{
				account.Set("abGroup", (int)AbTest.Group.OldWars);
				BattleJobsTests.StoreMissionsWon(m_server, village.id, missionsWon);
			});
			return StoreMate(enemy, player, "Sigrid");
		}

		/// <summary>
		/// In the old wars, the war page's guild fight button opens the Guild Attack Panel, which
		/// lists the enemy guild's members (ggmwd); a member's attack button takes the player to a war
		/// battle against that member (gwbd).
		/// </summary>
		[Fact]
		public void GuildFightAttacksAChosenEnemyMember()
		{
			using (NewServer())
			{
				GameServer.Record sigrid = EnterAtOldWarWithSigrid(0);
				GuildPanelPopupBehaviour panel = OpenGuildPanel();
				Assert.True(Run(() => LobbyMembers(panel).Length == 1, 10), "no lobby");
				GameStart.Perform("tap Guild Panel/WarsButton");
				Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<TicketsVariant>() != null && Serialized<UIButton>(UnityEngine.Object.FindObjectOfType<TicketsVariant>(), "m_guildFightButton").controlIsEnabled, 10), "no guild fight");
				GameStart.Perform("tap m_guildFightButton");
				Assert.True(Run(() => GameObject.Find("m_listItemPrefab(Clone)/m_attackButton") != null, 10), "no enemy members listed");
				GameStart.Perform("tap m_listItemPrefab(Clone)/m_attackButton");
				Assert.True(Run(() => Application.loadedLevel == GameManager.FIGHT_SCENE && ImportantGameObjectHolder.attackMapManager != null, 30), "no battle");
				Assert.Equal(sigrid.Id, GameManager.GetBattleContext().Defender.id);
				Assert.True(GameManager.GetBattleContext().isGuildWarBattle, "not a war battle");
			}
		}

		/// <summary>
		/// At war, the attack panel of a player past the first missions shows the war page; its
		/// guild fight button lists the enemy guild's members, and its fight button starts a battle in the war.
		/// </summary>
		[Fact]
		public void AttackPanelsWarPageLeadsToTheGuildFightAndAWarBattle()
		{
			using (NewServer())
			{
				EnterAtOldWarWithSigrid(2);
				AttackPanelPopupBehaviour attackPanel = GameObject.Find("Attack Panel").GetComponent<AttackPanelPopupBehaviour>();
				GameStart.Perform("tap ButtonsRightPanel/AttackButton");
				// the fight button shows once the war is read (ggw)
				Assert.True(Run(() => attackPanel.isVisible && GameObject.Find("WarPage/m_pvpButton") != null, 10), "no war page");
				GameStart.Perform("tap WarPage/m_guildFightButton");
				Assert.True(Run(() => GameObject.Find("m_listItemPrefab(Clone)/m_attackButton") != null, 10), "no enemy members listed");
				GameStart.Perform("tap Guild Attack Panel/CloseButton");
				GameStart.Perform("tap Guild Panel/CloseButton");
				GameStart.Perform("tap ButtonsRightPanel/AttackButton");
				Assert.True(Run(() => attackPanel.isVisible && GameObject.Find("WarPage/m_pvpButton") != null, 10), "no war page's fight button");
				GameStart.Perform("tap WarPage/m_pvpButton");
				Assert.True(Run(() => Application.loadedLevel == GameManager.FIGHT_SCENE && ImportantGameObjectHolder.attackMapManager != null, 30), "no battle");
			}
		}

		/// <summary>
		/// The master's quest page, with no quest going, browses the guild's quests (ggql); a
		/// quest's start button opens its difficulty, whose start button starts it (sgq): the server
		/// keeps the guild's quest.
		/// </summary>
		[Fact]
		public void MasterStartsAGuildQuest()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				Player player = EnterWithGuildHouse(2, 0, guild, 1);
				StoreMate(StoreGuild("Southmen"), player, "Sigrid");
				TapOnTheQuestPage("m_browseQuestsButton");
				Assert.True(Run(() => GameObject.Find("m_questListItemPrefab(Clone)/m_startButton") != null, 10), "no quests to choose");
				Assert.Null(GameObject.Find("m_difficultyPanel/m_previewButton"));
				GameStart.Perform("tap m_questListItemPrefab(Clone)/m_startButton");
				Assert.True(GameObject.Find("m_chooseQuest/m_difficultyPanel") != null, "no difficulty");
				GameStart.Perform("tap m_difficultyPanel/m_startButton");
				Assert.True(Run(() => m_server.Store.Get("guilds", guild.Id).GetInt("questRun") > 0, 10), "no quest started");
				Assert.Equal(1, m_server.Store.Get("guildquests", m_server.Store.Get("guilds", guild.Id).GetInt("questRun")).GetInt("quest"));
				Assert.True(Run(() => GameObject.Find("m_activeQuest") != null, 10), "the quest page does not show the quest");
				Assert.True(Run(() => Serialized<GuildQuestProgress>(UnityEngine.Object.FindObjectOfType<ActiveQuestVariant>(), "m_questProgress") != null, 10), "the quest page still says there is no quest");
			}
		}

		/// <summary>The guild's quest of that id going, started now.</summary>
		GameServer.Record StoreRun(GameServer.Record guild, int quest)
		{
			GameServer.Record run = m_server.Store.Create("guildquests");
			run.Set("guild", guild.Id);
			run.Set("quest", quest);
			run.Set("start", DateTime.UtcNow.Ticks);
			m_server.Store.Save("guildquests", run);
			guild.Set("questRun", run.Id);
			m_server.Store.Save("guilds", guild);
			return run;
		}

		/// <summary>
		/// The master's retreat from the guild's quest (its row among the other quests) ends it
		/// on the server (cgq); the quest page, opened again, tells the quest is canceled (gcgqp),
		/// with none of the island's details that were shown while it was selected.
		/// </summary>
		[Fact]
		public void MasterCancelsTheGuildsQuest()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				GameServer.Record run = StoreRun(guild, 1);
				EnterWithGuildHouse(2, 0, guild, 1);
				OpenQuestPage();
				TapIsland(1);
				ActiveQuestVariant variant = UnityEngine.Object.FindObjectOfType<ActiveQuestVariant>();
				GameObject[] details = new[] { "m_damageLabel", "m_bonusLabel", "m_visitButton", "m_attackButton" }.Select(f => Serialized<Component>(variant, f).gameObject)
					.Concat(Serialized<GameObject[]>(variant, "m_unlockedDirecions")).ToArray();
				Assert.True(Run(() => Serialized<SpriteText>(variant, "m_damageLabel").Text == "0%" && details[1].activeInHierarchy, 5), "no island details");
				GameStart.Perform("tap m_activeQuest/m_otherQuestsButton");
				Assert.True(Run(() => GameObject.Find("m_questListItemPrefab(Clone)/m_startButton") != null, 10), "no quests");
				GameStart.Perform("tap m_questListItemPrefab(Clone)/m_startButton 1");
				GameStart.Perform("tap ConfirmationPanel/OKButton");
				Assert.True(Run(() => m_server.Store.Get("guildquests", run.Id).GetInt("state") == (int)GuildQuestProgress.State.Canceled, 10), "not canceled");
				GameStart.Perform("tap Guild Panel/LobbyButton");
				GameStart.Perform("tap Guild Panel/QuestButton");
				Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<ActiveQuestVariant>() is ActiveQuestVariant quest
					&& Serialized<SpriteText>(quest, "m_inactiveQuestLabel").Text == "{guild_page_quest_Canceled_quest}", 10), "the quest page does not tell the quest is canceled");
				Assert.DoesNotContain(details, d => d.activeInHierarchy);
			}
		}

		/// <summary>
		/// The quest page's chronicles button lists the guild's finished quests (ggqcl), none and no
		/// map button while the quest goes on; once it has ended, it shows the first one's difficulty and its map.
		/// </summary>
		[Fact]
		public void ChroniclesListTheGuildsFinishedQuest()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				GameServer.Record run = StoreRun(guild, 1);
				EnterWithGuildHouse(2, 0, guild, 0);
				// with no finished quest none is listed, and no map offered
				TapOnTheQuestPage("m_chroniclesButton");
				Assert.True(Run(() => GameObject.Find("m_chroniclesQuest/m_noChronicles") != null, 10), "no empty chronicles");
				Assert.Empty(UIManager.ShownWidgets("m_mapButton"));
				guild.Set("questRun", 0);
				m_server.Store.Save("guilds", guild);
				// two attacks on the first island
				foreach (string name in new[] { "Ragnar", "Sigrid" })
					m_server.Store.AppendLine("guildquestattacks", run.Id, "1|1|" + GameServer.Server.Now() + "|42|" + name);
				run.Set("difficulty", 1);
				run.Set("state", (int)GuildQuestProgress.State.Finished);
				run.Set("start", DateTime.UtcNow.AddDays(-2).Ticks);
				run.Set("end", DateTime.UtcNow.AddDays(-1).Ticks);
				m_server.Store.Save("guildquests", run);
				GameStart.Perform("tap m_returnButton");
				GameStart.Perform("tap m_activeQuest/m_chroniclesButton");
				Assert.True(Run(() => GameObject.Find("m_questChronicleItemPrefab(Clone)/m_name") != null, 10), "no chronicles");
				Assert.Equal("The Northern Strongholds", GameObject.Find("m_questChronicleItemPrefab(Clone)/m_name").GetComponent<SpriteText>().Text);
				Assert.Equal("2", GameObject.Find("m_chroniclesQuest/m_infos/m_difficulty").GetComponent<SpriteText>().Text);
				// its map button shows the finished quest's map
				GameStart.Perform("tap m_mapButton");
				Assert.True(Run(() => GameObject.Find("m_activeQuest/m_mapBehaviour") != null, 10), "no map of the chronicle");
				// an island's attacks: the first island lists its two, each with its attacker and share; another none
				Assert.True(Run(() => UIManager.ShownWidgets("m_islandPrefab(Clone)/m_button").Count > 1, 10), "no islands");
				int Place(Func<int, bool> node) => UIManager.ShownWidgets("m_islandPrefab(Clone)/m_button").FindIndex(b => node((int)b.GetComponent<UIButton>().Data)) + 1;
				GuildQuestAttackItems[] Attacks() => UnityEngine.Object.FindObjectsOfType<GuildQuestAttackItems>().Where(r => UIManager.IsShown(r.gameObject)).ToArray();
				GameStart.Perform("tap m_islandPrefab(Clone)/m_button " + Place(n => n == 1));
				Assert.True(Run(() => Attacks().Length == 2, 10), "no attacks listed");
				Assert.Equal(new[] { "Ragnar", "Sigrid" }, Attacks().Select(r => Serialized<SpriteText>(r, "m_name").Text).OrderBy(n => n));
				Assert.All(Attacks(), r => Assert.Equal("42%", Serialized<SpriteText>(r, "m_percentage").Text));
				GameStart.Perform("tap m_islandPrefab(Clone)/m_button " + Place(n => n != 1));
				Assert.Empty(Attacks());
				// back from the map, the quest page lists no attack of the chronicle's
				GameStart.Perform("tap m_islandPrefab(Clone)/m_button " + Place(n => n == 1));
				Assert.True(Run(() => Attacks().Length == 2, 10), "no attacks listed again");
				GameStart.Perform("tap m_activeQuest/m_otherQuestsButton");
				GameStart.Perform("tap m_returnButton");
				Assert.Empty(Attacks());
				Assert.Empty(UIManager.ShownWidgets("m_attacksList"));
			}
		}

		/// <summary>
		/// A member's quest page shows the guild's quest going on its map (gcgqp, ggqd, ggqmll);
		/// an island next to the entry, once tapped, offers its attack, which loads the island's
		/// village (ggqm) for a battle. The page was left on the guild's previous quest with an island
		/// selected that this one has not.
		/// </summary>
		[Fact]
		public void IslandOfTheGuildsQuestIsAttacked()
		{
			using (NewServer())
			{
				AttackTheGuildQuestsFirstIsland(2, 1);
				// its island bars the warriors: the restrictions panel's attack button goes on to the battle
				Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<BattleRestrictionsPanel>().isVisible, 5), "no restrictions panel");
				GameStart.Perform("tap BattleRestricionsPanel/m_attackButton");
				Assert.True(Run(() => Application.loadedLevel == GameManager.FIGHT_SCENE && ImportantGameObjectHolder.attackMapManager != null, 30), "no battle");
				Assert.Equal("The Frozen Pass", GameManager.GetBattleContext().Defender.pseudo);
			}
		}

		/// <summary>
		/// A quest fight's end (fgqm) gives the island the share of its village's buildings that
		/// the battle destroyed, walls left out, and keeps their ids; the rest of the saved village
		/// (its achievements) is no building.
		/// </summary>
		[Fact]
		public void QuestFightGivesTheShareOfTheBuildingsDestroyed()
		{
			using (NewServer())
			{
				AttackTheGuildQuestsFirstIsland(1);
				Assert.True(Run(() => Application.loadedLevel == GameManager.FIGHT_SCENE && ImportantGameObjectHolder.attackMapManager != null, 30), "no battle");
				Player defender = GameManager.GetBattleContext().Defender;
				Building[] buildings = defender.map.Cast<Building>().Where(b => b != null && b.GetType() > 0 && b.GetType() != 9).ToArray();
				Building cannon = buildings.First(b => b.GetType() == 10);
				cannon.MakeBuildingDestroyed();
				// the scouting's time (30 seconds from the map's start, on the clock) runs out, and the fight is ended with no troop released
				Assert.True(Run(() => GameManager.GetBattleContext().BattleStarted, 60), "the fight did not start");
				GameStart.Perform("tap FinishBattleButton");
				Assert.True(Run(() => GameObject.Find("LeaveBattleButton")?.activeInHierarchy == true, 30), "no battle summary");
				GameStart.Perform("tap LeaveBattleButton");
				GameServer.Record run = null;
				Assert.True(Run(() => (run = m_server.Store.All("guildquests").Single()).GetInt("att.1") == 1, 30), "the fight did not end on the server");
				Assert.Equal(cannon.ID.ToString(), run.Get("dmg.1"));
				Assert.Equal(100 / buildings.Length, run.GetInt("pct.1"));
			}
		}

		/// <summary>
		/// Enters the village as a member of a guild whose quest (of that id) is going, its islands held
		/// by another stored player; the quest page's island next to the entry is tapped, then its attack button.
		/// Where a previous quest is given, the page is first left on it with its island 6 selected, the
		/// guild panel closed, and the master retreats from it and starts this one.
		/// </summary>
		internal void AttackTheGuildQuestsFirstIsland(int quest, int previousQuest = 0)
		{
			GameServer.Record guild = StoreGuild("Northmen");
			Player player = EnterWithGuildHouse(2, 0, guild, 0);
			GameServer.Record defender = StoreMate(StoreGuild("Southmen"), player, "Sigrid");
			foreach (int going in previousQuest > 0 ? new[] { previousQuest, quest } : new[] { quest })
			{
				GameServer.Record run = StoreRun(guild, going);
				for (int node = 1; node <= 6; node++)
					run.Set("def." + node, defender.Id);
				m_server.Store.Save("guildquests", run);
				OpenQuestPage();
				TapIsland(going == quest ? 1 : 6);
				if (going != quest)
				{
					GameStart.Perform("tap Guild Panel/CloseButton");
					run.Set("state", (int)GuildQuestProgress.State.Canceled);
					m_server.Store.Save("guildquests", run);
				}
			}
			Assert.True(Run(() => GameObject.Find("m_villageButtons/m_attackButton") != null, 5), "no attack offered");
			GameStart.Perform("tap m_villageButtons/m_attackButton");
		}

		/// <summary>Waits for the quest page's map and taps the island of that node at its place in screen order.</summary>
		static void TapIsland(int node)
		{
			Assert.True(Run(() => GameObject.Find("m_islandPrefab(Clone)/m_button") != null && GameObject.Find("m_activeQuest/m_loading") == null, 10), "no quest map");
			int place = UIManager.ShownWidgets("m_islandPrefab(Clone)/m_button").FindIndex(b => (int)b.GetComponent<UIButton>().Data == node) + 1;
			GameStart.Perform("tap m_islandPrefab(Clone)/m_button " + place);
		}

		/// <summary>
		/// The season page lists the leagues' buckets (gls); the first league's bucket shows its
		/// season table (gst), the guilds by war score, each with its emblem; the guild panel's war
		/// ranges button shows the wars' gem rewards, with the guild's war score (ggr).
		/// </summary>
		[Fact]
		public void SeasonTableAndWarRangesShowTheGuildsWarScore()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				guild.Set("score", 7);
				m_server.Store.Save("guilds", guild);
				GameServer.Record south = StoreGuild("Southmen");
				south.Set("score", 3);
				m_server.Store.Save("guilds", south);
				EnterWithGuildHouse(2, 0, guild, 0);
				GuildPanelPopupBehaviour panel = OpenGuildPanel();
				Assert.True(Run(() => LobbyMembers(panel).Length == 1, 10), "no lobby");
				GameStart.Perform("tap Guild Panel/SeasonButton");
				Assert.True(Run(() => UIManager.ShownWidgets("m_leaguesPrefab(Clone)").Count == 5, 10), "no leagues");
				GameStart.Perform("tap m_leaguesPrefab(Clone) 5");
				GameStart.Perform("tap m_bucketsPrefab(Clone)");
				Assert.True(Run(() => GameObject.Find("TopGuild0/m_points")?.GetComponent<SpriteText>().Text == "7"
					&& GameObject.Find("TopGuild1/m_points")?.GetComponent<SpriteText>().Text == "3", 10), "no season table");
				GameStart.Perform("tap Guild Panel/WarRangesButton");
				GuildWarsGemRewards rewards = Popup<GuildWarsGemRewards>();
				Assert.True(Run(() => rewards.isVisible && Serialized<SpriteText>(rewards, "m_playerScore").Text == "7", 10), "no gem rewards with the guild's score");
			}
		}

		/// <summary>Opens the guild panel and, once its lobby and the guild's data are in (also when opened again), its quest page.</summary>
		static void OpenQuestPage()
		{
			GuildPanelPopupBehaviour panel = OpenGuildPanel();
			Assert.True(Run(() => LobbyMembers(panel).Length == 1 && Serialized<Guild>(panel, "guild") != null, 10), "no lobby");
			GameStart.Perform("tap Guild Panel/QuestButton");
		}

		/// <summary>Opens the guild panel's quest page, which shows no quest going, and taps its button.</summary>
		static void TapOnTheQuestPage(string button)
		{
			OpenQuestPage();
			Assert.True(Run(() => GameObject.Find("m_activeQuest/" + button) != null, 10), "no quest page");
			// the page's buttons are given their handlers when it starts
			Run(() => false, 0.2);
			GameStart.Perform("tap m_activeQuest/" + button);
		}

		static T Serialized<T>(object component, string field)
		{
			return (T)component.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(component);
		}

		static bool AcceptButtonShown(GuildPanelPopupBehaviour panel)
		{
			return System.Linq.Enumerable.Range(0, panel.selectableList.Count).Any(i => panel.selectableList.GetItem(i).gameObject.transform.FindChild("AcceptButton").gameObject.activeSelf);
		}

		/// <summary>
		/// The master's edit button in the lobby opens the guild message; a typed message and
		/// OK store it (sgm), and the lobby's message board shows it.
		/// </summary>
		[Fact]
		public void MastersMessageShowsOnTheLobbysBoard()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				EnterWithGuildHouse(2, 0, guild, 1);
				GuildPanelPopupBehaviour panel = OpenGuildPanel();
				Assert.True(Run(() => LobbyMembers(panel).Length == 1, 10), "no lobby");
				Assert.Equal("{guild_no_message}", panel.messageBoard.Text);
				GameStart.Perform("tap PageLobby/EditButton");
				Assert.True(Popup<CreateMessagePopupBehaviour>().isVisible, "no message popup");
				GameStart.Perform("tap CreateMessage/TextField");
				GameStart.Perform("Meet at dawn");
				Run(() => false, 0.2);
				GameStart.Perform("tap CreateMessage/OKButton");
				Assert.True(Run(() => m_server.Store.Get("guilds", guild.Id).Get("message") == "Meet at dawn", 10), "the message was not stored");
				Assert.True(Run(() => panel.messageBoard.Text == "Meet at dawn", 10), "the board does not show the message");
			}
		}

		/// <summary>
		/// The lobby's log button shows the guild's log (gglog); its filters take out the
		/// messages' and then the joins' lines, which leaves the log telling there is nothing.
		/// </summary>
		[Fact]
		public void GuildLogFiltersTakeOutItsLines()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				m_server.Store.WriteList("guildlogs", guild.Id, new[]
				{
					new GuildLog.Entity(GuildLog.Entity.EventType.Join, DateTime.UtcNow, GuildLog.Entity.Gender.Male, new[] { "Olaf" }).SerializeToString(),
					new GuildLog.Entity(GuildLog.Entity.EventType.WriteMessage, DateTime.UtcNow, GuildLog.Entity.Gender.Male, new[] { "Olaf" }).SerializeToString(),
				});
				EnterWithGuildHouse(2, 0, guild, 0);
				GuildPanelPopupBehaviour panel = OpenGuildPanel();
				Assert.True(Run(() => LobbyMembers(panel).Length == 1, 10), "no lobby");
				GameStart.Perform("tap PageLobby/GuildLogButton");
				SpriteText output = null;
				Assert.True(Run(() => (output = UnityEngine.Object.FindObjectsOfType<SpriteText>().FirstOrDefault(t => t.name == "Output" && t.transform.parent.name == "OutputPrefab(Clone)")) != null, 10), "no log");
				Assert.True(Run(() => output.Text.Split("$nl").Length == 2, 10), "the log does not show both lines");
				GameStart.Perform("tap GuildLogFilter2");
				Assert.Single(output.Text.Split("$nl"));
				GameStart.Perform("tap GuildLogFilter0");
				Assert.Equal(string.Empty, output.Text);
				Assert.True(panel.GuildLogPopup.transform.FindChild("m_noLogsInfo").gameObject.activeSelf, "no word of an empty log");
			}
		}

		/// <summary>
		/// The hall of fame's guilds tab lists the guilds (ggh) with the player's own; its sort
		/// button ranks them by war score instead; its national button lists the guilds of the own
		/// guild's country alone, in rows whose emblems are kept.
		/// </summary>
		[Fact]
		public void GuildHallOfFameListsTheGuildsAndSortsByWarScore()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				guild.Set("country", 4);
				m_server.Store.Save("guilds", guild);
				GameServer.Record south = StoreGuild("Southmen");
				south.Set("score", 7);
				south.Set("country", 2);
				m_server.Store.Save("guilds", south);
				EnterWithGuildHouse(2, 0, guild, 1);
				Assert.True(Run(() => GameManager.Instance.notificationManager.IsScreenEmpty(), 10), "the screen did not clear");
				GameStart.Perform("tap HallOfFameButton");
				GameStart.Perform("tap League Panel/ButtonGuilds");
				GuildHallOfFamePanelPopupBehaviour hall = Popup<GuildHallOfFamePanelPopupBehaviour>();
				Assert.True(hall.isVisible, "no guild hall of fame");
				Assert.True(Run(() => HallRows(hall).Length == 2, 10), "the guilds are not listed");
				Assert.Equal(new[] { "Northmen", "Southmen" }, HallRows(hall).OrderBy(n => n));
				GameStart.Perform("tap Guild Hall Of Fame Panel/ButtonSort");
				Assert.Equal("{war_score}", hall.SortHeaderText.Text);
				Assert.True(Run(() => HallRows(hall)[0] == "Southmen" && FirstRowScore(hall) == "7", 10), "the guilds are not listed by war score");
				GameStart.Perform("tap Guild Hall Of Fame Panel/ButtonNational");
				Assert.True(Run(() => HallRows(hall).SequenceEqual(new[] { "Northmen" }), 10), "the country's guilds are not listed alone");
			}
		}

		/// <summary>
		/// The lobby's hall of fame button shows the members' hall of fame (gghf); its battles
		/// tab shows its own list and sort buttons, no longer the wars tab's.
		/// </summary>
		[Fact]
		public void MembersHallOfFameShowsTheTabsOwnList()
		{
			using (NewServer())
			{
				EnterWithGuildHouse(2, 0, StoreGuild("Northmen"), 1);
				GuildPanelPopupBehaviour panel = OpenGuildPanel();
				Assert.True(Run(() => LobbyMembers(panel).Length == 1, 10), "no lobby");
				GameStart.Perform("tap PageLobby/HoFButton");
				Assert.True(Run(() => UIManager.ShownWidgets("WarListItemPrefab(Clone)").Count == 1, 10), "no members' hall of fame");
				GameStart.Perform("tap ButtonPvP");
				Assert.True(Run(() => UIManager.ShownWidgets("PvPListItemPrefab(Clone)").Count == 1, 10), "no battles tab");
				Assert.Empty(UIManager.ShownWidgets("WarsSortButton"));
			}
		}

		static string FirstRowScore(GuildHallOfFamePanelPopupBehaviour hall)
		{
			return hall.selectableList.GetItem(0).gameObject.transform.FindChild("Data/Crowns").GetComponent<SpriteText>().Text;
		}

		static string[] HallRows(GuildHallOfFamePanelPopupBehaviour hall)
		{
			return System.Linq.Enumerable.Range(0, hall.selectableList.Count).Select(i => hall.selectableList.GetItem(i).gameObject.transform.FindChild("Data"))
				.Where(d => d.gameObject.activeSelf).Select(d => d.FindChild("Name").GetComponent<SpriteText>().Text).ToArray();
		}

		/// <summary>A guild as full as its size level allows (10 at level 1) offers no join button.</summary>
		[Fact]
		public void FullGuildOffersNoJoin()
		{
			using (NewServer())
			{
				StoreMembers(StoreGuild("Northmen"), 10);
				EnterWithGuildHouse(2);
				Assert.True(ShowListedGuild(10).JoinGuildButton.IsHidden(), "a full guild offered to join");
			}
		}

		/// <summary>Other stored players in the guild, its master first unless the player leads it.</summary>
		void StoreMembers(GameServer.Record guild, int count, bool withMaster = true)
		{
			for (int i = 0; i < count; i++)
			{
				GameServer.Record member = m_server.Store.Create("accounts");
				member.Set("gid", guild.Id);
				member.Set("role", i == 0 && withMaster ? 1 : 0);
				m_server.Store.Save("accounts", member);
			}
		}

		/// <summary>Opens the guild panel and the details of the one guild listed, which has that many members.</summary>
		static GuildJoinPanelPopupBehaviour ShowListedGuild(int members)
		{
			GuildsPage page = OpenGuildPanel().PageGuilds.GetComponent<GuildsPage>();
			Assert.True(Run(() => ListedGuilds(page).Length == 1, 10), "the guild was not listed");
			GameStart.Perform("tap ListItemPrefab(Clone)/Details");
			GuildJoinPanelPopupBehaviour join = Popup<GuildJoinPanelPopupBehaviour>();
			Assert.True(Run(() => join.isVisible && join.Title.Text == ListedGuilds(page)[0] && join.selectableList.Count == members, 10), "no guild details");
			return join;
		}

		/// <summary>
		/// A village whose gold storage holds less than the guild's 20000 gold can't buy
		/// the rest: the create button makes no guild and takes no gold.
		/// </summary>
		[Fact]
		public void NoGuildWithoutTheStorageForItsGold()
		{
			using (NewServer())
			{
				Player player = EnterWithGuildHouse(2);
				int gold = player.GetGold();
				Assert.True(player.GetGoldCapacity() < 20000);
				GuildsPage page = OpenGuildPanel().PageGuilds.GetComponent<GuildsPage>();
				Assert.True(Run(() => page.selectableList.gameObject.activeSelf, 10), "no guilds list");
				GameStart.Perform("tap PageGuilds/CreateGuildButton");
				GameStart.Perform("tap GuildNameInputField");
				GameStart.Perform("Vikings");
				Assert.True(Run(() => Popup<CreateGuildPanelPopupBehaviour>().CreateGuildButton.controlIsEnabled, 5), "the name did not enable the create button");
				GameStart.Perform("tap Create Guild Panel/CreateGuildButton");
				// the creation gives way to the transaction for the missing gold; no guild is asked for
				Run(() => false, 1);
				Assert.Empty(m_server.Store.All("guilds"));
				Assert.Equal(0, player.gid);
				Assert.Equal(gold, player.GetGold());
			}
		}

		/// <summary>The names the lobby's member rows show.</summary>
		static string[] LobbyMembers(GuildPanelPopupBehaviour panel)
		{
			return System.Linq.Enumerable.Range(0, panel.selectableList.Count).Select(i => panel.selectableList.GetItem(i).gameObject.transform.FindChild("Name").GetComponent<SpriteText>().Text).ToArray();
		}

		/// <summary>The names the guild list's rows show.</summary>
		static string[] ListedGuilds(GuildsPage page)
		{
			return System.Linq.Enumerable.Range(0, page.selectableList.Count).Select(i => page.selectableList.GetItem(i).gameObject.transform.FindChild("Name"))
				.Where(n => n != null).Select(n => n.GetComponent<SpriteText>().Text).ToArray();
		}

		/// <summary>Opens the guild panel from the village's guild button.</summary>
		static GuildPanelPopupBehaviour OpenGuildPanel()
		{
			Assert.True(Run(() => GameManager.Instance.notificationManager.IsScreenEmpty(), 10), "the screen did not clear");
			GameStart.Perform("tap ButtonsRightPanel/GuildButton");
			GuildPanelPopupBehaviour panel = Popup<GuildPanelPopupBehaviour>();
			Assert.True(panel.isPanelVisible, "no guild panel");
			return panel;
		}

		/// <summary>
		/// A player with a guild house and no guild gets the guild panel on its Guilds page,
		/// which lists the stored guilds (ggl); a name typed in the search field finds the guilds
		/// of that name (fg).
		/// </summary>
		[Fact]
		public void GuildButtonListsTheGuildsAndTheSearchFindsOne()
		{
			using (NewServer())
			{
				StoreGuild("Northmen");
				StoreGuild("Southmen");
				EnterWithGuildHouse(2);
				GuildPanelPopupBehaviour panel = OpenGuildPanel();
				Assert.Equal(GuildPanelPopupBehaviour.Page.Guilds, panel.activePage);
				GuildsPage page = panel.PageGuilds.GetComponent<GuildsPage>();
				Assert.True(Run(() => ListedGuilds(page).Length == 2, 10), "the guilds were not listed");
				Assert.Equal(new[] { "Northmen", "Southmen" }, ListedGuilds(page).OrderBy(n => n));
				// the lobby's buttons and the guild log's filters stand on their own pages, not on the Guilds page
				Assert.Empty(new[] { "leaveGuild", "GuildLogButton", "GuildLogFilter0" }.SelectMany(UIManager.ShownWidgets));
				GameStart.Perform("tap SearchInputField");
				GameStart.Perform("North");
				Assert.True(Run(() => ListedGuilds(page).Length == 1, 10), "the search found nothing");
				Assert.Equal("Northmen", ListedGuilds(page)[0]);
			}
		}

		/// <summary>Enters the village in a guild whose one mate asks for troops, and taps the mate's donate button in the lobby.</summary>
		GameServer.Record OpenDonationToAMate(Action<Player, GameServer.Record> setup = null)
		{
			GameServer.Record guild = StoreGuild("Northmen");
			StoreMembers(guild, 1);
			GameServer.Record mate = m_server.Store.All("accounts").Single(a => a.GetInt("gid") == guild.Id);
			mate.Set("requestedTroops", 5);
			m_server.Store.Save("accounts", mate);
			EnterWithGuildHouse(2, 0, guild, 0, setup);
			GuildPanelPopupBehaviour panel = OpenGuildPanel();
			Assert.True(Run(() => LobbyMembers(panel).Length == 2, 10), "no lobby");
			GameStart.Perform("tap ListItemPrefab(Clone)/DonateButton");
			return mate;
		}

		/// <summary>
		/// A guild mate's request shows a donate button in the lobby; it opens the troops to give,
		/// where a warrior added and the donate button send it (dtm): the mate's request shrinks by
		/// its size and a troops gift waits for the mate on the server, and the warrior leaves the village.
		/// </summary>
		[Fact]
		public void DonatedWarriorGoesToTheGuildMate()
		{
			using (NewServer())
			{
				GameServer.Record mate = OpenDonationToAMate();
				int warriors = GameManager.GetPlayerData().GetTroopsCountPerType()[1];
				DonateTroopsPopupBehaviour donate = Popup<DonateTroopsPopupBehaviour>();
				Assert.True(donate.isVisible, "no troops to give");
				GameStart.Perform("tap TrainUnit0");
				Assert.True(donate.donateButton.controlIsEnabled, "the warrior was not added");
				GameStart.Perform("tap DonateTroopsPopup/donateButton");
				int size = WorldStats.GetInstance().GetTroopStats(1).GetSize();
				Assert.True(Run(() => m_server.Store.Get("accounts", mate.Id).GetInt("requestedTroops") == 5 - size, 10), "the mate's request did not shrink");
				Assert.Single(m_server.Store.ReadList("gifts", mate.Id));
				Assert.True(Run(() => GameManager.GetPlayerData().GetTroopsCountPerType()[1] == warriors - 1, 5), "the warrior stayed");
			}
		}

		/// <summary>
		/// A troop donation that brings the honor the player lacked for the next rank shows the
		/// honor level-up popup with the new rank's name; its OK button closes it.
		/// </summary>
		[Fact]
		public void DonationThatReachesTheNextHonorRankShowsItsPopup()
		{
			using (NewServer())
			{
				OpenDonationToAMate((village, account) => village.honorXp.Set(village.GetHonorExpForLevel(1) - 1));
				GameStart.Perform("tap TrainUnit0");
				GameStart.Perform("tap DonateTroopsPopup/donateButton");
				Assert.True(Run(() => Popup<HonorLevelUpBehaviour>()?.isVisible == true, 10), "no honor level-up popup");
				HonorLevelUpBehaviour popup = Popup<HonorLevelUpBehaviour>();
				Assert.Equal(2, GameManager.GetPlayerData().GetHonorLevel());
				Assert.Equal("{honor_2}", popup.honorRankName.Text);
				GameStart.Perform("tap HonorLevelUp/ButtonAwesome");
				Assert.True(Run(() => !popup.isVisible, 5), "the popup stayed");
			}
		}

		/// <summary>
		/// The player's own row in the lobby asks the guild for troops (rtm): the server keeps the
		/// request, and the request comes back from the guild's chat room into the guild output.
		/// </summary>
		[Fact]
		public void TroopRequestIsKeptAndToldInTheGuildChat()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				Player player = EnterWithGuildHouse(2, 0, guild, 1, (village, account) =>
				{
					village.pseudo = "Olafson";
					account.Set("created", DateTime.UtcNow.AddDays(-11).Ticks);
					account.Set("pseudoChanged", 1);
				});
				// the chat connects to the guild's room in the background; a line sent before it is in is lost, as on a phone
				ChatPanel chat = ChatPanel.FindChatPanel();
				Assert.True(Run(() => !chat.GuildChatButton.controlIsEnabled, 20), "the guild chat did not connect");
				Run(() => false, 3);
				GuildPanelPopupBehaviour panel = OpenGuildPanel();
				Assert.True(Run(() => LobbyMembers(panel).Length == 1, 10), "no lobby");
				GameStart.Perform("tap ListItemPrefab(Clone)/RequestButton");
				Assert.True(Run(() => m_server.Store.Get("accounts", player.id).GetInt("requestedTroops", -1) > 0, 10), "the request was not kept");
				// the closed chat keeps its lines until it opens
				GameStart.Perform("tap Guild Panel/CloseButton");
				Assert.True(Run(() => GameManager.Instance.notificationManager.IsScreenEmpty(), 10), "the screen did not clear");
				GameStart.Perform("tap ArrowButton");
				Assert.True(Run(() => GuildChatShows("{chat_player_requested}"), 20), "the chat did not tell the request");
			}
		}

		/// <summary>Whether the open chat's guild output has a line of the player's (Olafson) with the text.</summary>
		static bool GuildChatShows(string text)
		{
			return UnityEngine.Object.FindObjectsOfType<SpriteText>().Any(t => t.name == "GuildOutput" && t.Text.Contains("Olafson") && t.Text.Contains(text));
		}

		/// <summary>
		/// A guildmate's bonus gift (50 gems from Sigrid) waits on the uber info popup's guild
		/// bonus page; its collect button gives the gems and tells the server (ugm), which drops the gift.
		/// </summary>
		[Fact]
		public void GuildmateBonusIsCollectedFromTheGuildBonusPage()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				DateTime now = DateTime.UtcNow;
				Player player = EnterWithGuildHouse(2, 0, guild, 0, (stored, account) => StoreGift(account.Id, Gift.GiftType.GuildmateBonusGift,
					FormattableString.Invariant($"2;2;50_Sigrid_Northmen_0_{now.Year}:{now.Month}:{now.Day}:{now.Hour}:{now.Minute}:{now.Second}")));
				int gems = player.GetHardCurrency();
				UberInfoPopupBehaviour uberInfo = OpenUberInfo();
				GameStart.Perform("tap GuildBonusButton");
				Assert.True(Run(() => uberInfo.GuildBonusPopup.selectableList.Count == 1, 10), "no guildmate bonus");
				GameStart.Perform("tap m_collect");
				Assert.True(Run(() => GameManager.GetPlayerData().GetHardCurrency() == gems + 50, 10), "the gems did not come");
				Assert.True(Run(() => m_server.Store.ReadList("gifts", player.id).Count() == 0, 10), "the server kept the gift");
				Assert.Equal(gems + 50, m_server.Store.Get("accounts", player.id).GetInt("gems"));
			}
		}

		/// <summary>
		/// The war's start gift (3 war horns) is a row of the uber info popup's war log once the
		/// war's data has come (ggw); its OK button gives the horns and tells the server (ugm), which
		/// drops the gift.
		/// </summary>
		[Fact]
		public void WarStartRowOfTheWarLogGivesTheWarHorns()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				GameServer.Record war = StoreWar(guild, StoreGuild("Southmen"));
				Player player = EnterWithGuildHouse(2, 0, guild, 0, (stored, account) => StoreGift(account.Id, Gift.GiftType.GuildWarStart, Gift.SerializeGiftGuildWarStart(war.Id, guild.Id.ToString(), 3, "Northmen")));
				OpenUberInfo();
				GameStart.Perform("tap WarLogButton");
				GuildWarStartedItem row = null;
				Assert.True(Run(() => (row = UnityEngine.Object.FindObjectOfType<GuildWarStartedItem>())?.war != null, 10), "no war start row");
				Assert.Equal("+3", row.NumberOfWarHorns.Text);
				GameStart.Perform("tap WarStartedPrefab(Clone)/OkButton");
				Assert.True(row.CollectedLabel.gameObject.activeSelf, "not collected");
				Assert.Equal(3, GameManager.GetPlayerData().GetTroopsCountPerType()[17]);
				Assert.True(Run(() => m_server.Store.ReadList("gifts", player.id).Count() == 0, 10), "the server kept the gift");
			}
		}

		/// <summary>
		/// After the guild's war ended, with no row in the war log, the war log shows the
		/// banner of no war, whose button opens the guild panel on its war page.
		/// </summary>
		[Fact]
		public void WarLogWithoutRowsAfterTheWarLeadsToTheWarPage()
		{
			using (NewServer())
			{
				GameServer.Record guild = StoreGuild("Northmen");
				GameServer.Record war = StoreWar(guild, StoreGuild("Southmen"));
				war.Set("end", DateTime.UtcNow.AddHours(-1).Ticks);
				m_server.Store.Save("wars", war);
				guild.Set("war", 0);
				m_server.Store.Save("guilds", guild);
				EnterWithGuildHouse(2, 0, guild, 0);
				WarLogPopupBehaviour warLog = OpenUberInfo().WarLogPopup;
				GameStart.Perform("tap WarLogButton");
				Assert.True(warLog.NoWarButton.activeSelf && !warLog.NoGuildButton.activeSelf, "no banner of no war");
				GameStart.Perform("tap NoWarButton");
				GuildPanelPopupBehaviour panel = Popup<GuildPanelPopupBehaviour>();
				Assert.True(Run(() => panel.isPanelVisible && panel.activePage == GuildPanelPopupBehaviour.Page.War, 10), "no war page");
			}
		}

		/// <summary>
		/// Enters the village in a guild that won a war an hour ago, with the war's end gift stored, and
		/// opens the uber info popup's war log on its row, once the war (ggw) and the player's stars in it
		/// (gsmp) have come.
		/// </summary>
		internal GuildWarEndItem ShowWonWarEndRow()
		{
			GameServer.Record guild = StoreGuild("Northmen");
			GameServer.Record war = StoreWar(guild, StoreGuild("Southmen"));
			war.Set("end", DateTime.UtcNow.AddHours(-1).Ticks);
			// ended on the server, which gave the gift
			guild.Set("war", 0);
			m_server.Store.Save("guilds", guild);
			war.Set("attackerScore", 5);
			war.Set("receiverScore", 2);
			EnterWithGuildHouse(2, 0, guild, 0, (stored, account) =>
			{
				war.Set("att." + account.Id, 2);
				m_server.Store.Save("wars", war);
				StoreGift(account.Id, Gift.GiftType.GuildWarEnd, Gift.SerializeGiftWarEnd(war.Id, guild.Id, 0));
			});
			OpenUberInfo();
			GameStart.Perform("tap WarLogButton");
			GuildWarEndItem row = null;
			Assert.True(Run(() => (row = UnityEngine.Object.FindObjectOfType<GuildWarEndItem>())?.war != null && row.GuildPoints.Text == "5", 10), "no war end row");
			return row;
		}

		/// <summary>
		/// The won war's end gift is a row of the war log; its OK button gives the war's crowns
		/// and tells the server (ugm), which drops the gift.
		/// </summary>
		[Fact]
		public void WonWarEndRowOfTheWarLogGivesTheCrowns()
		{
			using (NewServer())
			{
				GuildWarEndItem row = ShowWonWarEndRow();
				Player player = GameManager.GetPlayerData();
				int crowns = player.GetCrowns();
				int reward = row.war.GetCrownsReward();
				Assert.Equal("+" + reward, row.NumberOfCrowns.Text);
				GameStart.Perform("tap WarEndedPrefab(Clone)/OkButton");
				Assert.True(row.CollectedLabel.gameObject.activeSelf, "not collected");
				Assert.Equal(crowns + reward, GameManager.GetPlayerData().GetCrowns());
				Assert.True(Run(() => m_server.Store.ReadList("gifts", player.id).Count() == 0, 10), "the server kept the gift");
			}
		}
	}
}
