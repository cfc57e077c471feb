/*
 * Builds a special offer from one '#'-separated string with these fields: ID, version, type, six
 * fields for the purchase options, two image IDs, a display delay, per-language title and text
 * groups, and an optional end time. FromString drives the parse and passes a shared index by ref
 * to Option.FromSeparatedString, so the fields must stay in exactly this order. The text getters
 * pick the entry for the current language and fall back to the first language's entry when that
 * one is null or empty. A parse failure is reported through GameManager and yields null.
 */
using UnityEngine;
using System;
using SOLNOZO.Model;

public class SpecialOffer
{
    public int Id { get; private set; }
    public int Version { get; private set; }
    public OfferType Type { get; private set; }
    public Option[] Options { get; private set; }
    public int PrimaryImageId { get; private set; }
    public int SecondaryImageId { get; private set; }
    public int DisplayDelay { get; private set; }
    /// <summary>
    /// Null marks the offer as one-time; otherwise it is built from seconds after the Unix epoch.
    /// </summary>
    public DateTime? EndTimestamp { get; private set; }

    /// <summary>
    /// Each of these arrays is indexed by the int value of Language; entries for languages past the
    /// last complete group stay null.
    /// </summary>
    private string[] PrimaryTextLang;
    private string[] SecondaryTextLang;
    private string[] MainTitleLang;
    private string[] IconTitleLang;

    /// <summary>
    /// Example: if the current language's title is empty, the title at index 0 is returned, and
    /// that one may itself be null.
    /// </summary>
    public string MainTitle()
    {
        string title = MainTitleLang[(int)LanguageHelper.Instance.CurrentLanguage];
        if (string.IsNullOrEmpty(title))
        {
            title = MainTitleLang[0];
        }
        return title;
    }

    public string IconTitle()
    {
        string title = IconTitleLang[(int)LanguageHelper.Instance.CurrentLanguage];
        if (string.IsNullOrEmpty(title))
        {
            title = IconTitleLang[0];
        }
        return title;
    }
    public string PrimaryText()
    {
        string text = PrimaryTextLang[(int)LanguageHelper.Instance.CurrentLanguage];
        if (string.IsNullOrEmpty(text))
        {
            text = PrimaryTextLang[0];
        }
        return text;
    }

    public string SecondaryText()
    {
        string text = SecondaryTextLang[(int)LanguageHelper.Instance.CurrentLanguage];
        if (string.IsNullOrEmpty(text))
        {
            text = SecondaryTextLang[0];
        }
        return text;
    }
    
    /// <summary>
    /// True when the end-time field was absent, empty or 0.
    /// </summary>
    public bool IsOneTimeOffer()
    {
        return EndTimestamp == null;
    }

    /// <summary>
    /// True as soon as one option has guild bonuses; the parser leaves GuildBonuses null for an
    /// option whose guild entry is empty.
    /// </summary>
    public bool HasGuildmateBonus()
    {
        for (int i = 0; i < Options.Length; ++i)
        {
            if (Options[i].GuildBonuses != null)
            {
                return true;
            }
        }
        return false;
    }
    
    public enum OfferType
    {
        PredefinedOffer = 0,
        BonusOffer = 1
    }

    public enum BonusOfferPackId
    {
        TownhallUpgradeStart = 101,
        BattleLostMultipleTimes = 102
    }

    public class Option
    {
        public string Price { get; private set; }
        public int OfferedGems { get; private set; }
        public int CrossedGems { get; private set; }
        public Bonus[] Bonuses { get; private set; }
        public Bonus[] GuildBonuses { get; private set; }
        public string Title { get; private set; }

        /// <summary>
        /// Reads six consecutive fields starting at startingIndex and leaves the index just past
        /// them. Each field holds one '|'-separated value per option, and the number of prices sets
        /// the option count; offered gems, crossed gems and titles need at least that many entries,
        /// or indexing throws and FromString returns null.
        /// </summary>
        public static Option[] FromSeparatedString(string[] separatedText, ref int startingIndex)
        {
            string[] prices = separatedText[startingIndex++].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            string[] offeredGems = separatedText[startingIndex++].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            string[] crossedGems = separatedText[startingIndex++].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            string[] namedBonuses = separatedText[startingIndex++].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            // Unlike the other fields, empty entries are kept here so that position i still
            // matches option i: "|a%b" gives option 0 no guild bonus and option 1 two bonuses.
            string[] namedGuildBonuses = separatedText[startingIndex++].Split(new char[] { '|' });
            string[] titles = separatedText[startingIndex++].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            Option[] options = new Option[prices.Length];
            for (int i = 0; i < options.Length; ++i)
            {
                options[i] = new Option();
                options[i].Price = prices[i];
                options[i].OfferedGems = int.Parse(offeredGems[i]);
                options[i].CrossedGems = int.Parse(crossedGems[i]);
                // Empty entries were removed when splitting, so bonuses match options by their
                // position among the non-empty entries; an option past the last entry gets null.
                if (namedBonuses.Length <= i)
                    options[i].Bonuses = null;
                else
                {
                    // Bonuses within one option are separated by '%'.
                    string[] bonuses = namedBonuses[i].Split(new char[] { '%' }, StringSplitOptions.RemoveEmptyEntries);
                    options[i].Bonuses = new Bonus[bonuses.Length];
                    for (int k = 0; k < bonuses.Length; ++k)
                    {
                        options[i].Bonuses[k] = Bonus.FromString(bonuses[k]);
                    }
                }
                if (namedGuildBonuses.Length <= i || string.IsNullOrEmpty(namedGuildBonuses[i]))
                {
                    options[i].GuildBonuses = null;
                }
                else
                {
                    string[] bonuses = namedGuildBonuses[i].Split(new char[] { '%' }, StringSplitOptions.RemoveEmptyEntries);
                    options[i].GuildBonuses = new Bonus[bonuses.Length];
                    for (int k = 0; k < bonuses.Length; ++k)
                    {
                        options[i].GuildBonuses[k] = Bonus.FromString(bonuses[k]);
                    }
                }
                options[i].Title = titles[i];
            }

            return options;
        }
    }

    public static SpecialOffer FromString(string rawText)
    {
        if (string.IsNullOrEmpty(rawText))
            return null;
        SpecialOffer so = new SpecialOffer();
        try
        {
            // '#' separates every field, so no title or text can contain '#'.
            string[] rows = rawText.Split(new char[] { '#' });
            int index = 0;

            so.Id = int.Parse(rows[index++]);
            so.Version = int.Parse(rows[index++]);
            so.Type = (OfferType)int.Parse(rows[index++]);
            // Consumes the six option fields and moves index past them.
            so.Options = Option.FromSeparatedString(rows, ref index);

            so.PrimaryImageId = int.Parse(rows[index++]);
            so.SecondaryImageId = int.Parse(rows[index++]);
            so.DisplayDelay = int.Parse(rows[index++]);
            so.MainTitleLang = new string[Enum.GetValues(typeof(Language)).Length];
            so.IconTitleLang = new string[Enum.GetValues(typeof(Language)).Length];
            so.PrimaryTextLang = new string[Enum.GetValues(typeof(Language)).Length];
            so.SecondaryTextLang = new string[Enum.GetValues(typeof(Language)).Length];
            // Each language takes four fields in the order title, icon title, primary text,
            // secondary text; the loop stops at the first language without four fields left, e.g.
            // 20 fields with index 17 stops because 20 < 21.
            for (int i = 0; i < Enum.GetValues(typeof(Language)).Length; ++i)
            {
                if (rows.Length < index +4)
                    break;
                so.MainTitleLang[i] = rows[index++];
                so.IconTitleLang[i] = rows[index++];
                so.PrimaryTextLang[i] = rows[index++];
                so.SecondaryTextLang[i] = rows[index++];
            }
            // A missing or empty end-time field leaves EndTimestamp null, the same as a value of
            // 0.
            if (index < rows.Length && !string.IsNullOrEmpty(rows[index]))
            {
                int time = int.Parse(rows[index++]);
                if (time == 0)
                {
                    so.EndTimestamp = null;
                }
                else
                {
                    // Counts seconds from the Unix epoch, e.g. 86400 gives one day after it.
                    so.EndTimestamp = new DateTime(1970, 1, 1);
                    so.EndTimestamp = so.EndTimestamp.Value.AddSeconds(time);
                }
            }
            
            return so;
        }
        catch(Exception e)
        {
            // Any parse error, such as a non-numeric field or too few fields, is logged here and
            // the method falls through to return null.
            GameManager.Instance.SendExceptionLog(e, null);
        }
        return null;
    }

    /// <summary>
    /// True only strictly between the two fixed second counts, since both bounds are exclusive.
    /// </summary>
    public static bool CheckSpecialSaleEvent()
    {
        long startSaleTimeGMTinSeconds = 63587095200;
        long endSaleTimeGMTinSeconds = 63587266200;
        if(GameManager.GetTimeNowInSeconds() > startSaleTimeGMTinSeconds && GameManager.GetTimeNowInSeconds() < endSaleTimeGMTinSeconds)
        {
            return true;
        }
        return false;
    }
}
