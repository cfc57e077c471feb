/*
 * Holds one country row per line of a tab-separated table. Load skips the header, reads order id,
 * short name and country id from the first three columns, and returns the rows in file order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SOLNOZO.Helpers;

namespace SOLNOZO.Model
{
    public class CountriesStats
    {
        private int orderId;         
        private string shortName;
        private int countryId;

        /// <summary>
        /// Returns a placeholder key built from the id rather than a display name; countryId 7
        /// gives "{country_7}".
        /// </summary>
        public string GetName()
        {
            return "{country_" + countryId + "}";
        }

        public string GetNameShort()
        {
            return this.shortName;
        }

        public int GetCountryId()
        {
            return this.countryId;
        }

        public static List<CountriesStats> LoadFromResource(string path)
        {
            TextAsset asset =  Resources.Load(path) as TextAsset;
            return Load(asset.text);

        }
        public static List<CountriesStats> Load(string data)
        {
            List<CountriesStats> list = new List<CountriesStats>();

            string[] lines = data.Split(new char[] {'\n'});

            for (int i=1; i < lines.Length; ++i)
            {
                string line = lines[i];
                string[] values = line.Split(new char[] { '\t' });

                // Lines with fewer than three fields, blank ones included, are skipped, and extra
                // columns are ignored.
                if (values == null || values.Length <= 2)
                    continue;

                CountriesStats temp = new CountriesStats();

                int lineIndex = 0;

                temp.orderId = int.Parse(values[lineIndex++]);
                temp.shortName = values[lineIndex++];
                temp.countryId = int.Parse(values[lineIndex++]);

                list.Add(temp);
            }

            return list;
        }

    }
}
