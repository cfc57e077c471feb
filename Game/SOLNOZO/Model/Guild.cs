/*
 * Models a guild and its members, parsed from delimited strings in several layouts. FromStringV01
 * reads the full layout: a '^'-separated header, then, after '#', a '%'-separated member list with
 * '^' fields per member. FromStringForWar and FromStringForSeason read short fixed '^' layouts.
 * ReadData reads back only the crowns and emblem that SerializeToStringV01 writes. The donation
 * methods map a GuildDonationStats.Type to one of three pairs of value and level fields, and the
 * war checks combine parsed fields such as currentWarId, WarEndTimeStamp and the member counts.
 */
using System;
using System.Collections.Generic;
using SOLNOZO.Utils;

namespace SOLNOZO.Model
{
	public class Guild
	{
		public int       Crowns;
		public string    Name;
		public int       Id;
		public int       EmblemId;
		public int       CachedCrowns;
		public int       MembersCount;
		public int       MembersPendingCount;
		public int       MaxMemberCount;
		public int       MinCrowns;
		public bool      PrivateGuild;
		public long      guildSizeDonations;
		public long      donationSizeDonations;
		public long      guildWarsDonations;
		public int       guildSizeDonationsLevel;
		public int       donationSizeDonationsLevel;
		public int       guildWarsDonationsLevel;
		public string    guildMessage = string.Empty;
		public List<Member> Members    = new List<Member>();
		public DateTime  ProtectionTimeStamp;
		public DateTime  CooldownTimeStamp;
		public DateTime  WarEndTimeStamp;
		/// <summary>
		/// Role values are compared with Member.guildRole; masters and officers both count toward
		/// officerCount.
		/// </summary>
		public const int GUILD_MEMBER        = 0;
		public const int GUILD_MASTER        = 1;
		public const int GUILD_OFFICER       = 2;
		public int       officerCount;
		/// <summary>
		/// Defaults to 2 and is replaced in FromStringV01 by a value derived from MaxMemberCount.
		/// </summary>
		public int       maxOfficersCount    = 2;
		public int       currentWarId;
		/// <summary>
		/// This placeholder text stays when no enemy name is parsed.
		/// </summary>
		public string    currentWarEnemyName = "name missing";
		public int       Score;
		public short     BucketID;
		public short     bucketType;
		public short     bucketSubname;
		public int       Country;
		public int       currentQuestId;
		public int       level;
		public long      experience;
		public int       readyForWarStatus;

		/// <summary>
		/// Subtracts pending members from the total: 7 members with 3 pending gives 4 active.
		/// </summary>
		public int MembersActiveCount
		{
			get
			{
				return MembersCount - MembersPendingCount;
			}
		}
		
		/// <summary>
		/// Private, so only this class's parsers use it; every field keeps its default until the
		/// parser sets it.
		/// </summary>
		Guild()
		{
		}
		
		/// <summary>
		/// Zeroes Crowns and takes the emblem from the argument.
		/// </summary>
		public Guild( int emblemId )
		{
			Crowns = 0;
			EmblemId = emblemId;
		}

		/// <summary>
		/// Set only by the parsers in this class.
		/// </summary>
		public int Rank { get; private set; }

		public int BucketAvgScore { get; private set; }

		public int BucketMaxScore { get; private set; }

		/// <summary>
		/// Converts WarEndTimeStamp's Ticks to milliseconds and compares them with the argument, so
		/// the argument must be on that same scale. A war id of zero or below means no war,
		/// whatever the timestamp says.
		/// </summary>
		public bool IsAtWar( long timeInMiliseconds )
		{
			return currentWarId > 0 && WarEndTimeStamp.Ticks / TimeSpan.TicksPerMillisecond - timeInMiliseconds > 0;
		}

		public bool IsTooSmallForWars()
		{
			// A negative BucketID, or fewer than five active members (for example 4 once pending
			// members are removed), makes the guild too small.
			return BucketID < 0 || MembersActiveCount < 5;
		}

		public bool IsParticipatingInWars
		{
			get{ return readyForWarStatus >= 1;}
		}

		/// <summary>
		/// A type without a case returns 0; BumpDonationLevel likewise changes nothing for such a
		/// type.
		/// </summary>
		public long GetDonationValue(GuildDonationStats.Type type)
		{
			switch(type)
			{
			case GuildDonationStats.Type.DONATION_SIZE: { return donationSizeDonations; }
			case GuildDonationStats.Type.GUILD_SIZE: { return guildSizeDonations; }
			case GuildDonationStats.Type.GUILD_WARS: { return guildWarsDonations; }
			}
			return 0;
		}

		public int GetDonationLevel(GuildDonationStats.Type type)
		{
			switch(type)
			{
			case GuildDonationStats.Type.DONATION_SIZE: { return donationSizeDonationsLevel; }
			case GuildDonationStats.Type.GUILD_SIZE: { return guildSizeDonationsLevel; }
			case GuildDonationStats.Type.GUILD_WARS: { return guildWarsDonationsLevel; }
			}
			return 0;
		}

		public void BumpDonationLevel(GuildDonationStats.Type type)
		{
			switch(type)
			{
			case GuildDonationStats.Type.DONATION_SIZE: { donationSizeDonationsLevel++; break; }
			case GuildDonationStats.Type.GUILD_SIZE: { guildSizeDonationsLevel++; break; }
			case GuildDonationStats.Type.GUILD_WARS: { guildWarsDonationsLevel++; break; }
			}
		}
		
		/// <summary>
		/// Writes 'Crowns|EmblemId|', the layout that ReadData reads back; FromStringV01 expects a
		/// different layout.
		/// </summary>
		public string SerializeToStringV01()
		{
			string separator = "|";
			
			string guildData = string.Empty;

			guildData += Crowns + separator;
			guildData += EmblemId + separator;
			
			return guildData;
		}
		
		public static Guild FromStringV01( string data )
		{
			Guild guild = new Guild();
			
			char separator = '#';
			string[] retData = data.Split( separator );
			int i = 0;
			
			char globalDataSeparator = '^';
			string[] globalData = retData [ i++ ].Split( globalDataSeparator );
			int index = 0;
			// The first seven header fields are mandatory; if one is missing, the index throws
			// IndexOutOfRangeException.
			guild.Id = WorldStats.ParseInt( globalData[ index++ ] );
			// TryParse leaves Crowns at 0 when the text is not a number.
			int.TryParse( globalData[ index++ ], out guild.Crowns );
			guild.Name = globalData[ index++ ];
			guild.EmblemId = WorldStats.ParseInt( globalData [ index++ ] );
			guild.MinCrowns = WorldStats.ParseInt( globalData[ index++ ] );
			guild.PrivateGuild = globalData[ index++ ] == "1";
			guild.MaxMemberCount = WorldStats.ParseInt( globalData[ index++ ] );
			// Uses integer division: MaxMemberCount 30 gives 30 / 10 + 6 = 9.
			guild.maxOfficersCount = guild.MaxMemberCount / 10 + 6;
			if ( index < globalData.Length && globalData[ index ].Length > 0 )
				int.TryParse( globalData[ index ], out guild.MembersCount );
			// index advances even when the slot is empty or absent, so later fields keep their
			// positions.
			index++;
			if ( index < globalData.Length && globalData[ index ].Length > 0 )
				int.TryParse( globalData[ index ], out guild.MembersPendingCount );
			index++;
			// From here on, each field is optional and read in a fixed order. A shorter string
			// leaves the remaining fields at their defaults, but a field in the middle cannot be
			// skipped.
			if ( index < globalData.Length )
				guild.ProtectionTimeStamp = WorldStats.ParseDateTime( globalData[ index++ ] );
			if ( index < globalData.Length )
				guild.CooldownTimeStamp = WorldStats.ParseDateTime( globalData[ index++ ] );
			if ( index < globalData.Length )
				guild.guildSizeDonations = long.Parse(globalData[ index++ ]);
			if ( index < globalData.Length )
				guild.donationSizeDonations = long.Parse(globalData[ index++ ]);
			if ( index < globalData.Length )
				guild.guildWarsDonations = long.Parse(globalData[ index++ ]);

			if ( index < globalData.Length )
				guild.guildSizeDonationsLevel = WorldStats.ParseInt(globalData[ index++ ]);
			if ( index < globalData.Length )
				guild.donationSizeDonationsLevel = WorldStats.ParseInt(globalData[ index++ ]);
			if ( index < globalData.Length )
				guild.guildWarsDonationsLevel = WorldStats.ParseInt(globalData[ index++ ]);
			
			if ( index < globalData.Length )
				guild.guildMessage = globalData[ index++ ];
			
			if ( index < globalData.Length )
				guild.Score = WorldStats.ParseInt( globalData[ index++ ] );
			if ( index < globalData.Length )
				guild.BucketID = short.Parse( globalData[ index++ ] );
			if ( index < globalData.Length )
				guild.CachedCrowns = WorldStats.ParseInt( globalData[ index++ ] );
			if ( index < globalData.Length )
				guild.currentWarId = WorldStats.ParseInt( globalData[ index++ ] );
			if ( index < globalData.Length )
				guild.Rank = WorldStats.ParseInt( globalData[ index++ ] );
			if ( index < globalData.Length )
				guild.bucketType = short.Parse( globalData[ index++ ] );
			if ( index < globalData.Length )
				guild.bucketSubname = short.Parse( globalData[ index++ ] );
			if ( index < globalData.Length )
				guild.Country = WorldStats.ParseInt( globalData[ index++ ] );
			if ( index < globalData.Length )
				guild.BucketAvgScore = WorldStats.ParseInt( globalData[ index++ ] );
			if ( index < globalData.Length )
				guild.BucketMaxScore = WorldStats.ParseInt( globalData[ index++ ] );

			if ( index < globalData.Length )
				guild.currentQuestId = WorldStats.ParseInt( globalData[ index++ ] );
			
			if ( index < globalData.Length )
				guild.experience = WorldStats.ParseLong( globalData[ index++ ] );
			if ( index < globalData.Length )
				guild.level = WorldStats.ParseInt( globalData[ index++ ] );
			
			if ( index < globalData.Length )
				guild.readyForWarStatus = WorldStats.ParseInt( globalData[ index++ ] );

			if ( index < globalData.Length )
				guild.currentWarEnemyName = globalData[ index++ ];
			
			if ( index < globalData.Length )
				guild.WarEndTimeStamp = WorldStats.ParseDateTime( globalData[ index++ ] );
			
			// The member section after '#' is optional.
			if ( i < retData.Length )
			{
				char memberSeparator = '%';
				// RemoveEmptyEntries drops empty member strings, such as one left by a trailing
				// '%'.
				string[] membersData = 
					retData [ i++ ].Split( new char[] { memberSeparator }, StringSplitOptions.RemoveEmptyEntries );
				
				for ( int j = 0; j < membersData.Length; ++j )
				{
					char primarySeparator = '^';
					string[] memberData = membersData[ j ].Split( primarySeparator );
					Member member = new Member();
					int x = 0;
					// The first eight member fields are mandatory.
					member.id = int.Parse( memberData[ x++ ] );
					member.crowns = int.Parse( memberData[ x++ ] );
					member.name = memberData[ x++ ];
					member.guildRole = int.Parse( memberData[ x++ ] );
					if ( member.guildRole == GUILD_OFFICER || member.guildRole == GUILD_MASTER )
						guild.officerCount++;
					member.guildCrowns = int.Parse( memberData[ x++ ] );
					member.honorLevel = int.Parse( memberData[ x++ ] );
					member.leagueType = int.Parse( memberData[ x++ ] );
					member.updateTimestamp = WorldStats.ParseDateTime( memberData[ x++ ] );
					// The ninth field is an optional troop request count, and every field after it
					// is read as a donater id.
					if ( memberData.Length > x )
						member.requestedTroopsNumber = int.Parse( memberData[ x++ ] );
					while (memberData.Length > x)
						member.donaters.Add(int.Parse(memberData[x++]));
						
					guild.Members.Add( member );
				}
			}
			
			return guild;
		}
		
		public static Guild FromStringForWar( string text )
		{
			char primarySeparator = '^';
			string[] retData = text.Split( primarySeparator );
			int i = 0;
			
			// The first field is the emblem id, passed to the constructor; all eleven fields are
			// mandatory.
			Guild guild = new Guild( int.Parse( retData[ i++ ] ) );
			guild.Id = int.Parse( retData[ i++ ] );
			guild.Name = retData[ i++ ];
			guild.Score = int.Parse( retData[ i++ ] );
			guild.BucketID = short.Parse( retData[ i++ ] );
			guild.bucketType = short.Parse( retData[ i++ ] );
			guild.bucketSubname = short.Parse( retData[ i++ ] );
			guild.MembersCount = int.Parse( retData[ i++ ] );
			guild.MaxMemberCount = int.Parse( retData[ i++ ] );
			guild.MembersPendingCount = int.Parse( retData[ i++ ] );
			guild.Rank = int.Parse( retData[ i++ ] );
			
			return guild;
		}

		public static Guild FromStringForSeason( string text )
		{
			char primarySeparator = '^';
			string[] retData = text.Split( primarySeparator );
			int i = 0;
			
			// Same idea as FromStringForWar, with nine mandatory fields starting with the emblem
			// id.
			Guild guild = new Guild( int.Parse( retData [ i++ ] ) );
			guild.Id = int.Parse( retData [ i++ ] );
			guild.Name = retData [ i++ ];
			guild.Score = int.Parse( retData [ i++ ] );
			guild.currentWarId = int.Parse( retData [ i++ ] );
			guild.ProtectionTimeStamp = WorldStats.ParseDateTime( retData [ i++ ] );
			guild.CooldownTimeStamp = WorldStats.ParseDateTime( retData [ i++ ] );
			guild.currentWarEnemyName = retData [ i++ ];
			guild.readyForWarStatus = int.Parse( retData [ i++ ] );
			
			return guild;
		}
		
		public void ReadData( string data )
		{
			char dataSeparator = '|';
			string[] guildData = data.Split( dataSeparator );
			// Fewer than two pieces leaves the guild unchanged.
			if ( guildData.Length < 2 )
				return;
			
			int i = 0;

			Crowns = int.Parse( guildData[ i++ ] );
			EmblemId = int.Parse( guildData [ i++ ] );
		}
		
		/// <summary>
		/// One row of FromStringV01's member list; donaters collects the trailing id fields.
		/// </summary>
		public class Member
		{
			public int      id;
			public string   name;
			public int      crowns;
			public int      guildRole;
			public int      leagueType;
			public int      guildCrowns;
			public int      honorLevel;
			public int      requestedTroopsNumber;
			public DateTime updateTimestamp;
			public List<int> donaters = new List<int>();
			public bool     warBanned;
		}
	}
}
