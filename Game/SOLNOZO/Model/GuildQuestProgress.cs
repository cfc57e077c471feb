/*
 * Tracks a guild's live progress on one quest: the quest state, per-map progress keyed by map id,
 * and per-map lock expiry times. FromString parses the '#'-separated record once. Later,
 * UpdateProgress and UpdateMapLocks replace the state and map data in place from fresh server
 * strings. Each replacement rebuilds its dictionary before raising its private event, so listeners
 * registered through the Add/Remove callback methods see the finished dictionary. Nothing here
 * locks, so updates and reads share the dictionaries directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SOLNOZO.Model;
namespace SOLNOZO.Model
{
	///LOGIC

	public class GuildQuestProgress
	{
		/// <summary>
		/// States are cast straight from the server's integer, so the declaration order matters: 0
		/// is Active and 4 is Canceled.
		/// </summary>
		public enum State
        {
            Active,
            Finishing,
            Finished,
            Canceling,
            Canceled,
        }
		/// <summary>
		/// Immutable snapshot of one map's progress, built from a '|'-separated record of id,
		/// finished flag (only "1" is true), percentage, stars and attacks.
		/// </summary>
		public class MapProgress
        {
            public readonly int m_id;
            public readonly bool m_finished;
            public readonly int m_percentage;
            public readonly int m_stars;
            public readonly int m_attacks;

			public MapProgress(int id, bool finished, int percentage, int stars, int attacks)
            {
                this.m_id = id;
                this.m_finished = finished;
                this.m_percentage = percentage;
                this.m_stars = stars;
                this.m_attacks = attacks;
            }

			public bool IsFinished()
            {
                return m_finished;
            }

			public static MapProgress FromString(string data)
			{
				string[] split = data.Split('|');

				// Fewer than five fields throws IndexOutOfRangeException; fields after the fifth
				// are ignored.
				return new MapProgress(int.Parse(split[0]), split[1] == "1", int.Parse(split[2]), int.Parse(split[3]), int.Parse(split[4]));
			}
        }

        public readonly int m_id;
        public readonly int m_questId;
        public readonly int m_difficulty;
        public readonly DateTime m_startDate;
        public DateTime m_endDate;
        public State m_state{ get; private set;}

        /// <summary>
        /// Refilled with new MapProgress objects on every non-empty update, so MapProgress
        /// references held from before an update no longer reflect the current data.
        /// </summary>
        public readonly Dictionary<int, MapProgress> m_mapsProgresses = new Dictionary<int, MapProgress>();

        /// <summary>
        /// Lock expiry per map id, rebuilt by UpdateMapLocks. An expired entry stays in the
        /// dictionary until the next update; IsMapLocked is what treats it as unlocked.
        /// </summary>
        public readonly Dictionary<int, DateTime> m_mapLocks = new Dictionary<int, DateTime>();

        /// <summary>
        /// Sums m_attacks over the maps currently held; the result is 0 only while no map progress
        /// has been loaded.
        /// </summary>
        public int CountMapsAttacks()
        {
            int countAttacks = 0;
            foreach (var mapProgress in m_mapsProgresses.Values)
            {
                countAttacks += mapProgress.m_attacks;
            }
            
            return countAttacks;
        }

		public GuildQuestProgress(int id, int questId, int difficulty, DateTime startDate, State state)
		{
			this.m_id = id;
			this.m_questId = questId;
			this.m_difficulty = difficulty;

			this.m_startDate = startDate;
			this.m_state = state;
		}

        public void AddMapsProgressChangeCallback(Action callback)
        {
            MapsProgressChanged += callback;
        }

        public void RemoveMapsProgressChangeCallback(Action callback)
        {
            MapsProgressChanged -= callback;
        }

        public void AddMapsLocksChangeCallback(Action callback)
        {
            MapsLocksChanged += callback;
        }

        public void RemoveMapsLocksChangeCallback(Action callback)
        {
            MapsLocksChanged -= callback;
        }

		private bool m_mapsProgressUpdating = false;
		public void UpdateMapsProgress(string data)
		{
            m_mapsProgressUpdating = true;

            // Maps are separated by '%' and each map record uses '|' inside it, so the two
            // separators must stay distinct. A null string fails here, before the emptiness check.
            string[] maps = data.Split('%');
			// An empty string leaves the previous map progress untouched rather than clearing it,
			// yet the change event below still fires.
			if (!string.IsNullOrEmpty(data))
            {
                m_mapsProgresses.Clear();

				for (int i = 0; i < maps.Length; i++)
                {
                    MapProgress mapProgress = MapProgress.FromString(maps[i]);

                    // Add throws ArgumentException on a repeated map id, which also stops the
                    // event below from firing.
                    m_mapsProgresses.Add(mapProgress.m_id, mapProgress);
                }
            }

            m_mapsProgressUpdating = false;

            // The event fires even when nothing changed. It is raised synchronously, so listeners
            // run before this method returns.
            if (MapsProgressChanged != null)
                MapsProgressChanged();
        }

		/// <summary>
		/// True for every state except Active, so Finishing, Canceling and Canceled also count as
		/// finished.
		/// </summary>
		public bool IsQuestFinished() 
        {
            return (m_state != State.Active);
        }

		private bool m_mapsLocksUpdating = false;
		public void UpdateMapLocks(string data)
		{
            m_mapsLocksUpdating = true;

            string[] maps = data.Split('|');
            
            // Unlike map progress, locks are always cleared first, so an empty string removes
            // every lock.
            m_mapLocks.Clear();

            for (int i = 0; i < maps.Length; i++)
            {
                string[] keyVal = maps[i].Split('*');
                // Entries that are not exactly 'id*time' are skipped silently. A repeated id
                // throws ArgumentException from Add.
                if (keyVal.Length == 2)
                    m_mapLocks.Add(int.Parse(keyVal[0]), WorldStats.ParseDateTime(keyVal[1]));
            }

            m_mapsLocksUpdating = false;
            
            if (MapsLocksChanged != null)
                MapsLocksChanged();
		}

		public bool IsMapLocked(int id)
        {
            // Ticks / 10000 turns the lock time into milliseconds counted from DateTime's own
            // origin, so GameManager.GetTimeNowInMiliseconds has to be on that same scale. A map
            // with no entry, or whose lock time is not strictly later than now, is unlocked.
            return m_mapLocks.ContainsKey(id) && m_mapLocks[id].Ticks / 10000L > GameManager.GetTimeNowInMiliseconds();
		}

		public void UpdateProgress(string data)
		{
			// Uses the same '#' layout as FromString but reads only the state at index 3 and the
			// maps at index 5. The id, quest id, difficulty and start date in the string are
			// ignored.
			string[] split = data.Split('#');

			this.m_state = (GuildQuestProgress.State) int.Parse(split[3]);

			UpdateMapsProgress(split[5]);
        }
        private event Action MapsProgressChanged;
        private event Action MapsLocksChanged;

        public static GuildQuestProgress FromString(string data)
        {
            string[] split = data.Split('#');

            int partIndex = 0;
            int id = int.Parse(split[partIndex++]);
            int questId = int.Parse(split[partIndex++]);
            int difficulty = int.Parse(split[partIndex++]);
            State state = (GuildQuestProgress.State) int.Parse(split[partIndex++]);
            DateTime startDate = WorldStats.ParseDateTime(split[partIndex++]);

            GuildQuestProgress progress = new GuildQuestProgress(id, questId, difficulty, startDate, state);

            // This uses the same method as later updates, so the change event is raised here too.
            // That is harmless because no listener can exist yet and the null check skips the
            // call.
            progress.UpdateMapsProgress(split[partIndex++]);
            
            return progress;
        }
	}
}
