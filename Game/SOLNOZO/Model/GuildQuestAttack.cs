/*
 * Turns one '|'-separated server record into an immutable attack entry, reading the fields in a
 * fixed order and parsing the timestamp with WorldStats.ParseDateTime.
 */
using System;
using UnityEngine;
using SOLNOZO.Model;
namespace SOLNOZO.Model
{
	///LOGIC

	public class GuildQuestAttack
	{
		public GuildQuestAttack()
		{
		}
		public int m_mId{get; private set;}
		public int m_pId{get; private set;}
		public DateTime m_timestamp{ get; private set;}
		public int m_percentage{ get; private set;}
		public string m_name{ get; private set;}

		public static GuildQuestAttack FromString(string data)
		{
			GuildQuestAttack guildQuestAttack = new GuildQuestAttack ();

			char sep = '|';
			int partIndex = 0;

			string[] split = data.Split (sep);

			// m_pId is read before m_mId even though the properties are declared the other way
			// round. Fewer than five fields throws IndexOutOfRangeException, a non-numeric number
			// field throws FormatException, and extra fields are ignored.
			guildQuestAttack.m_pId = int.Parse(split[partIndex++]);
			guildQuestAttack.m_mId = int.Parse(split[partIndex++]);
			guildQuestAttack.m_timestamp = WorldStats.ParseDateTime(split[partIndex++]);
			guildQuestAttack.m_percentage = int.Parse(split[partIndex++]);
			guildQuestAttack.m_name = split[partIndex++];

			return guildQuestAttack;
		}
	}
}
