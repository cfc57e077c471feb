/*
 * Builds one shared instance on first access, which loads the "Dictionary" text resource into
 * per-language tables. Both lookup overloads end in the single-key one, which reads only the
 * English table.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SOLNOZO.Model {
    public class Dictionary {
        public const short LANGUAGE_TOTAL = 4;
        public const short LANGUAGE_EN = 0;
        public const short LANGUAGE_FR = 1;
        public const short LANGUAGE_PL = 2;
        public const short LANGUAGE_PT = 3;

        private static Dictionary instance;
        /// <summary>
        /// One key-to-text table per language column, indexed by the LANGUAGE_ constants.
        /// </summary>
        protected Dictionary<string, string>[] words = new Dictionary<string, string>[LANGUAGE_TOTAL];

        public static Dictionary Instance {
            get {
                // The resource is loaded here, on the first request for Instance.
                if (instance == null) {
                    instance = new Dictionary();
                }
                return instance;
            }
        }

        /// <summary>
        /// Gets the value of the string that the key identifies.
        /// </summary>
        /// <returns>
        /// Returns the value of the key, or a fixed notice if not found.
        /// </returns>
        public string _(string key)	{
            if (ContainsKey(key)) {
                return words[LANGUAGE_EN][key].Replace("$n", "\n");
            } else {
                return "No text in dictionary";
            }
        }

        public string _(string key, bool isMobile)	{
            if (isMobile) {
                // For example, "intro" on mobile checks "intro_mobile" first and keeps "intro"
                // when that variant is absent.
                string mobileKey = key + "_mobile";

                if (ContainsKey(mobileKey)) {
                    key = mobileKey;
                }
            }

            // Routing through the single-key overload applies the "$n" replacement and the fixed
            // notice to both overloads.
            return _(key);
        }

        public bool ContainsKey(string key)	{
            return words[LANGUAGE_EN].ContainsKey(key);
        }

        protected Dictionary()	{
            LoadFromResource("Dictionary");
        }

        protected void LoadFromResource(string path)	{
            TextAsset data = Resources.Load(path) as TextAsset;
            Load(data.text);
        }

        /// <summary>
        /// Loads a tab-spaced file and reads the text in the dictionary as language[KEY]
        /// </summary>
        protected void Load(string data)
        {
            string[] lines = data.Split('\n');
            string[] words;

            // Starts at 1, so the first line, a header row, is never stored.
            for(int i = 1; i < lines.Length; i++) {
                string line = lines[i];
                words = line.Split('\t');

                if (GameManager.debug) {
                    Debug.Log(line);
                }

                for (int j = 0; j < words.Length - 1; j++) {
                    // Tables are created only on the first data line, so its column count decides
                    // how many languages get a table.
                    if (i == 1) {
                        this.words[j] = new Dictionary<string, string>();
                    }
                    // The field needs "this" because the local words array shadows it, and a
                    // repeated key overwrites the earlier value.
                    this.words[j][words[0]] = words[j + 1];
                }
            }
        }
    }
}
