/*
 * Tracks campaign progress: the highest level won, plus per-level totals of looted beer and gold
 * and the best star count. Update folds a finished battle into that state, creating level entries
 * on demand through AddLevelInfo and reading them through the 1-based GetLevelInfo.
 * SerializeToStringV01 and FromStringV01 write and read the same pipe-separated layout, so their
 * field order must stay in step.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SOLNOZO.Model {
    public class Missions {
        public class LevelInfo {
            public int beerAmount;
            public int goldAmount;
            public int stars;
        }

        /// <summary>
        /// Only Update and SetLastLevel advance this, and Update moves it forward only.
        /// </summary>
        private int lastLevel = 0; // Means player has won battles 1..lastLevel
        private List <LevelInfo> levelsInfo;

        public Missions() {
        }

        /// <summary>
        /// A defender id of 0 is ignored. A battle with no stored entry appends empty entries until
        /// the list holds lastLevel + 1, and the loot goes to the last one appended. Example:
        /// lastLevel 2 and an empty list append three entries, and level 3's entry is credited.
        /// </summary>
        public void Update (BattleContext battleContext) {
            if (battleContext.Defender.id == 0) {
                return;
            }

            LevelInfo levelInfo = GetLevelInfo (battleContext.Defender.id);
            if (levelInfo == null) {
                while (levelsInfo == null || levelsInfo.Count < lastLevel + 1) {
                    levelInfo = new LevelInfo ();
                    AddLevelInfo(levelInfo);
                }
            }

            levelInfo.beerAmount += battleContext.GetBeerLooted ();
            levelInfo.goldAmount += battleContext.GetGoldLooted ();

            // Loot accumulates over replays, but stars keep only the best result.
            levelInfo.stars = Mathf.Max (levelInfo.stars, battleContext.GetNumberOfStarsEarned ());

            // A level counts as won only with at least one star, and a replay of an earlier level
            // never lowers lastLevel.
            if ((battleContext.GetNumberOfStarsEarned () > 0) && (lastLevel < battleContext.Defender.id)) {
                SetLastLevel (battleContext.Defender.id);
            }
        }

        public void SetLastLevel (int level) {
            lastLevel = level;
        }

        public int GetLastLevel () {
            return lastLevel;
        }

        public LevelInfo GetLevelInfo (int level) {
            level--; // List starts in Level 1
            // Level 0, negative levels, levels past the list and a list never created all give
            // null.
            if ((levelsInfo != null) && (level < levelsInfo.Count) && (level >= 0)) {
                return levelsInfo[level];
            }

            return null;
        }

        public void AddLevelInfo (LevelInfo levelInfo) {
            if (levelsInfo == null) {
                levelsInfo = new List <LevelInfo> ();
            }

            levelsInfo.Add (levelInfo);
        }

        /// <summary>
        /// Example: lastLevel 3 and one level with 10 beer, 5 gold and 2 stars give
        /// "V0.1|3|V0.1|1|10|5|2|", ending in a separator.
        /// </summary>
        public string SerializeToStringV01 () {
            string separator = "|";
            string serialized = "V0.1" + separator;

            serialized += lastLevel + separator;
            serialized += "V0.1" + separator;

            if (levelsInfo != null) {
                serialized += levelsInfo.Count + separator;
                for (int i = 0; i < levelsInfo.Count; i++) {
                    serialized += levelsInfo [i].beerAmount + separator;
                    serialized += levelsInfo [i].goldAmount + separator;
                    serialized += levelsInfo [i].stars + separator;
                }
            } else {
                serialized += "0" + separator;
            }

            return serialized;
        }

        /// <summary>
        /// Null or empty input yields lastLevel 0 and no list. Malformed numbers make int.Parse
        /// throw, and the empty piece after the trailing separator is never read.
        /// </summary>
        public static Missions FromStringV01 (string data) {
            Missions missions = new Missions ();

            if ((data == null) || (data == string.Empty)) {
                return missions;
            }

            char[] separator = {'|'};
            string[] splitData = data.Split (separator);

            int i = 1; // We skip the version
            missions.lastLevel = int.Parse (splitData [i++]);
            i++; // We skip the second version

            int levelsInfoCount = int.Parse (splitData [i++]);
            missions.levelsInfo = new List <LevelInfo> ();
            for (int j = 0; j < levelsInfoCount; j++) {
                LevelInfo levelInfo = new LevelInfo ();
                levelInfo.beerAmount = int.Parse (splitData [i++]);
                levelInfo.goldAmount = int.Parse (splitData [i++]);
                levelInfo.stars = int.Parse (splitData [i++]);

                missions.levelsInfo.Add (levelInfo);
            }

            return missions;
        }
    }
}
