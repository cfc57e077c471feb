/*
 * A text with enchantment tokens (an artifact's name with "$Adj_M", "$Adv_F" and the like): turned into
 * a string, the text and each token's value are put into the game language and the tokens replaced,
 * empty ones leaving no extra spaces.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SOLNOZO.Model
{
	public class EnchantedString
	{
		private static readonly Regex s_spaces = new Regex(" {2,}");

		private string m_text;
		private Dictionary<string, string> m_enchantments;

		public EnchantedString(string text, Dictionary<string, string> enchantments)
		{
			m_text = text;
			m_enchantments = enchantments;
		}

		public override string ToString()
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach (KeyValuePair<string, string> enchantment in m_enchantments)
			{
				values[enchantment.Key] = LanguageDictionary.Instance.ConvertText(enchantment.Value);
			}
			return s_spaces.Replace(LanguageDictionary.Instance.ConvertText(m_text, values), " ").Trim();
		}

		public static implicit operator string(EnchantedString enchanted)
		{
			return enchanted == null ? null : enchanted.ToString();
		}
	}
}
