/*
 * Keeps the player's game language and chat language (an index into ChatPanel.LANG_SUPPORTED) and the
 * chat language change cooldown, and tells the registered callbacks when either language changes.
 * Picks a text's variant for the game language, and maps languages to their short tags and names.
 */
using System;

namespace SOLNOZO.Model
{
	public class LanguageHelper
	{
		private static readonly string[] SHORT_NAMES = { "EN", "FR", "PL", "PT" };
		private static readonly string[] NAMES = { "English", "Français", "Polski", "Português" };

		private static LanguageHelper instance;

		private Language m_currentLanguage = Language.English;
		private int m_currentChatLanguage;
		private Action m_languageChanged;
		private Action m_chatLanguageChanged;

		public static LanguageHelper Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new LanguageHelper();
				}
				return instance;
			}
		}

		private LanguageHelper()
		{
		}

		/// <summary>
		/// Setting another language calls the language change callbacks.
		/// </summary>
		public Language CurrentLanguage
		{
			get { return m_currentLanguage; }
			set
			{
				if (m_currentLanguage != value)
				{
					m_currentLanguage = value;
					if (m_languageChanged != null)
					{
						m_languageChanged();
					}
				}
			}
		}

		/// <summary>
		/// Setting another chat language calls the chat language change callbacks.
		/// </summary>
		public int CurrentChatLanguage
		{
			get { return m_currentChatLanguage; }
			set
			{
				if (m_currentChatLanguage != value)
				{
					m_currentChatLanguage = value;
					if (m_chatLanguageChanged != null)
					{
						m_chatLanguageChanged();
					}
				}
			}
		}

		/// <summary>
		/// Until when (seconds from the server's time zero) the chat language cannot be changed.
		/// </summary>
		public long ChatLanguageCooldown { get; set; }

		public void AddLanguageChangeCallback(Action callback)
		{
			m_languageChanged += callback;
		}

		public void RemoveLanguageChangeCallback(Action callback)
		{
			m_languageChanged -= callback;
		}

		public void AddChatLanguageChangeCallback(Action callback)
		{
			m_chatLanguageChanged += callback;
		}

		public void RemoveChatLanguageChangeCallback(Action callback)
		{
			m_chatLanguageChanged -= callback;
		}

		/// <summary>
		/// The variant for the game language, one per language in Language order; the first one
		/// when that variant is missing or empty.
		/// </summary>
		public string GetStringByLanguage(string[] strings)
		{
			int index = (int)m_currentLanguage;
			if (index < strings.Length && !string.IsNullOrEmpty(strings[index]))
			{
				return strings[index];
			}
			return strings[0];
		}

		public static string GetShortFromLanguage(Language language)
		{
			return SHORT_NAMES[(int)language];
		}

		public static string GetNameFromLanguage(Language language)
		{
			return NAMES[(int)language];
		}

		/// <summary>
		/// The language whose short tag begins the given tag or locale ("fr" or "fr_FR" give
		/// French); English for any other.
		/// </summary>
		public static Language GetGameLanguageFromShort(string shortTag)
		{
			if (!string.IsNullOrEmpty(shortTag))
			{
				for (int i = 0; i < SHORT_NAMES.Length; i++)
				{
					if (shortTag.StartsWith(SHORT_NAMES[i], StringComparison.OrdinalIgnoreCase))
					{
						return (Language)i;
					}
				}
			}
			return Language.English;
		}
	}
}
