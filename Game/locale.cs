/*
 * Maps the device's system language to a language_COUNTRY code by matching the enum's name,
 * falling back to en_US for English and for every language not listed.
 */
using UnityEngine;

/// <summary>
/// Wrapper class around Unity Application.systemLanguage that returns locale identifiers.
/// </summary> 
public class Locale {
	
	/// <summary>
	/// Returns the client's current locale
	/// </summary> 
	public static string Identifier() {
		// The enum name, such as Spanish, is matched as text, so an unlisted value like Japanese
		// reaches the default.
		string language = Application.systemLanguage.ToString();
		switch (language) {
			case "Arabic":		return "ar_AR";
			case "Bulgarian":	return "bg_BG";
			case "Chinese":		return "zh_TW";
			case "Czech":		return "cs_CZ";
			case "Dutch":		return "nl_NL";
			case "French":		return "fr_FR";
			case "German":		return "de_DE";
			case "Greek":		return "el_GR";
			case "Indonesian":	return "id_ID";
			case "Italian":		return "it_IT";
			case "Lithuanian":	return "lt_LT";
			case "Polish":		return "pl_PL";
			case "Portuguese":	return "pt_PT";
			case "Romanian":	return "ro_RO";
			case "Spanish":		return "es_ES";
			case "Thai":		return "th_TH";
			case "Turkish":		return "tr_TR";
			case "Vietnamese":	return "vi_VN";
			default: 			return "en_US";
		}
	}
}
