/*
 * Models a gift or guild notice exchanged between players and converts it to and from delimited
 * strings. Each gift's type-specific payload lives in the gift string as '_'-separated fields. The
 * static Serialize* helpers build those payloads, and DeserializeGiftString fills the typed fields
 * back from them according to type. Whole gifts travel as '|'-separated records through
 * SerializeToStringV01 and FromStringV01, and lists of gifts or accepted ids are joined with '^'.
 * FromStringV01 must set type before it calls DeserializeGiftString, because the type alone
 * selects the payload layout.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SOLNOZO.Helpers;

namespace SOLNOZO.Model
{
	public class Gift
	{
		public enum GiftType
		{
			TroopsDonation,
			GuildLeagueEnd,
			BeerGift,
			GoldGift,
			MysteryGift,
			BeerRequest,
			GoldRequest,
			GuildWarEnd,
			GuildWarStart,
			BonusGift,
			GuildmateBonusGift,
			GuildQuestEnd,
			GuildQuestStart,
			None
		}

		/// <summary>
		/// Sender ids of zero or below mark gifts that do not come from a player; GetSenderType
		/// maps those ids to these members, and None (1) stands for every other id.
		/// </summary>
		public enum SenderType
		{
			None             = 1,
			LinkedGift       = 0,
			ShopGift         = -1,
			SpecialOfferGift = -2,
			QuestAlvissFix   = -5
		}
		
		/// <summary>
		/// The three ids stay at -1 until the constructor or FromStringV01 sets them.
		/// </summary>
		public int              senderId       = -1;
		public int              recipientId    = -1;
		public int              giftId         = -1;
		/// <summary>
		/// Raw type-specific payload; DeserializeGiftString splits it on '_' to fill the fields
		/// below.
		/// </summary>
		public string           gift           = string.Empty;
		public string           senderName     = string.Empty;
		public bool             Claimed        { get; set; }
		public bool             accepted;
		public int              troopsAmount;
		public GiftType         type;            
		public Dictionary<int, int> troops                = new Dictionary<int, int>();
		public int              resourceAmount;
		public int              baseResourceAmount;
		public Bonus[]          bonuses;
		public int              guildPlace;
		public int              warId;
		public int              gid;
		public int              trumpetersCount;
		public string           guildName;
		public int              guildEmblemId;
		/// <summary>
		/// Defaults to 1 and is overwritten only by a GuildLeagueEnd payload that has all four
		/// fields.
		/// </summary>
		public int              bucketType      = 1;
		public long             senderFBID      = -1;
		public long             recipientFBID   = -1;
		public DateTime         timestamp;
		public int              difficulty;
		public int              destroyedIslands;
		public int              allIslands;
		public int              attacksCount;
		public int              experienceReward;
		public int              timeInSeconds;
		public int              questId;
		public bool             win;

		public Gift() {}
		
		public Gift( int senderId, int recipientId, string gift, GiftType type )
		{
			this.senderId = senderId;
			this.recipientId = recipientId;
			this.gift = gift;
			this.type = type;
		}

		/// <summary>
		/// Returns text made of {key} tokens rather than final words. For a troop donation, each
		/// troops entry appends its count and a {Troop_Name_id} token, so troops {3:10} with an
		/// empty senderName gives '{gift_received} 10x {Troop_Name_3} '. Types other than the three
		/// handled here return an empty string.
		/// </summary>
		public string GetDisplayString()
		{
			if ( this.type == GiftType.TroopsDonation )
			{
				string retText = String.Empty;
				if ( senderName.Length > 0 )
				{
					retText = this.senderName + " {gift_sent_you} ";
				}
				else
				{
					retText = "{gift_received} ";
				}
				
				foreach ( KeyValuePair < int, int > depositInfo in this.troops )
				{
					retText += depositInfo.Value.ToString() + "x" + " {Troop_Name_"  +depositInfo.Key + "} ";
				}
				
				return retText;
			}
			else if ( this.type == GiftType.GuildLeagueEnd )
			{
				// guildPlace -1 selects the war-end key; 0, 1 and 2 are the top three places; any
				// other value uses the shared key for the rest.
				switch ( this.guildPlace)
				{
					case -1 : return "{gift_war_end}";
					case 0 : return "{gift_guild_1st}";
					case 1 : return "{gift_guild_2nd}";
					case 2 : return "{gift_guild_3rd}";
					default : return "{gift_guild_rest}";
				}
			}
			else if (this.type == GiftType.BonusGift)
			{
				return senderName;
			}
			return string.Empty;
		}

		/// <summary>
		/// True only while the gift is not yet accepted and is a beer, gold or mystery gift or a
		/// beer or gold request.
		/// </summary>
		public bool IsMessageToAccept()
		{
			return !accepted && (this.type == GiftType.BeerGift ||
				this.type == GiftType.GoldGift ||
				this.type == GiftType.MysteryGift ||
				this.type == GiftType.BeerRequest ||
				this.type == GiftType.GoldRequest);
		}

		public bool IsRequest()
		{
			return this.type == GiftType.BeerRequest || this.type == GiftType.GoldRequest;
		}
		
		public long GetGuildmateBonusTimeLeftInSeconds()
		{
			// Counts down a window of 1209600 seconds (14 days) from timestamp, whose Ticks are
			// converted to whole seconds. The result goes to zero or below once the window has
			// passed, and IsGuildmateBonusAvailable treats that as expired.
			return 1209600L - (GameManager.GetTimeNowInSeconds() - timestamp.Ticks / TimeSpan.TicksPerMillisecond / 1000);
		}

		public bool IsGuildmateBonusAvailable()
		{
			return GetGuildmateBonusTimeLeftInSeconds() > 0;
		}
		
		public SenderType GetSenderType()
		{
			// Only ids of zero or below that match a declared member are mapped: -1 gives ShopGift
			// and -5 gives QuestAlvissFix, while -3 and every positive id give None.
			if (this.senderId <= 0 && Enum.IsDefined(typeof(SenderType), this.senderId) )
			{
				return (SenderType) senderId;
			}
			
			return SenderType.None;
		}
		
		/// <summary>
		/// Every field is followed by '_', including the last, so the payload ends in an empty
		/// field that the GuildWarStart branch of DeserializeGiftString never reads.
		/// </summary>
		public static string SerializeGiftGuildWarStart( int warId, string guildId, int trumpetersCount, string guildName )
		{
			string separator = "_";

			string giftString = string.Empty;
			giftString += warId + separator;
			giftString += guildId + separator;
			giftString += trumpetersCount + separator;
			giftString += guildName + separator;

			return giftString;
		}

		/// <summary>
		/// The trailing '_' leaves an empty last field; DeserializeGiftString reads resourceAmount
		/// only when that slot is present and non-empty.
		/// </summary>
		public static string SerializeGiftWarEnd( int warId, int guildId, int resourceAmount )
		{
			String separator = "_";
			
			string giftString = string.Empty;
			giftString += warId + separator;
			giftString += guildId + separator;
			giftString += resourceAmount + separator;
			
			return giftString;
		}
		
		/// <summary>
		/// Builds the TroopsDonation layout: the sender name, then a '_id_count' pair per entry.
		/// For example, {3:10, 7:2} enumerated in that order gives 'name_3_10_7_2'.
		/// </summary>
		public static string SerializeGiftTroopsString( Dictionary < int, IntProtected > troops, string senderName )
		{			
			string separator = "_";
			
			string giftString = string.Empty;
			giftString += senderName;
			foreach ( KeyValuePair < int, IntProtected > depositInfo in troops )
			{
				giftString += separator + depositInfo.Key  + separator +  depositInfo.Value.Get();
			}
			
			return giftString;
		}

		/// <summary>
		/// Builds the GuildLeagueEnd layout; leagueType goes into the fourth field, which the
		/// parser stores as bucketType.
		/// </summary>
		public static string SerializeEndOfSeasonMessageString( int place, int amount, int baseAmount, int leagueType)
		{			
			string separator = "_";
			
			string giftString = string.Empty;
			giftString += place + separator;
			giftString += amount + separator;
			giftString += baseAmount + separator;
			giftString += leagueType;

			return giftString;
		}
		
		/// <summary>
		/// Builds the layout that the BeerGift and GoldGift branches read: amount, then sender id.
		/// </summary>
		public static string SerializeResourceGiftString( int amount, long fbid )
		{			
			string separator = "_";
			
			string giftString = string.Empty;
			giftString += amount + separator;
			giftString += fbid;
			
			return giftString;
		}

		/// <summary>
		/// Builds the layout that the request branches read: amount, sender id, then recipient id.
		/// </summary>
		public static string SerializeResourceRequestString( int amount, long senderFBID, long recipientFBID )
		{
			string separator = "_";
			
			string giftString = string.Empty;
			giftString += amount + separator;
			giftString += senderFBID + separator;
			giftString += recipientFBID;
			
			return giftString;
		}

		/// <summary>
		/// time is written as a long but read back with int.Parse into timeInSeconds, so a value
		/// outside the int range makes parsing throw OverflowException. win is encoded as '1' or
		/// '0'.
		/// </summary>
		public static string SerializeGuildQuestEndString(int questId, long time, int destroyedIslands, int allIslands, int attacksCount, int experienceReward, bool win, int difficulty) 
		{
			string separator = "_";
			
			string giftString = string.Empty;
			giftString += questId + separator;
			giftString += time + separator;
			giftString += destroyedIslands + separator;
			giftString += allIslands + separator;
			giftString += attacksCount + separator;
			giftString += experienceReward + separator;
			giftString += ( win ? "1" : "0" ) + separator;
			giftString += difficulty;
			return giftString;
		}

		public static string SerializeGuildQuestStartString(int questId, int guildId) 
		{
			string separator = "_";
			
			string giftString = string.Empty;
			giftString += questId + separator;
			giftString += guildId;
			return giftString;
		}
		
		/// <summary>
		/// Turns a request into the payload of the matching gift. Beer and gold share the same
		/// 'amount_fbid' layout, and GetTypeFromRequest supplies the gift type to pair with it. Any
		/// other type gives an empty string.
		/// </summary>
		public static string SerializeStringFromRequest( Gift request, long fbid )
		{
			if ( request.type == GiftType.BeerRequest )
			{
				return SerializeResourceGiftString( request.resourceAmount, fbid );
			}
			else if ( request.type == GiftType.GoldRequest )
			{
				return SerializeResourceGiftString( request.resourceAmount, fbid );
			}
			return string.Empty;
		}

		/// <summary>
		/// Totals returned by GetAcceptedCraftingTokens.
		/// </summary>
		public struct GetCraftingTokensOutput
		{
			public int HeroItemTokens;
			public int ArtifactTokens;
		}

		public static GiftType GetTypeFromRequest( Gift request )
		{
			if ( request.type == GiftType.BeerRequest )
			{
				return GiftType.BeerGift;
			}
			else if ( request.type == GiftType.GoldRequest )
			{
				return GiftType.GoldGift;
			}
			return GiftType.None;
		}


		/// <summary>
		/// Fills typed fields from gift.gift according to gift.type; types without a branch, such
		/// as MysteryGift, are left unparsed. A missing mandatory field throws
		/// IndexOutOfRangeException and a non-numeric one throws FormatException; both propagate to
		/// the caller.
		/// </summary>
		public static void DeserializeGiftString( Gift gift )
		{
			char separator = '_';
			string[] retData = gift.gift.Split( separator );
			int i = 0;
			// Reset so that troopsAmount sums only this payload's counts.
			gift.troopsAmount = 0;
			if ( gift.type == GiftType.TroopsDonation )
			{
				gift.senderName = retData [ i++ ];
				// Pairs start after the name: 'name_3_10_7_2' gives troops {3:10, 7:2} and
				// troopsAmount 12. A repeated troop id makes Dictionary.Add throw.
				for ( int j = i; j < retData.Length; j += 2 )
				{
					gift.troops.Add(  int.Parse( retData [ j ] ) , int.Parse( retData [ j + 1 ] ) );
					gift.troopsAmount += int.Parse( retData [ j + 1 ] );
				}
			}
			else if ( gift.type == GiftType.GuildLeagueEnd )
			{
				gift.guildPlace = int.Parse( retData [ i++ ] );
				gift.resourceAmount = int.Parse( retData [ i++ ] );
				// A two-field payload has no base amount or bucket type, so the base falls back to
				// resourceAmount and bucketType keeps its default.
				if ( retData.Length > i )
				{
					gift.baseResourceAmount = int.Parse( retData [ i++ ] );
					gift.bucketType = int.Parse( retData [ i++ ] );
				}
				else
					gift.baseResourceAmount = gift.resourceAmount;
			}
			else if ( gift.type == GiftType.BeerGift || gift.type == GiftType.GoldGift )
			{
				gift.resourceAmount = int.Parse( retData [ i++ ] );
				gift.senderFBID = long.Parse( retData [ i++ ] );
			}
			else if ( gift.type == GiftType.BeerRequest || gift.type == GiftType.GoldRequest )
			{
				gift.resourceAmount = int.Parse( retData [ i++ ] );
				gift.senderFBID = long.Parse( retData [ i++ ] );
				gift.recipientFBID = long.Parse( retData [ i++ ] );
			}
			else if (  gift.type == GiftType.GuildWarEnd )
			{
				gift.warId = int.Parse( retData [ i++ ] );
				gift.gid = int.Parse( retData [ i++ ] );
				// '5_9_120_' gives resourceAmount 120, while '5_9_' splits into a trailing empty
				// field and gives 0.
				if ( retData.Length > i && !string.IsNullOrEmpty( retData[ i ] ) )
				{
					gift.resourceAmount = int.Parse( retData[ i++ ] );
				}
				else
					gift.resourceAmount = 0;
			}
			else if (  gift.type == GiftType.GuildWarStart )
			{
				gift.warId = int.Parse( retData [ i++ ] );
				gift.gid = int.Parse( retData [ i++ ] );
				gift.trumpetersCount = int.Parse( retData [ i++ ] );
				gift.guildName = retData[ i++ ];
			}
			else if ( gift.type == GiftType.BonusGift )
			{
				// Every field except the last is a bonus and the last is the sender name, so
				// 'b1_b2_name' yields two bonuses.
				gift.bonuses = new Bonus[ retData.Length - i - 1 ];
				try
				{
					for ( int j = 0; j < gift.bonuses.Length; ++j )
					{
						gift.bonuses[ j ] = Bonus.FromString( retData[ i++ ] );
					}
				}
				catch
				{
					// If any bonus fails to parse, all bonuses are dropped and the failure is
					// logged with the player id and gift id. i then jumps to the last field, so
					// the sender name is still read.
					gift.bonuses = null;					
					StringBuilder credentials = new StringBuilder();

					credentials.Append("Old Gift set to null Player: ");
					credentials.Append(GameManager.Instance.GetNetworkManager().GetAuthToken().UserID);

					credentials.Append(" - gift id: ");
					credentials.Append(gift.giftId);

					GameManager.Instance.SendCustomLog(credentials.ToString(), null);
					i = retData.Length - 1;
				}
				gift.senderName = retData[ i++ ];
			}
			else if ( gift.type == GiftType.GuildmateBonusGift )
			{
				// The last four fields are sender name, guild name, emblem id and timestamp; all
				// fields before them are bonuses.
				gift.bonuses = new Bonus[ retData.Length - i - 4 ];
				try
				{
					for ( int j = 0; j < gift.bonuses.Length; ++j )
					{
						gift.bonuses[ j ] = Bonus.FromString( retData[ i++ ] );
					}
				}
				catch
				{
					gift.bonuses = null;					
					StringBuilder credentials = new StringBuilder();
					
					credentials.Append("Old Gift set to null Player: ");
					credentials.Append(GameManager.Instance.GetNetworkManager().GetAuthToken().UserID);
					
					credentials.Append(" - gift id: ");
					credentials.Append(gift.giftId);
					
					GameManager.Instance.SendCustomLog(credentials.ToString(), null);
					// Moving to the fourth-from-last field keeps the trailing four fields readable
					// after a bonus fails.
					i = retData.Length - 4;
				}
				gift.senderName = retData[ i++ ];
				gift.guildName = retData[ i++ ];
				gift.guildEmblemId = int.Parse( retData [ i++ ] );
				gift.timestamp = WorldStats.ParseDateTime(retData [ i++ ]);
			}
			else if ( gift.type == GiftType.GuildQuestEnd )
			{
				gift.questId = int.Parse( retData [ i++ ] );
				gift.timeInSeconds = int.Parse( retData [ i++ ] );
				gift.destroyedIslands = int.Parse( retData [ i++ ] );
				gift.allIslands = int.Parse( retData [ i++ ] );
				gift.attacksCount = int.Parse( retData [ i++ ] );
				gift.experienceReward = int.Parse( retData [ i++ ] );
				// Only the exact text "1" counts as a win.
				gift.win = retData [ i++ ] == "1";
				gift.difficulty = int.Parse( retData [ i++ ] );
			}
			else if ( gift.type == GiftType.GuildQuestStart )
			{
				gift.questId = int.Parse( retData [ i++ ] );
				gift.gid = int.Parse( retData [ i++ ] );
			}
		}

		/// <summary>
		/// Each record already ends with '|' and then gets a '^', so the result ends with '^';
		/// DeserializeGifts drops the empty piece that follows it.
		/// </summary>
		public static string SerializeGifts( List<Gift> gifts )
		{
			char separatorG = '^';
			
			string retData = string.Empty;
			
			foreach ( Gift gift in gifts)
			{
				retData = retData + gift.SerializeToStringV01() + separatorG;
			}
			return retData;
		}

		/// <summary>
		/// Writes only accepted ids, each followed by '^'; DeserializeAcceptedGiftsIds reverses
		/// this.
		/// </summary>
		public static string SerializeAcceptedGiftsIds( List<Gift> gifts )
		{
			string separatorG = "^";
			
			string retData = string.Empty;
			
			foreach ( Gift gift in gifts)
			{
				if( gift.accepted == true )
				{
					retData = retData + gift.giftId.ToString() + separatorG;
				}
			}
			return retData;
		}
		
		/// <summary>
		/// Counts tokens only from accepted BonusGift entries whose bonuses parsed. Each craft
		/// bonus adds its Amount to the matching total, and other bonus kinds are ignored.
		/// </summary>
		public static GetCraftingTokensOutput GetAcceptedCraftingTokens( List<Gift> gifts )
		{
			GetCraftingTokensOutput result = new GetCraftingTokensOutput();
			foreach ( Gift gift in gifts )
			{
				if ( gift.accepted == true && gift.type == GiftType.BonusGift && gift.bonuses != null )
				{
					foreach ( Bonus bonus in gift.bonuses )
					{
						FreeHeroItemCraftBonus heroItemCraftBonus = bonus as FreeHeroItemCraftBonus;
						if ( heroItemCraftBonus != null )
						{
							result.HeroItemTokens += heroItemCraftBonus.Amount;
						}
						else
						{
							FreeArtifactCraftBonus artifactCraftBonus = bonus as FreeArtifactCraftBonus;
							if ( artifactCraftBonus != null )
							{
								result.ArtifactTokens += artifactCraftBonus.Amount;
							}
						}
					}
				}
			}
			return result;
		}
		
		public static List<int> DeserializeAcceptedGiftsIds( string giftsString )
		{
			char separator = '^';
			List<int> gifts = new List<int>();
			string[] strs = giftsString.Split( separator );
			foreach ( string str in strs )
			{
				// Skips empty pieces, including the one after the trailing '^'.
				if ( str.Length >= 1 )
					gifts.Add( int.Parse( str ) );
			}
			return gifts;
		}

		public static List< Gift > DeserializeGifts(string giftsString, List<int> giftsToIgnore)
		{
			char separator = '^';
			List<Gift> gifts = new List<Gift>();
			string[] strs = giftsString.Split( separator );
			foreach ( string str in strs )
			{
				// Pieces of length one or less are skipped, which drops the trailing empty piece.
				// Each kept gift is fully parsed before the ignore list is checked, so a payload
				// that fails to parse throws even if its id is ignored.
				if ( str.Length > 1 )
				{
					Gift giftTmp = Gift.FromStringV01(str);
					
					if(giftsToIgnore == null || !giftsToIgnore.Contains(giftTmp.giftId))
					{
						gifts.Add(giftTmp);
					}
				}
			}
			return gifts;
		}

		/// <summary>
		/// Record layout: id|sender|recipient|type number|payload|, where the payload keeps its own
		/// '_' fields.
		/// </summary>
		public string SerializeToStringV01()
		{
			string separator = "|";
			
			string giftString = string.Empty;
			giftString += giftId + separator;
			
			giftString += senderId  + separator;
			
			giftString += recipientId + separator;
			
			giftString += (int)type + separator;
			
			giftString += gift + separator;

			return giftString;
		}
		
		public static Gift FromStringV01(string data )
		{
			Gift gift = new Gift();
			
			char separator = '|';
			string[] retData = data.Split( separator );
			int i = 0;
			
			gift.giftId = int.Parse( retData [ i++ ] );
			gift.senderId = int.Parse( retData [ i++ ] );
			gift.recipientId = int.Parse( retData [ i++ ] );
			// The type is stored as its numeric enum value, so reordering GiftType changes how
			// stored records are read.
			gift.type = ( GiftType ) int.Parse( retData [ i++ ] );
			gift.gift = retData [ i++ ];
			// This call must come after type is set, because the type selects the payload branch.
			DeserializeGiftString( gift );

			return gift;
		}
	}
}
