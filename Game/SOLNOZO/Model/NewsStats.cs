/*
 * Describes news entries. Each has an id, a button action type, a shop position, a cooldown, an
 * order, a picture, and per-language titles, texts, font sizes and an optional parameter. Load
 * reads a tab-separated table whose first line is a version string, kept in the static VERSION,
 * and whose second line is a header; it builds one instance per later row. The getters pick the
 * array slot for LanguageHelper's current language and fall back to slot 0 when that language has
 * no slot.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace SOLNOZO.Model {

	/// <summary>
	/// News stats, will hold the information to about the news displayed on the loading screen, etc.
	/// </summary>
	public class NewsStats	
	{
		/// <summary>
		/// The type column is compared with these values. GOTO_ADDRESS also changes how the title
		/// column is parsed.
		/// </summary>
		public const int HIDE_BUTTON   = -1;
		public const int SHOW_TOWNHALL = 0;
		public const int SHOW_DEFENCES = 1;
		public const int SHOW_ARMY     = 2;
		public const int SHOW_TAVERN   = 3;
		public const int SHOW_GUILD    = 4;
		public const int SHOW_HERO_THRONE = 5;
		public const int SHOW_ASGARD_GATE = 6;
		public const int SHOW_CRAFTING    = 7;
		public const int GOTO_APPSTORE    = 8;
		public const int SHOW_MISSIONS    = 9;
		public const int SHOW_NECTAR_TAVERN = 10;
		public const int POINT_AT_ORGANIZE = 11;
		public const int POINT_AT_ONLINE_BONUS = 12;
		public const int SHOW_ATTACK_PANEL = 13;
		public const int SHOW_QUEST = 14;
		public const int SHOW_SECOND_FORGE = 15;
		public const int SHOW_WALLBREAKER_SPECIALTARGET = 16;
		public const int SHOW_SEASONS = 17;
		public const int SHOW_ARTIFACT_CRAFTING = 18;
		public const int SHOW_RESOURCES = 19;
		public const int GOTO_ADDRESS = 20;
		public const int SHOW_ANY_CRAFTING = 21;
		public const int SHOW_HERO_THRONE_IN_VILLAGE = 22;
		public const int SHOW_ACTIVITIES_PANEL = 23;
		public const int SHOW_FORGE = 24;
		public const int SHOW_WARS = 25;

		/// <summary>
		/// The same button actions under the names the news popup uses.
		/// </summary>
		public enum EnumOptions
		{
			/// <summary>
			/// Each member takes the value of the matching constant above, so casting a type value
			/// to EnumOptions gives the named member.
			/// </summary>
			SHOW_ME_NONE = HIDE_BUTTON,
			SHOW_ME_TOWNHALL = SHOW_TOWNHALL,
			SHOW_ME_DEFENSE = SHOW_DEFENCES,
			SHOW_ME_BARRACK = SHOW_ARMY,
			SHOW_ME_TAVERN = SHOW_TAVERN,
			SHOW_ME_GUILD = SHOW_GUILD,
			SHOW_ME_ARMY = SHOW_HERO_THRONE,
			SHOW_ME_ASGARD = SHOW_ASGARD_GATE,
			SHOW_ME_CRAFTING = SHOW_CRAFTING,
			SHOW_ME_WEB = GOTO_APPSTORE,
			SHOW_ME_ACHIEVEMENT = SHOW_MISSIONS,
			SHOW_ME_GVG = SHOW_NECTAR_TAVERN,
			SHOW_ME_CAMP = POINT_AT_ORGANIZE,
			SHOW_ME_ONLINE_BONUS = POINT_AT_ONLINE_BONUS,
			SHOW_ME_ATTACK = SHOW_ATTACK_PANEL,
			SHOW_ME_QUEST = SHOW_QUEST,
			SHOW_ME_SECOND_FORGE = SHOW_SECOND_FORGE,
			SHOW_ME_WALLBREAKER_TARGET_MODE = SHOW_WALLBREAKER_SPECIALTARGET,
			SHOW_ME_GUILD_CAMPAIGN = SHOW_SEASONS,
			SHOW_ME_ARTIFACTS = SHOW_ARTIFACT_CRAFTING,
			SHOW_ME_RESOURCE_SHOP = SHOW_RESOURCES,
			SHOW_ME_WEBSITE = GOTO_ADDRESS,
			SHOW_ME_DOUBLE = SHOW_ANY_CRAFTING,
			SHOW_ME_HERO_TRAINING = SHOW_HERO_THRONE_IN_VILLAGE,
			SHOW_ME_ACTIVITES = SHOW_ACTIVITIES_PANEL,
			SHOW_ME_FORGE = SHOW_FORGE,
			SHOW_ME_GUILD_WARS = SHOW_WARS
		}

		/// <summary>
		/// Every Load call sets this from the trimmed first line, so the last table loaded wins.
		/// </summary>
		public static string VERSION {get; private set;}


        private int id;
		private int type;
		private int positionInShop;
		private int cooldown;
		private int order;
		private string picName;
		
		private short numOfLanguages;

		private string[] title;
		private string[] text;
		
		private float[] titleSize;
		private float[] textSize;
		
		private string[] parameter;

		public NewsStats ()
		{


		}

		/// <summary>
		/// Hides object.GetType(). Through a NewsStats reference this returns the int action type,
		/// but a call through an object reference still returns the runtime Type.
		/// </summary>
		public int GetType()
		{
			return type;
		}
		
		public int GetPositionInShop()
		{
			return positionInShop;
		}
		
		public int GetCooldown()
		{
			return cooldown;
		}
		
		public int GetOrder()
		{
			return order;
		}
		
		/// <summary>
		/// The current language is cast to short and used as an index. Any language beyond the
		/// loaded blocks falls back to slot 0.
		/// </summary>
		public string GetText()
		{
			if((short)LanguageHelper.Instance.CurrentLanguage<text.Length)
			{

				return text[(short)LanguageHelper.Instance.CurrentLanguage];
			}
			else
			{
				return text[0];
			}
		}
		
		public string GetTitle()
		{
			if((short)LanguageHelper.Instance.CurrentLanguage<title.Length)
			{

				return title[(short)LanguageHelper.Instance.CurrentLanguage];
			}
			else
			{
				return title[0];
			}
		}
		
		public float GetTextSize()
		{
			if((short)LanguageHelper.Instance.CurrentLanguage<textSize.Length)
			{

				return textSize[(short)LanguageHelper.Instance.CurrentLanguage];
			}
			else
			{
				return textSize[0];
			}
		}
		
		public float GetTitleSize()
		{
			if((short)LanguageHelper.Instance.CurrentLanguage<titleSize.Length)
			{

				return titleSize[(short)LanguageHelper.Instance.CurrentLanguage];
			}
			else
			{
				return titleSize[0];
			}
		}
		
		public string GetPictureName()
		{
			return picName;
		}

        public int GetId()
        {
            return id;
        }

        public string GetParam()
        {
            // The bounds check uses text while the read uses parameter; both arrays are sized by
            // numOfLanguages, so their lengths match. A slot is null unless the row's type is
            // GOTO_ADDRESS and its title held a '#'.
            if ((short)LanguageHelper.Instance.CurrentLanguage < text.Length)
            {
                return parameter[(short)LanguageHelper.Instance.CurrentLanguage];
            }
            else
            {
                return parameter[0];
            }
        }

		/// <summary>
		/// Returns {title, parameter}. For any type but GOTO_ADDRESS, the whole column is the title
		/// and the parameter is null. For GOTO_ADDRESS, "Read more#target" gives "Read more" and
		/// "target". Text after a second '#' is dropped, and a column with no '#' keeps a null
		/// parameter.
		/// </summary>
		private static string[] GetTitleFromString(string titleSerialized, int type)
		{
			if (type != GOTO_ADDRESS)
				return new string[2] { titleSerialized, null };

			char separator = '#';
			string[] titleAndAddress = titleSerialized.Split(separator);

			if (titleAndAddress.Length > 1)
			{
				return new string[2] { titleAndAddress[0], titleAndAddress[1] };
			}

			return new string[] { titleSerialized, null };
		}
				
		
		/// <summary>
		/// Loads some news information from some .txt file.
		/// </summary>
		/// <returns>The loaded news information.</returns>
		/// <param name="data">The data in .txt format.</param>
		public static List<NewsStats> Load(string data)
		{
			List<NewsStats> retVal = new List<NewsStats>();
			
			//separate lines from the whole file
			string[] Lines = data.Split('\n');

			VERSION = Lines[0].Trim();

			//take each line and setup the stats
			for (int i = 2; i < Lines.Length; i++) 
			{
				// Removing carriage returns keeps the last text column of CRLF files clean.
				string line = Lines[i].Replace("\r", string.Empty);
				string[] split = line.Split('\t');
				if (split != null && split.Length > 1)
				{
					NewsStats ks = new NewsStats();
					int index = 0;
                    ks.id = int.Parse(split[index++]);
					ks.type = int.Parse(split[index++]);
					ks.positionInShop = int.Parse (split[index++]);
					ks.cooldown = int.Parse (split[index++]);
					ks.order = int.Parse (split[index++]);
					ks.picName = split[index++];
					ks.numOfLanguages = short.Parse(split[index++]);
					ks.title = new string[ks.numOfLanguages];
                    ks.parameter = new string[ks.numOfLanguages];
					ks.text = new string[ks.numOfLanguages];
					ks.titleSize = new float[ks.numOfLanguages];
					ks.textSize = new float[ks.numOfLanguages];
                    ks.parameter = new string[ks.numOfLanguages];

					// After the seven fixed columns, each language takes four: title size, title,
					// text size and text. Example with numOfLanguages 3 and 15 columns: language 0
					// needs more than 10 columns and language 1 more than 14, so both are read.
					// Language 2 needs more than 18, so it copies language 0's values.
					for(int j=0;j<ks.numOfLanguages;j++)
					{
						if(split.Length>(index+3))
						{
							ks.titleSize[j]=float.Parse(split[index++], System.Globalization.CultureInfo.InvariantCulture);
							string[] titles = GetTitleFromString(split[index++], ks.type);
							ks.title[j]=titles[0];
                            ks.parameter[j] = titles[1];
							ks.textSize[j]=float.Parse(split[index++], System.Globalization.CultureInfo.InvariantCulture);
							ks.text[j]=split[index++];
						}
						else
						{
							// If language 0 itself is missing, this copies the array defaults,
							// leaving sizes of 0 and null strings.
							ks.titleSize[j]=ks.titleSize[0];
							ks.title[j]=ks.title[0];
                            ks.parameter[j] = ks.parameter[0];
							ks.textSize[j]=ks.textSize[0];
							ks.text[j]=ks.text[0];
						}
					}
					retVal.Add(ks);
                    
				}
			}
			return retVal;
		}

	}
}
