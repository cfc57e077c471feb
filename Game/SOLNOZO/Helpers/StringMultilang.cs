/*
 * Holds one text in several languages, split from a single separated string, and leaves the choice
 * of variant to LanguageHelper whenever the text is converted to a string.
 */
using System;
using SOLNOZO.Model;

namespace SOLNOZO.Helpers
{
	public class StringMultilang
	{
		String[] m_strings;

		public StringMultilang()
		{

		}

		public static StringMultilang Parse(string text, char separator = '*')
		{
			StringMultilang multilangString = new StringMultilang();
			// Split always returns at least one element, so after Parse the array is never empty;
			// a null text throws.
			multilangString.m_strings = text.Split(separator);
			return multilangString;
		}

		public override string ToString()
		{
			// Only an instance made with the constructor and never filled by Parse returns null
			// here.
			if (m_strings != null && m_strings.Length > 0)
				return LanguageHelper.Instance.GetStringByLanguage(m_strings);
			else
				return null;
		}
	}
}
