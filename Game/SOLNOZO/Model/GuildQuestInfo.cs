/*
 * Parses a static quest definition from a '|'-separated server string whose fields sit at fixed
 * positions 0 to 7: m_id, m_name, m_category, m_minLvl, m_experience, a '*'-separated colour set,
 * m_villages and m_strongholds. Colour handling starts from white defaults set in the constructor,
 * which are replaced only when exactly five colour parts are present; the top shine colour has its
 * alpha halved.
 */
using System;
using UnityEngine;
using SOLNOZO.Model;
namespace SOLNOZO.Model
{
	///LOGIC

	public class GuildQuestInfo
    {
		public GuildQuestInfo() 
		{
			this.m_shineTopColor = Color.white;
			this.m_shineBottomColor = Color.white;
			this.m_bannerColor = Color.white;
			this.m_circleColor = Color.white;
			this.m_textColor = Color.white;
        }
        public int m_id{ get; private set;}
        public string m_name{ get; private set;}
        public int m_category{ get; private set;}
        public int m_minLvl{ get; private set;}
        public int m_experience{ get; private set;}
        public Color m_shineTopColor{ get; private set;}
        public Color m_shineBottomColor{ get; private set;}
        public Color m_bannerColor{ get; private set;}
        public Color m_circleColor{ get; private set;}
        public Color m_textColor{ get; private set;}
        public int m_villages{ get; private set;}
        public int m_strongholds{ get; private set;}

		public static GuildQuestInfo fromString(string data)
		{
            GuildQuestInfo questInfo = new GuildQuestInfo ();

			char sep = '|';
            char colorSep = '*';

			string[] split = data.Split (sep);

            // Fields are read by absolute index, so fewer than eight fields throws
            // IndexOutOfRangeException and anything after index 7 is ignored. Numeric fields throw
            // FormatException on non-numeric text.
            questInfo.m_id = int.Parse(split[0]);
            questInfo.m_name = split[1];
            questInfo.m_category = int.Parse(split[2]);
            questInfo.m_minLvl = int.Parse(split[3]);
            questInfo.m_experience = int.Parse(split[4]);

            string colorString = split[5];
            string[] colorSplits = colorString.Split (colorSep);
            // With any other part count, all five colours stay white rather than the parse
            // failing.
            if (colorSplits.Length == 5) {
                Color topColor = WorldStats.GetColorFromString (colorSplits [0]);
                // The alpha is halved only for the top shine colour, so an alpha of 0.8 becomes
                // 0.4.
                topColor.a = topColor.a * 0.5f;
                questInfo.m_shineTopColor = topColor;
                questInfo.m_shineBottomColor = WorldStats.GetColorFromString (colorSplits [1]);
                questInfo.m_bannerColor = WorldStats.GetColorFromString (colorSplits [2]);
                questInfo.m_circleColor = WorldStats.GetColorFromString (colorSplits [3]);
                questInfo.m_textColor = WorldStats.GetColorFromString (colorSplits [4]);
            }
			questInfo.m_villages = int.Parse(split[6]);
			questInfo.m_strongholds = int.Parse(split[7]);

			return questInfo;
		}
	}
}
