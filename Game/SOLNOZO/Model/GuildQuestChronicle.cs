/*
 * Builds a read-only record of one guild quest run from a '|'-separated server string. It reads
 * identifiers, a '*'-separated five-part colour set, difficulty, the finish flag, start and end
 * times, and village and attack counts in a fixed order. The constructor starts every colour as
 * white, and they are replaced only when the colour field has exactly five parts, so a malformed
 * colour field leaves all five white instead of failing the parse. The run length in seconds is
 * derived once, at parse time, from the two parsed times.
 */
using System;
using UnityEngine;
using SOLNOZO.Model;
namespace SOLNOZO.Model
{
	///LOGIC

	public class GuildQuestChronicle
	{
		public GuildQuestChronicle()
		{
			this.m_shineTopColor = Color.white;
			this.m_shineBottomColor = Color.white;
			this.m_bannerColor = Color.white;
			this.m_circleColor = Color.white;
			this.m_textColor = Color.white;
        }
        public int m_id{ get; private set;}
        public int m_qid{ get; private set;}
        public string m_name{ get; private set;}
        public int m_experience{ get; private set;}
        public Color m_shineTopColor{ get; private set;}
        public Color m_shineBottomColor{ get; private set;}
        public Color m_bannerColor{ get; private set;}
        public Color m_circleColor{ get; private set;}
        public Color m_textColor{ get; private set;}
        public int m_difficulty{ get; private set;}
        public bool m_finished{ get; private set;}
        public DateTime m_startTime{ get; private set;}
        public DateTime m_endTime{ get; private set;}
        public int m_villagesDestroyed{ get; private set;}
        public int m_villages{ get; private set;}
        public int m_attacks{ get; private set;}

        public int m_timeInSeconds{ get; private set;}

		public static GuildQuestChronicle fromString(string data)
		{
			GuildQuestChronicle questInfo = new GuildQuestChronicle ();

			char sep = '|';
			char colorSep = '*';
			int partIndex = 0;

			string[] split = data.Split (sep);

			questInfo.m_id = int.Parse(split[partIndex++]);
			questInfo.m_qid = int.Parse(split[partIndex++]);
			questInfo.m_name = split[partIndex++];
			questInfo.m_experience = int.Parse(split[partIndex++]);

			string colorString = split[partIndex++];
			string[] colorSplits = colorString.Split (colorSep);
			// With any other part count, all five colours keep their white defaults. Each part is
			// decoded by WorldStats.GetColorFromString.
			if (colorSplits.Length == 5) {
				Color topColor = WorldStats.GetColorFromString (colorSplits [0]);
				// Only the top shine colour has its alpha halved, so a part that decodes to alpha
				// 1 is stored with alpha 0.5.
				topColor.a = topColor.a * 0.5f;
				questInfo.m_shineTopColor = topColor;
				questInfo.m_shineBottomColor = WorldStats.GetColorFromString (colorSplits [1]);
				questInfo.m_bannerColor = WorldStats.GetColorFromString (colorSplits [2]);
				questInfo.m_circleColor = WorldStats.GetColorFromString (colorSplits [3]);
				questInfo.m_textColor = WorldStats.GetColorFromString (colorSplits [4]);
			}
			questInfo.m_difficulty = int.Parse(split[partIndex++]);
			// Only the exact text "1" counts as finished; "true", "0" and an empty field all read
			// as false.
			questInfo.m_finished = split[partIndex++] == "1";
			questInfo.m_startTime = WorldStats.ParseDateTime(split[partIndex++]);
			questInfo.m_endTime = WorldStats.ParseDateTime(split[partIndex++]);

			questInfo.m_villagesDestroyed = int.Parse(split[partIndex++]);
			questInfo.m_villages = int.Parse(split[partIndex++]);
			questInfo.m_attacks = int.Parse(split[partIndex++]);

			// DateTime ticks are 100 ns, so dividing the tick difference by 10,000,000 gives whole
			// seconds, truncated toward zero. For example, a start of 10:00:00 and an end of
			// 10:02:30.7 give 150. An end earlier than the start gives a negative value.
			questInfo.m_timeInSeconds = (int)((questInfo.m_endTime.Ticks - questInfo.m_startTime.Ticks)/10000000);

			return questInfo;
		}
	}
}
