/*
 * The game's door to the server: the component GameManager adds to itself. Each call builds the
 * Request subclass of that server method with the caller's handler and parameters, and sends it
 * through an HTTPProtocol, which takes the request's query and body at once, so a request carries
 * the game's state at the moment of the call. The reply reaches the caller's handler through the
 * request's OnDownloadCompleteHandler.
 *
 * The session: a successful login (AuthRequest) leaves its AuthToken here before the caller's
 * handler runs, and every later request carries it ("&uid=..&sid=.."); a successful logout drops
 * it. GetAuthToken is null while nobody is logged in.
 *
 * Ordering (Request.OrderingType): an Independent request is sent at once, beside any other. The
 * Skippable and Essential ones form the main task chain: they are sent one at a time in the order
 * of the calls, each once the one before has been answered and handled, so saves, purchases and
 * battle results reach the server in the order the player made them. A Skippable request that is
 * still waiting in the chain is dropped when a newer request of the same method joins it (the
 * newer save carries everything the older one did); an Essential one is always sent. A save of
 * player data that PlayerDataVerifier finds unchanged since the last answered save is not sent.
 * UpdatePlayerDataSynchronously sends at once and blocks until the reply is in (pause and quit).
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using SOLNOZO.Model;

namespace TD.Session
{
	/// <summary>
	/// Nearly every public method is a thin wrapper. It builds one request, through a Request
	/// factory, through a constructor overload chosen only by its argument types, or by setting
	/// Method and fields on a bare request. It then hooks the caller's handler to that request and
	/// hands it to Send. Send and SendSynchronously both go through CreateProtocol, which pairs the
	/// request with the current authToken and may refuse it. Send then either starts the transport
	/// at once or appends it to the chain list, which a single RunChain coroutine drains while
	/// chainRunning is set. The authToken field is the one piece of session state: CreateProtocol
	/// and GetPlayerData read it, and only OnAuthRequestComplete writes it.
	/// </summary>
	public class NetworkManager : MonoBehaviour
	{
		/// <summary>
		/// A request waiting in the main task chain, with its transport already built.
		/// </summary>
		private class ChainLink
		{
			/// <summary>
			/// The request is kept beside its transport so DropWaitingSkippable can match on
			/// OrderingType and Method without going through the transport.
			/// </summary>
			public Request request;
			/// <summary>
			/// Built in Send, not when the link reaches the head of the chain, so a link that waits
			/// still sends what held at the moment of its call.
			/// </summary>
			public HTTPProtocol protocol;
		}

		/// <summary>
		/// Null until a login succeeds, and null again after a logout succeeds. Each new protocol
		/// is built with the value held at that moment, so a request created before the login's
		/// answer is built without it, even if the login is answered before that request's turn in
		/// the chain.
		/// </summary>
		private AuthToken authToken = null;
		/// <summary>
		/// Holds only the requests still waiting their turn. RunChain takes the head out before
		/// sending it, so the request in flight is never in this list and can't be dropped.
		/// </summary>
		private List<ChainLink> chain = new List<ChainLink>();
		/// <summary>
		/// True for as long as a RunChain coroutine is looping, so Send starts a second one only
		/// when none is draining the list.
		/// </summary>
		private bool chainRunning = false;

		/// <summary>
		/// The same object that new requests are built with, so a null here means requests go out
		/// without a session.
		/// </summary>
		public AuthToken GetAuthToken()
		{
			return authToken;
		}

		#region Sending

		private void Send(Request request)
		{
			// The protocol is built first for every ordering type. An unchanged save returns here,
			// before it can drop a waiting Skippable request of its method or join the chain.
			HTTPProtocol protocol = CreateProtocol(request);
			if (protocol == null)
			{
				return;
			}

			if (request.OrderingType == Request.Type.Independent)
			{
				// Independent requests never touch the chain: they don't wait for it, don't hold
				// it up, and no later request can drop them.
				StartCoroutine(protocol.SendRequest());
				return;
			}

			if (request.OrderingType == Request.Type.Skippable)
			{
				// Dropping runs before the new link is added, so the newcomer never removes
				// itself. Example: the chain holds [A: Skippable "m", B: Essential "n", C:
				// Essential "m"]; a new Skippable "m" request D leaves [B, C, D]. An Essential
				// newcomer drops nothing.
				DropWaitingSkippable(request.Method);
			}
			ChainLink link = new ChainLink();
			link.request = request;
			link.protocol = protocol;
			chain.Add(link);

			// A running RunChain will reach this link, because it rereads the list's count on each
			// pass. Otherwise a new run starts. Unity runs a coroutine up to its first yield
			// inside StartCoroutine, so with an empty chain this link's transport is started
			// before Send returns.
			if (!chainRunning)
			{
				StartCoroutine(RunChain());
			}
		}

		private void SendSynchronously(Request request)
		{
			// Same refusal as in Send: an unchanged save sends nothing here either.
			HTTPProtocol protocol = CreateProtocol(request);
			if (protocol == null)
			{
				return;
			}

			// This request is not put in the chain, so it can reach the server ahead of links
			// still waiting there. Removing the waiting Skippable links of its method means none
			// of them is sent after it.
			if (request.OrderingType == Request.Type.Skippable)
			{
				DropWaitingSkippable(request.Method);
			}
			protocol.SendRequestSynchronously();
		}

		/// <summary>
		/// The transport of the request, or null for a player-data save with nothing new to send.
		/// </summary>
		private HTTPProtocol CreateProtocol(Request request)
		{
			// The token is read here, at build time, and is null with nobody logged in.
			HTTPProtocol protocol = new HTTPProtocol(request, authToken);
			PlayerDataRequest save = request as PlayerDataRequest;
			// The flag is read only after the protocol has been built, and only a
			// PlayerDataRequest has it; every other request type always gets its protocol.
			if (save != null && save.playerUpdateRequestCancelled)
			{
				Debug.Log("Player data unchanged since the last save, nothing sent");
				return null;
			}
			return protocol;
		}

		private void DropWaitingSkippable(string method)
		{
			chain.RemoveAll(delegate(ChainLink link)
			{
				// Methods are compared as exact strings, and Essential links with the same method
				// are kept.
				return link.request.OrderingType == Request.Type.Skippable && link.request.Method == method;
			});
		}

		private IEnumerator RunChain()
		{
			// Set at the start of the run, which Unity executes inside the StartCoroutine call in
			// Send, so a second Send in the same frame already sees the chain running.
			chainRunning = true;
			while (chain.Count > 0)
			{
				ChainLink link = chain[0];
				// Taking the head out before sending keeps the link in flight out of reach of
				// DropWaitingSkippable and leaves index 0 to the next waiting link.
				chain.RemoveAt(0);
				// Each link's transport runs as a coroutine of its own; this loop only watches it.
				StartCoroutine(link.protocol.SendRequest());
				// Polled once a frame. The next link starts only when IsDone reports true, so
				// every later chained request waits behind this one.
				while (!link.protocol.IsDone())
				{
					yield return null;
				}
			}
			// Cleared only when the list is found empty at a loop check, so a link added while the
			// last one was in flight is sent by this same run.
			chainRunning = false;
		}

		#endregion

		#region Server, login and accounts

		public void GetServerInfo(OnServerInfoRequestCompleteHandler handler)
		{
			ServerInfoRequest request = ServerInfoRequest.CreateGetServerInfoRequest();
			request.RequestCompletedEvent += handler;
			Send(request);
		}

		public void LoginUserByDeviceId(string deviceId, string facebookId, string tag, OnAuthRequestCompleteHandler handler)
		{
			AuthRequest request = AuthRequest.DeviceAuthRequest(deviceId, facebookId, tag, OnAuthRequestComplete);
			request.RequestCompletedEvent += handler;
			Send(request);
		}

		public void LoginUserByFacebookId(string facebookId, string session, string tag, OnAuthRequestCompleteHandler handler)
		{
			AuthRequest request = AuthRequest.FacebookAuthRequest(facebookId, session, tag, OnAuthRequestComplete);
			request.RequestCompletedEvent += handler;
			Send(request);
		}

		public void LoginUserBySocialPlatform(string platform, string login, string session, string tag, OnAuthRequestCompleteHandler handler)
		{
			AuthRequest request = AuthRequest.SocialPlatformAuthRequest(platform, login, session, tag, OnAuthRequestComplete);
			request.RequestCompletedEvent += handler;
			Send(request);
		}

		public void LogoutUser(OnAuthRequestCompleteHandler handler)
		{
			// LogoutUser is the only wrapper that uses the bare AuthRequest constructor.
			// OnAuthRequestComplete clears the session only when the request's Method equals
			// LOGOUT_USER_METHOD_SIGNATURE.
			AuthRequest request = new AuthRequest(OnAuthRequestComplete);
			request.RequestCompletedEvent += handler;
			Send(request);
		}

		/// <summary>
		/// Subscribed before the caller's handler, so the session is known (or gone) when it runs.
		/// </summary>
		private void OnAuthRequestComplete(AuthRequest request)
		{
			// A failed reply leaves the session as it was: a failed logout keeps the old token,
			// and a failed login keeps any earlier one.
			if (request.Result != Request.ResultType.Success)
			{
				return;
			}
			// Logout is tested first. A successful reply to any other auth method that carries no
			// token keeps the earlier token.
			if (request.Method == AuthRequest.LOGOUT_USER_METHOD_SIGNATURE)
			{
				authToken = null;
			}
			else if (request.Token != null)
			{
				authToken = request.Token;
			}
		}

		public void RegisterMobilePlayer(string locale, string loginTag, OnMobileAccountModificationRequestCompleteHandler handler)
		{
			// Registers with only locale and login tag; the Facebook id, game-account id and
			// platform go out as null.
			RegisterMobilePlayer(null, null, null, locale, loginTag, handler);
		}

		public void RegisterMobilePlayer(string facebookId, string gameAccountId, string platform, string locale, string loginTag, OnMobileAccountModificationRequestCompleteHandler handler)
		{
			// The factory takes locale and tag first and the ids and platform after, the reverse
			// of this method's order, so keep the two in step when changing either.
			MobileAccountModificationRequest request = MobileAccountModificationRequest.RegisterMobilePlayer(locale, loginTag, facebookId, gameAccountId, platform);
			request.RequestCompletedEvent += handler;
			Send(request);
		}

		public void UpdateMobileAccountFacebookId(string facebookId, OnMobileAccountModificationRequestCompleteHandler handler)
		{
			MobileAccountModificationRequest request = MobileAccountModificationRequest.UpdateFacebookIdRequest(facebookId);
			request.RequestCompletedEvent += handler;
			Send(request);
		}

		public void StoreDeviceToken(string deviceId, string deviceToken, OnMobileAccountModificationRequestCompleteHandler handler)
		{
			MobileAccountModificationRequest request = MobileAccountModificationRequest.StoreDeviceToken(deviceId, deviceToken);
			request.RequestCompletedEvent += handler;
			Send(request);
		}

		public void SetCampaign(string source, string data, OnMobileAccountModificationRequestCompleteHandler handler)
		{
			MobileAccountModificationRequest request = MobileAccountModificationRequest.SetCampaign(source, data);
			request.RequestCompletedEvent += handler;
			Send(request);
		}

		public void CheckFacebookAccount(string facebookId, OnMobileAccountModificationRequestCompleteHandler handler)
		{
			MobileAccountModificationRequest request = MobileAccountModificationRequest.CheckFBLogin(facebookId);
			request.RequestCompletedEvent += handler;
			Send(request);
		}

		public void AddSocialPlatformAccount(string platform, string login, OnMobileAccountModificationRequestCompleteHandler handler)
		{
			MobileAccountModificationRequest request = MobileAccountModificationRequest.AddGALogin(platform, login);
			request.RequestCompletedEvent += handler;
			Send(request);
		}

		public void CheckSocialPlatformAccount(string platform, string login, OnMobileAccountModificationRequestCompleteHandler handler)
		{
			MobileAccountModificationRequest request = MobileAccountModificationRequest.CheckGALogin(platform, login);
			request.RequestCompletedEvent += handler;
			Send(request);
		}

		public void ListSocialPlatformAccounts(OnMobileAccountModificationRequestCompleteHandler handler)
		{
			MobileAccountModificationRequest request = MobileAccountModificationRequest.ListGALogins();
			request.RequestCompletedEvent += handler;
			Send(request);
		}

		#endregion

		#region Player data

		/// <summary>
		/// Loads a player by id; the logged-in player's own data is loaded as the main player.
		/// </summary>
		public void GetPlayerData(int playerId, OnPlayerDataRequestCompleteHandler handler)
		{
			// Example: logged in as user 42, GetPlayerData(42, h) loads the main player and
			// GetPlayerData(7, h) another player. With nobody logged in, every id loads as another
			// player.
			bool mainPlayer = authToken != null && authToken.UserID == playerId;
			Send(new PlayerDataRequest(playerId, mainPlayer, handler));
		}

		public void GetPlayerData(string playerName, OnPlayerDataRequestCompleteHandler handler)
		{
			// A lookup by name is never treated as the main player, even when the name is the
			// logged-in player's own.
			Send(new PlayerDataRequest(playerName, false, handler));
		}

		public void UpdatePlayerData(Player playerData, OnPlayerDataRequestCompleteHandler handler)
		{
			Send(new PlayerDataRequest(playerData, handler));
		}

		public void UpdatePlayerDataSynchronously(Player playerData, OnPlayerDataRequestCompleteHandler handler = null)
		{
			// Builds the same request as UpdatePlayerData but skips the chain; see
			// SendSynchronously for what that does to waiting saves.
			SendSynchronously(new PlayerDataRequest(playerData, handler));
		}

		public void SetPseudo(string pseudo, OnPlayerDataRequestCompleteHandler handler)
		{
			// SetPseudo and ChangeLanguage reach different PlayerDataRequest constructors only
			// through their argument types, a string or two nullable ints. A change of parameter
			// type can select another constructor without any error.
			Send(new PlayerDataRequest(pseudo, handler));
		}

		public void ChangeLanguage(int? gameLanguage, int? chatLanguage, OnPlayerDataRequestCompleteHandler handler)
		{
			Send(new PlayerDataRequest(gameLanguage, chatLanguage, handler));
		}

		public void CollectGems(int gemsMin, int gemsMax, int treeId, int posX, int posY, Player playerData, OnPlayerDataRequestCompleteHandler handler)
		{
			// In these three overloads the handler comes first and the player data last, unlike
			// GetPlayerData and UpdatePlayerData, where the handler is last.
			Send(new PlayerDataRequest(handler, gemsMin, gemsMax, treeId, posX, posY, playerData));
		}

		public void CollectOnlineBonusGems(int gems, Player playerData, OnPlayerDataRequestCompleteHandler handler)
		{
			Send(new PlayerDataRequest(handler, gems, playerData));
		}

		public void ProgressQuests(int gems, int heroItemTokens, int artifactTokens, Bonus.TroopChoice troopChoice, Player playerData, OnPlayerDataRequestCompleteHandler handler)
		{
			Send(new PlayerDataRequest(handler, gems, heroItemTokens, artifactTokens, troopChoice, playerData));
		}

		public void OneTimeEventUpdate(Player playerData, long time, OnPlayerDataRequestCompleteHandler handler)
		{
			// These methods fill a bare request field by field. Method picks the server call, and
			// only the fields that call needs are set.
			PlayerDataRequest request = new PlayerDataRequest();
			request.Method = PlayerDataRequest.ONE_TIME_EVENT_UPDATE;
			request.PlayerData = playerData;
			request.time = time;
			request.RequestCompletedEvent += handler;
			Send(request);
		}

		public void SendReplayData(string replayData)
		{
			// No handler is attached, so the caller gets no word of the reply.
			PlayerDataRequest request = new PlayerDataRequest();
			request.Method = PlayerDataRequest.REPLAY_SET_VALUES;
			request.replayData = replayData;
			Send(request);
		}

		public void MarkReplayAsSeen(long battleId)
		{
			// Also sent without a handler, like SendReplayData.
			PlayerDataRequest request = new PlayerDataRequest();
			request.Method = PlayerDataRequest.REPLAY_SET_AS_SEEN;
			request.replayId = battleId;
			Send(request);
		}

		public void MarkReplayAsRevenged(long battleId, OnPlayerDataRequestCompleteHandler handler)
		{
			PlayerDataRequest request = new PlayerDataRequest();
			// Same shape as MarkReplayAsSeen, but with the caller's handler attached.
			request.Method = PlayerDataRequest.REPLAY_SET_AS_REVENGED;
			request.replayId = battleId;
			request.RequestCompletedEvent += handler;
			Send(request);
		}

		public void GetReplayData(OnPlayerDataRequestCompleteHandler handler)
		{
			PlayerDataRequest request = new PlayerDataRequest();
			request.Method = PlayerDataRequest.REPLAY_GET_DATA;
			request.RequestCompletedEvent += handler;
			Send(request);
		}

		#endregion

		#region Purchases

		public void BuyItem(Player playerData, ShopStats itemToBuy, int quantity, OnBuyRequestCompleteHandler handler, OnBuyRequestCompleteHandler secondaryHandler)
		{
			// No other method here passes a secondaryHandler; AccelerateBuilding and
			// AccelerateGemTree give null for it.
			Send(new BuyRequest(playerData, itemToBuy, quantity, handler, secondaryHandler));
		}

		public void AccelerateBuilding(Player playerData, Building building, int timeToAccelerate, OnBuyRequestCompleteHandler handler)
		{
			Send(new BuyRequest(playerData, building, timeToAccelerate, handler, null));
		}

		public void AccelerateGemTree(Building building, int timeToAccelerate, int price, Player playerData, OnBuyRequestCompleteHandler handler)
		{
			// This differs from AccelerateBuilding by one argument. The constructor takes the
			// price before the time, while this method's own parameters put the price after it.
			Send(new BuyRequest(playerData, building, price, timeToAccelerate, handler, null));
		}

		public void CraftItem(Player playerData, Craft.CraftingType type, bool usedCraftingToken, OnBuyRequestCompleteHandler handler, Hero currentHero)
		{
			// currentHero, last among this method's parameters, goes second to the constructor.
			Send(new BuyRequest(playerData, currentHero, type, usedCraftingToken, handler));
		}

		public void SellItem(Player playerData, OnBuyRequestCompleteHandler handler)
		{
			// SellItem and LogTownhallUpgrade share one constructor and differ only in the
			// BuyRequestType.
			Send(new BuyRequest(playerData, handler, BuyRequest.BuyRequestType.SellItem));
		}

		public void UseItem(Player playerData, Hero hero, Item item, OnBuyRequestCompleteHandler handler = null)
		{
			Send(new BuyRequest(playerData, hero, item, handler));
		}

		public void UseItem(Player playerData, Artifact artifact, OnBuyRequestCompleteHandler handler = null)
		{
			Send(new BuyRequest(playerData, artifact, handler));
		}

		public void BuyHero(Player playerData, HeroStats.Type heroType, OnBuyRequestCompleteHandler handler)
		{
			Send(new BuyRequest(playerData, heroType, handler));
		}

		public void BuyTrapRearm(Player playerData, int price, OnBuyRequestCompleteHandler handler = null)
		{
			Send(new BuyRequest(playerData, price, handler));
		}

		public void LogTownhallUpgrade(Player playerData, OnBuyRequestCompleteHandler handler)
		{
			Send(new BuyRequest(playerData, handler, BuyRequest.BuyRequestType.TownhallUpgrade));
		}

		public void GuildQuestAttackRefill(Player playerData, int price, OnBuyRequestCompleteHandler handler = null)
		{
			BuyRequest request = new BuyRequest(playerData, handler, BuyRequest.BuyRequestType.RefillGuildQuestAttacks);
			// The constructor used takes no price, so the price is set on the request afterwards.
			request.price = price;
			Send(request);
		}

		public void BuyContentPack(Player playerData, EventData eventData, OnBuyRequestCompleteHandler handler)
		{
			Send(new BuyRequest(playerData, eventData, handler));
		}

		public void RecruitInstantly(Player playerData, int price, OnInstantRecruitmentRequestCompleteHandler handler)
		{
			Send(new InstantRecruitmentRequest(playerData, price, handler));
		}

		public void CancelRecruitInstantly(int price)
		{
			// The cancel carries only the price and attaches no handler.
			Send(new CancelInstantRecruitmentRequest(price));
		}

		public void RegainTroops(OnRegainTroopsRequestCompleteHandler handler)
		{
			Send(new RegainTroopsRequest(handler));
		}

		public void AchievementRewardUpdate(Player playerData, int achievementId, int achievementLevel, int gemReward, OnAchievementRewardRequestCompleteHandler handler)
		{
			Send(new AchievementRewardRequest(playerData, achievementId, achievementLevel, gemReward, handler));
		}

		public void ActivateSpecialArtifact(Player playerData, Artifact artifact, System.Action<SpecialArtifactRequest> handler)
		{
			Send(new SpecialArtifactRequest(playerData, artifact, handler));
		}

		#endregion

		#region Battles, missions and quests

		public void GetRandomBattleData(int crowns, int townhallLevel, int level, OnBattleRequestCompleteHandler handler)
		{
			Send(new BattleDataRequest(crowns, townhallLevel, level, handler));
		}

		public void GetSpecificBattleData(Replay replay, OnBattleRequestCompleteHandler handler)
		{
			Send(new BattleDataRequest(replay, handler));
		}

		public void GetWarBattleData(int opponentId, OnBattleRequestCompleteHandler handler)
		{
			// The war path passes an int and GetBattleReplay a long. Only that type tells the two
			// BattleDataRequest constructors apart, so changing either parameter's type would send
			// the other request.
			Send(new BattleDataRequest(opponentId, handler));
		}

		public void UpdateBattleData(BattleContext battle, bool sendData, long timeNow, GuildWar war, OnBattleRequestCompleteHandler handler)
		{
			// The time comes from the caller, not from a clock read here, and the handler sits
			// second, before the send flag, war and time.
			Send(new BattleDataRequest(battle, handler, sendData, war, timeNow));
		}

		public void GetBattleReplay(long battleId, OnBattleRequestCompleteHandler handler)
		{
			Send(new BattleDataRequest(battleId, handler));
		}

		public void GetMissionBattleData(int missionId, Missions.LevelInfo levelInfo, OnMissionBattleDataRequestCompleteHandler handler)
		{
			Send(new MissionBattleDataRequest(missionId, levelInfo, handler));
		}

		public void UpdateMissionBattleData(Missions missions, BattleContext battle, OnMissionBattleDataRequestCompleteHandler handler)
		{
			Send(new MissionBattleDataRequest(missions, battle, handler));
		}

		public void GetQuest(System.Action<QuestRequest> handler)
		{
			Send(new QuestRequest(handler));
		}

		public void GetMap(int mapId, System.Action<QuestRequest> handler)
		{
			// GetQuest and GetMap differ only by the map id.
			Send(new QuestRequest(handler, mapId));
		}

		public void SendBattleReportRequest(string title, string description, OnBattleReportRequestCompleteHandler handler)
		{
			Send(new BattleReportRequest(title, description, handler));
		}

		public void CheckBattleReportRequest(OnBattleReportRequestCompleteHandler handler)
		{
			// Sending and checking a report share a type; the overload without title and
			// description is the check.
			Send(new BattleReportRequest(handler));
		}

		#endregion

		#region Guilds

		public void GetGuildData(int guildId, OnGuildDataRequestCompleteHandler handler)
		{
			GuildDataRequest request = new GuildDataRequest(GuildDataRequest.Action.GetData, handler);
			request.GuildId = guildId;
			Send(request);
		}

		public void GetGuildList(int startIndex, int number, int playerCrowns, GuildDataRequest.PrivateGuildsFilter filter, OnGuildDataRequestCompleteHandler handler)
		{
			GuildDataRequest request = new GuildDataRequest(GuildDataRequest.Action.GetList, handler);
			request.StartIndex = startIndex;
			request.Number = number;
			// The crowns travel only with the list query; FindGuild sends none.
			request.playerCrowns = playerCrowns;
			SetPrivateGuildsFilter(request, filter);
			Send(request);
		}

		public void FindGuild(string guildName, GuildDataRequest.PrivateGuildsFilter filter, OnGuildDataRequestCompleteHandler handler)
		{
			GuildDataRequest request = new GuildDataRequest(GuildDataRequest.Action.Find, handler);
			request.GuildName = guildName;
			SetPrivateGuildsFilter(request, filter);
			Send(request);
		}

		/// <summary>
		/// The filter is sent as "privateGuild": -1 for All (no filter), 0 for NotPrivate, 1 for
		/// Private.
		/// </summary>
		private static void SetPrivateGuildsFilter(GuildDataRequest request, GuildDataRequest.PrivateGuildsFilter filter)
		{
			request.ApplyPrivateGuildsFilter = filter != GuildDataRequest.PrivateGuildsFilter.All;
			request.PrivateGuild = filter == GuildDataRequest.PrivateGuildsFilter.Private;
		}

		public void CreateGuild(string guildName, int emblemId, int minCrowns, bool privateGuild, int country, OnGuildDataRequestCompleteHandler handler)
		{
			GuildDataRequest request = new GuildDataRequest(GuildDataRequest.Action.Create, handler);
			request.GuildName = guildName;
			request.EmblemId = emblemId;
			request.MinCrowns = minCrowns;
			// Create sets PrivateGuild straight from the flag and never sets
			// ApplyPrivateGuildsFilter; SetPrivateGuildsFilter is used only by the two searches.
			request.PrivateGuild = privateGuild;
			request.Country = country;
			Send(request);
		}

		public void UpdateGuild(string guildName, int guildId, int emblemId, int minCrowns, bool privateGuild, int previousCountry, int country, bool warParticipation, OnGuildDataRequestCompleteHandler handler)
		{
			GuildDataRequest request = new GuildDataRequest(GuildDataRequest.Action.Update, handler);
			request.GuildName = guildName;
			request.GuildId = guildId;
			request.EmblemId = emblemId;
			request.MinCrowns = minCrowns;
			request.PrivateGuild = privateGuild;
			request.PreviousCountry = previousCountry;
			request.Country = country;
			request.WarParticipation = warParticipation;
			Send(request);
		}

		public void JoinGuild(int guildId, OnGuildDataRequestCompleteHandler handler)
		{
			GuildDataRequest request = new GuildDataRequest(GuildDataRequest.Action.Join, handler);
			request.GuildId = guildId;
			Send(request);
		}

		public void LeaveGuild(int playerId, int guildId, OnGuildDataRequestCompleteHandler handler)
		{
			// Leave, accept and guild-master leave differ only in Action, and each names both the
			// player and the guild.
			SendGuildMemberRequest(GuildDataRequest.Action.Leave, playerId, guildId, handler);
		}

		public void AcceptPlayerForGuild(int playerId, int guildId, OnGuildDataRequestCompleteHandler handler)
		{
			SendGuildMemberRequest(GuildDataRequest.Action.Accept, playerId, guildId, handler);
		}

		public void GuildMasterLeaveGuild(int playerId, int guildId, OnGuildDataRequestCompleteHandler handler)
		{
			SendGuildMemberRequest(GuildDataRequest.Action.GuildMasterLeave, playerId, guildId, handler);
		}

		private void SendGuildMemberRequest(GuildDataRequest.Action action, int playerId, int guildId, OnGuildDataRequestCompleteHandler handler)
		{
			GuildDataRequest request = new GuildDataRequest(action, handler);
			request.PlayerId = playerId;
			request.GuildId = guildId;
			Send(request);
		}

		public void SetPlayerPromotion(int playerId, int promotion, int guildId, OnGuildDataRequestCompleteHandler handler)
		{
			GuildDataRequest request = new GuildDataRequest(GuildDataRequest.Action.Promote, handler);
			request.PlayerId = playerId;
			request.promotion = promotion;
			request.GuildId = guildId;
			Send(request);
		}

		public void DisbandGuild(int guildId, OnGuildDataRequestCompleteHandler handler)
		{
			GuildDataRequest request = new GuildDataRequest(GuildDataRequest.Action.Disband, handler);
			request.GuildId = guildId;
			Send(request);
		}

		public void DonateToTheGuild(Player playerData, int guildId, int donationType, long donationValue, int donationLevel, OnGuildDataRequestCompleteHandler handler)
		{
			// The donation constructor is picked by its whole argument list; no Action is named
			// here.
			Send(new GuildDataRequest(playerData, guildId, donationType, donationValue, donationLevel, handler));
		}

		public void GetDonationTimestamps(OnGuildDataRequestCompleteHandler handler)
		{
			Send(new GuildDataRequest(GuildDataRequest.Action.DonationTimestamps, handler));
		}

		public void SetGuildMessage(int guildId, string message, OnGuildDataRequestCompleteHandler handler)
		{
			// SetGuildMessage (id, string, handler) and GetGuildMemberHallOfFame (id, handler)
			// reach different constructors by their argument types and count alone.
			Send(new GuildDataRequest(guildId, message, handler));
		}

		public void GetGuildLog(OnGuildDataRequestCompleteHandler handler)
		{
			Send(new GuildDataRequest(GuildDataRequest.Action.GetGuildLog, handler));
		}

		public void GetGuildMemberHallOfFame(int guildId, OnGuildDataRequestCompleteHandler handler)
		{
			Send(new GuildDataRequest(guildId, handler));
		}

		public void GetSeasonWinners(int guildId, OnGuildDataRequestCompleteHandler handler)
		{
			GuildDataRequest request = new GuildDataRequest(GuildDataRequest.Action.GetSeasonWinners, handler);
			request.GuildId = guildId;
			Send(request);
		}

		public void GetGuildSeasonTable(short bucketId, OnGuildDataRequestCompleteHandler handler)
		{
			GuildDataRequest request = new GuildDataRequest(GuildDataRequest.Action.GetSeasonTable, handler);
			request.bucketID = bucketId;
			Send(request);
		}

		public void GetGuildBucketList(OnGuildDataRequestCompleteHandler handler)
		{
			Send(new GuildDataRequest(GuildDataRequest.Action.GetBucketList, handler));
		}

		public void GetGuildQuestRankTable(OnGuildDataRequestCompleteHandler handler)
		{
			Send(new GuildDataRequest(GuildDataRequest.Action.GetQuestRankTable, handler));
		}

		#endregion

		#region Guild wars

		public void MakeGuildReadyForWar(int guildId, int status, OnGuildDataRequestCompleteHandler handler)
		{
			// MakeGuildReadyForWar passes an int status and GetListOfGuildsForWars a bool. That
			// type alone separates the two constructors, so a status passed as a bool, or search
			// as an int, would send the other request.
			Send(new GuildDataRequest(guildId, status, handler));
		}

		public void GetListOfGuildsForWars(int guildId, bool search, OnGuildDataRequestCompleteHandler handler)
		{
			Send(new GuildDataRequest(guildId, search, handler));
		}

		public void GetListOfGuildsForWars(int guildId, OnGuildDataRequestCompleteHandler handler)
		{
			// Without a search flag, the list is asked for with search off.
			GetListOfGuildsForWars(guildId, false, handler);
		}

		public void CreateGuildWar(int guildId, int opponentGuildId, OnGuildDataRequestCompleteHandler handler)
		{
			GuildDataRequest request = new GuildDataRequest(GuildDataRequest.Action.CreateWar, handler);
			// gid1 is the asking guild, gid2 the opponent.
			request.gid1 = guildId;
			request.gid2 = opponentGuildId;
			Send(request);
		}

		public void GetGuildWarData(int warId, int guildId, OnGuildDataRequestCompleteHandler handler)
		{
			GuildDataRequest request = new GuildDataRequest(GuildDataRequest.Action.GetWar, handler);
			request.warId = warId;
			request.GuildId = guildId;
			Send(request);
		}

		public void GetAllGuildWarsForGuild(int guildId, OnGuildDataRequestCompleteHandler handler)
		{
			GuildDataRequest request = new GuildDataRequest(GuildDataRequest.Action.GetAllWars, handler);
			request.GuildId = guildId;
			Send(request);
		}

		public void GetGuildWarMemberWarData(int guildId, OnGuildDataRequestCompleteHandler handler)
		{
			GuildDataRequest request = new GuildDataRequest(GuildDataRequest.Action.GetGuildMemberWarData, handler);
			request.GuildId = guildId;
			Send(request);
		}

		public void GetGuildWarMemberPoints(int guildId, int warId, OnGuildDataRequestCompleteHandler handler)
		{
			GuildDataRequest request = new GuildDataRequest(GuildDataRequest.Action.GetGuildWarMemberPoints, handler);
			request.GuildId = guildId;
			request.warId = warId;
			Send(request);
		}

		public void GetGuildWarSinglePoints(int guildId, int warId, int playerId, OnGuildDataRequestCompleteHandler handler)
		{
			GuildDataRequest request = new GuildDataRequest(GuildDataRequest.Action.GetGuildWarSingleMemberPoints, handler);
			request.GuildId = guildId;
			request.warId = warId;
			request.PlayerId = playerId;
			Send(request);
		}

		#endregion

		#region Guild quests

		public void GetAvaliableGuildQuests(int guildId, OnGuildQuestRequestCompleteHandler handler)
		{
			GuildQuestRequest request = CreateGuildQuestRequest(GuildQuestRequest.GET_GUILD_QUEST_LIST_METHOD_SIGNATURE, handler);
			request.m_guildId = guildId;
			Send(request);
		}

		public void StartGuildQuests(int guildId, int questId, int difficulty, OnGuildQuestRequestCompleteHandler handler)
		{
			GuildQuestRequest request = CreateGuildQuestRequest(GuildQuestRequest.START_GUILD_QUEST_METHOD_SIGNATURE, handler);
			request.m_guildId = guildId;
			request.m_questId = questId;
			request.m_difficulty = difficulty;
			Send(request);
		}

		public void CancelGuildQuests(int guildId, int questId, OnGuildQuestRequestCompleteHandler handler)
		{
			GuildQuestRequest request = CreateGuildQuestRequest(GuildQuestRequest.CANCEL_GUILD_QUEST_METHOD_SIGNATURE, handler);
			request.m_guildId = guildId;
			request.m_questId = questId;
			Send(request);
		}

		/// <summary>
		/// The reply updates the given progress in place (a new one when it is null).
		/// </summary>
		public void GetCurrentGuildQuestsProgress(int guildId, GuildQuestProgress progress, OnGuildQuestRequestCompleteHandler handler)
		{
			GuildQuestRequest request = CreateGuildQuestRequest(GuildQuestRequest.GET_CURRENT_GUILD_QUEST_PROGRESS_METHOD_SIGNATURE, handler);
			request.m_guildId = guildId;
			request.m_questProgress = progress;
			Send(request);
		}

		public void GetGuildQuestsProgress(int questId, GuildQuestProgress progress, OnGuildQuestRequestCompleteHandler handler)
		{
			GuildQuestRequest request = CreateGuildQuestRequest(GuildQuestRequest.GET_GUILD_QUEST_PROGRESS_METHOD_SIGNATURE, handler);
			// Unlike the current-progress call, this one names the quest and not the guild.
			request.m_questId = questId;
			request.m_questProgress = progress;
			Send(request);
		}

		public void GetGuildQuestsData(int questId, OnGuildQuestRequestCompleteHandler handler)
		{
			SendGuildQuestRequest(GuildQuestRequest.GET_GUILD_QUEST_DATA_METHOD_SIGNATURE, questId, handler);
		}

		public void GetGuildQuestsInfo(int questId, OnGuildQuestRequestCompleteHandler handler)
		{
			SendGuildQuestRequest(GuildQuestRequest.GET_GUILD_QUEST_INFO_METHOD_SIGNATURE, questId, handler);
		}

		public void GetGuildQuestsAttacks(int questId, OnGuildQuestRequestCompleteHandler handler)
		{
			SendGuildQuestRequest(GuildQuestRequest.GET_GUILD_QUEST_ATTACKS_LIST_METHOD_SIGNATURE, questId, handler);
		}

		public void GetGuildQuestMapsLocks(int questId, List<int> mapIds, OnGuildQuestRequestCompleteHandler handler)
		{
			GuildQuestRequest request = CreateGuildQuestRequest(GuildQuestRequest.GET_GUILD_QUEST_MAP_LOCKS_LIST_METHOD_SIGNATURE, handler);
			request.m_questId = questId;
			request.mapIds = mapIds;
			Send(request);
		}

		/// <summary>
		/// Locks are kept per map (see GetGuildQuestMapsLocks), so the map id goes out as "qmid".
		/// </summary>
		public void CancelGuildQuestMapLock(int questId, int mapId, OnGuildQuestRequestCompleteHandler handler)
		{
			GuildQuestRequest request = CreateGuildQuestRequest(GuildQuestRequest.CANCEL_GUILD_QUEST_MAP_LOCK_METHOD_SIGNATURE, handler);
			request.m_questId = questId;
			request.m_questMapId = mapId;
			Send(request);
		}

		public void GetGuildQuestsMap(int questId, int mapId, int questMapId, OnGuildQuestRequestCompleteHandler handler)
		{
			SendGuildQuestMapRequest(GuildQuestRequest.GET_GUILD_QUEST_MAP_METHOD_SIGNATURE, questId, mapId, questMapId, handler);
		}

		public void GetGuildQuestsMapForVisit(int questId, int mapId, int questMapId, OnGuildQuestRequestCompleteHandler handler)
		{
			SendGuildQuestMapRequest(GuildQuestRequest.GET_GUILD_QUEST_MAP_FOR_VISIT_METHOD_SIGNATURE, questId, mapId, questMapId, handler);
		}

		/// <summary>
		/// Sends the result of a guild quest map battle; the units used are the battle's
		/// rerecruitable troops, as for the other battle results.
		/// </summary>
		public void FinishGuildQuestsMap(int questId, int mapId, int questMapId, int guildId, long timeNow, BattleContext battle, OnGuildQuestRequestCompleteHandler handler)
		{
			GuildQuestRequest request = CreateGuildQuestRequest(GuildQuestRequest.FINISH_GUILD_QUEST_MAP_METHOD_SIGNATURE, handler);
			request.m_questId = questId;
			request.m_mapId = mapId;
			request.m_questMapId = questMapId;
			request.m_guildId = guildId;
			request.timeNow = timeNow;
			request.m_BattleContext = battle;
			// battle must not be null, because its rerecruitable troops are counted here, at call
			// time.
			request.m_numOfUnits = battle.GetRerecruitableTroopsList().Count;
			Send(request);
		}

		public void GetGuildChronicles(int guildId, OnGuildQuestRequestCompleteHandler handler)
		{
			GuildQuestRequest request = CreateGuildQuestRequest(GuildQuestRequest.GET_GUILD_QUEST_CHRONICLES_LIST_METHOD_SIGNATURE, handler);
			request.m_guildId = guildId;
			Send(request);
		}

		/// <summary>
		/// Sets only Method and the handler; each caller sets the ids its method needs, and fields
		/// it leaves alone keep their defaults.
		/// </summary>
		private static GuildQuestRequest CreateGuildQuestRequest(string method, OnGuildQuestRequestCompleteHandler handler)
		{
			GuildQuestRequest request = new GuildQuestRequest();
			request.Method = method;
			request.RequestCompletedEvent += handler;
			return request;
		}

		private void SendGuildQuestRequest(string method, int questId, OnGuildQuestRequestCompleteHandler handler)
		{
			GuildQuestRequest request = CreateGuildQuestRequest(method, handler);
			request.m_questId = questId;
			Send(request);
		}

		private void SendGuildQuestMapRequest(string method, int questId, int mapId, int questMapId, OnGuildQuestRequestCompleteHandler handler)
		{
			GuildQuestRequest request = CreateGuildQuestRequest(method, handler);
			request.m_questId = questId;
			request.m_mapId = mapId;
			request.m_questMapId = questMapId;
			Send(request);
		}

		public void GetGuildGemRewardsHelp(OnGuildGemRewardHelpRequestCompleteHandler handler)
		{
			GuildGemRewardHelpRequest request = new GuildGemRewardHelpRequest();
			request.RequestCompletedEvent += handler;
			Send(request);
		}

		#endregion

		#region Gifts and friends

		public void DonateTroops(Player playerData, Gift gift, OnGiftRequestCompleteHandler handler)
		{
			// Every gift call wraps the handler, and the GiftRequest overload is picked by the
			// arguments before it.
			Send(new GiftRequest(playerData, gift, ForGiftRequest(handler)));
		}

		public void RequestTroops(Player playerData, int troopsAmount, OnGiftRequestCompleteHandler handler)
		{
			Send(new GiftRequest(playerData, troopsAmount, ForGiftRequest(handler)));
		}

		public void UpdateGiftsData(Player playerData, OnGiftRequestCompleteHandler handler)
		{
			Send(new GiftRequest(playerData, ForGiftRequest(handler)));
		}

		public void RequestResources(List<long> playersRequestedIds, Gift.GiftType type, int amount, OnGiftRequestCompleteHandler handler)
		{
			Send(new GiftRequest(playersRequestedIds, type, amount, ForGiftRequest(handler)));
		}

		public void GetPlayerFacebookMessages(List<int> giftsToIgnore, OnGiftRequestCompleteHandler handler)
		{
			GiftRequest request = new GiftRequest(giftsToIgnore, ForGiftRequest(handler));
			// Both this call and GetPlayerRequestsQuota build the same request from the ignore
			// list and differ only in the Method set afterwards.
			request.Method = GiftRequest.GET_FACEBOOK_MESSAGES_METHOD_SIGNATURE;
			Send(request);
		}

		public void GetPlayerRequestsQuota(List<int> giftsToIgnore, OnGiftRequestCompleteHandler handler)
		{
			GiftRequest request = new GiftRequest(giftsToIgnore, ForGiftRequest(handler));
			request.Method = GiftRequest.GET_REQUESTS_QUOTA_METHOD_SIGNATURE;
			Send(request);
		}

		/// <summary>
		/// GiftRequest takes its own nested handler type, of the same signature as the global one the
		/// callers pass.
		/// </summary>
		private static GiftRequest.OnGiftRequestCompleteHandler ForGiftRequest(OnGiftRequestCompleteHandler handler)
		{
			// A null handler is passed on as null instead of being wrapped, so callers may leave
			// it out.
			return handler == null ? null : new GiftRequest.OnGiftRequestCompleteHandler(handler);
		}

		#endregion

		#region Leagues and halls of fame

		public void GetLeagueList(int leagueId, OnLeagueDataRequestCompleteHandler handler)
		{
			Send(new LeagueRequest(leagueId, handler));
		}

		public void ClaimLeagueReward(Player playerData, int reward, OnLeagueDataRequestCompleteHandler handler)
		{
			Send(new LeagueRequest(playerData, reward, handler));
		}

		public void GetHallOfFame(OnHallOfFameDataRequestCompleteHandler handler, HallOfFameDataRequest.RankingType rankingType)
		{
			// GetHallOfFame passes false as the first argument, while GetGuildHallOfFame passes
			// true together with order, guild and country.
			Send(new HallOfFameDataRequest(false, handler, rankingType));
		}

		public void GetGuildHallOfFame(OnHallOfFameDataRequestCompleteHandler handler, HallOfFameDataRequest.RankingType rankingType, HallOfFameDataRequest.RankingOrder rankingOrder, int guildId, int countryId)
		{
			Send(new HallOfFameDataRequest(true, handler, rankingType, rankingOrder, guildId, countryId));
		}

		#endregion

		#region Events, offers and codes

		public void GetSpecialEventData(OnSpecialEventRequestCompleteHandler handler)
		{
			Send(new SpecialEventRequest(handler));
		}

		/// <summary>
		/// The sale data request carries no pack: the server answers with the current offer.
		/// </summary>
		public void GetSaleData(OnSaleDataRequestCompleteHandler handler, int packId)
		{
			Send(new SaleDataRequest(handler));
		}

		/// <summary>
		/// The store's receipt of a purchase, for the server to check.
		/// </summary>
		public void VerifyInAppPurchase(InAppPurchaseRequest request, OnInAppPurchaseRequestCompleteHandler handler)
		{
			// The caller builds the request. Handlers it already added stay, and this one is added
			// after them.
			request.RequestCompletedEvent += handler;
			Send(request);
		}

		public void CloseSpecialOfferPopup(int offerId)
		{
			// No handler is attached, so the reply to closing an offer is not followed up here.
			Send(new CloseSpecialOfferPopupRequest(offerId));
		}

		public void RedeemSpecialCode(string code, System.Action<RedeemCodeRequest> handler = null)
		{
			Send(new RedeemCodeRequest(handler, code));
		}

		#endregion

		#region Logs

		public void SendNectarLogRequest(NectarLogRequest request)
		{
			// A request the caller built is sent like any other, by its own ordering type.
			Send(request);
		}

		public void SendChangelogLogRequest(Player playerData, int newsId)
		{
			Send(new ChangelogLogRequest(playerData, newsId));
		}

		public void SendConfirmationBoxLogRequest(bool enabled)
		{
			// The confirmation-box flag goes out as a GemLogRequest, with no handler.
			Send(new GemLogRequest(enabled));
		}

		#endregion
	}
}
