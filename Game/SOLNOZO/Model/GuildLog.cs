/*
 * Keeps a guild's event log as typed entries and renders it as colored, localized text. Push
 * appends an entry, dropping repeated events and trimming the log by per-type and total limits.
 * GetText walks the entries oldest first, filters them by type, and builds each line from a time
 * string, the entry's color and a localization key made from the type tag and gender, with the
 * entry's arguments substituted. Entries are stored as '%'-separated fields and the log as entries
 * joined by '*'.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;

namespace SOLNOZO.Model
{
    public class GuildLog 
    {
        #region Constructors

        public GuildLog()
        {
        }

        #endregion

        #region Variables and properties

        /// <summary>
        /// Push keeps at most this many entries in total.
        /// </summary>
        private const int MAX_LOG_SIZE = 70;
        /// <summary>
        /// Push keeps at most this many entries of any one type; the oldest of that type goes
        /// first.
        /// </summary>
        private const int MAX_TYPE_SIZE = 15;
        /// <summary>
        /// Color written before each entry's time string.
        /// </summary>
        Color TIME_C = new Color(0xB0 / 255.0f, 0xB0 / 255.0f, 0xB0 / 255.0f, 1.0f);
        private List<Entity> m_log = new List<Entity>();

        #endregion

        /// <summary>
        /// constraints is indexed by EventType; a false slot hides that type. Lines are joined with
        /// "$nl".
        /// </summary>
        public string GetText(bool[] constraints)
        {
            StringBuilder text = new StringBuilder();
            Dictionary<string, string> args = new Dictionary<string, string>();
            foreach (Entity e in m_log)
            {
                if(e != null)
                {
                    // Types whose index is past the end of constraints are always shown.
                    if (constraints.Length > (int)e.type && !constraints[(int)e.type])
                        continue;
                    if (text.Length > 0)
                        text.Append("$nl");
                    for (int i = 0; i < e.arguments.Length; i++)
                    {
                        // Each argument is wrapped in white's text form and then the entry's
                        // color, so text after it returns to the entry color.
                        args["$arg" + i] = "" + Color.white + e.arguments[i] + e.GetColor(); ;
                    }
                    text.Append(TIME_C);
                    text.Append(WorldStats.GetTimeStringLong(e.timestamp));
                    text.Append(" ");
                    text.Append(e.GetColor());
                    // The key is the type tag plus "_m", "_f" or nothing, e.g. a female Join gives
                    // "{guild_log_text_JN_f}".
                    text.Append(LanguageDictionary.Instance.ConvertText("{guild_log_text_" + Entity.TAG[(int)e.type] + (e.gender == Entity.Gender.Male ? "_m" : (e.gender == Entity.Gender.Female ? "_f" : string.Empty)) + "}", args, false));
                    // The dictionary is shared across entries, so arguments are blanked to keep an
                    // entry with fewer arguments from showing the previous entry's values.
                    for (int i = 0; i < e.arguments.Length; i++)
                    {
                        args["$arg" + i] = string.Empty;
                    }
                }
            }
            return text.ToString();
        }

        public class Entity
        {
            #region Constructors

            public Entity(Entity.EventType type, DateTime stamp, Entity.Gender gender, string[] arguments)
            {
                this.type = type;
                this.timestamp = stamp;
                this.arguments = arguments;
                this.gender = gender;
            }

            /// <summary>
            /// Unknown tags become Nothing; gender strings other than "male" or "female" become
            /// None.
            /// </summary>
            public Entity(string typeTag, DateTime stamp, string gender, string[] arguments)
            {
                type = GetTypeFromTag(typeTag);
                timestamp = stamp;
                this.arguments = arguments;
                this.gender = gender == "male" ? Gender.Male : (gender == "female" ? Gender.Female : Gender.None);
            }

            #endregion

            #region Variables and properties

            public enum EventType
            {
                Nothing = 0,
                Leave,
                LeaderLeave,
                Join,
                Kick,
                Accept,
                Promote,
                Update,
                WriteMessage,
                Deny,
                Count
            }

            public enum Gender
            {
                Male,
                Female,
                None
            }

            /// <summary>
            /// Indexed by EventType; the position of each tag must match its enum value, since
            /// GetTypeFromTag uses the index as the type.
            /// </summary>
            public static readonly string[] TAG = new string[]{
				string.Empty,
                 "LV",
                 "LL",
                 "JN",
				 "KC",
				 "AC",
                 "PM",
                 "UP",
                 "WM",
                 "DN"
            };
            /// <summary>
            /// Minimum argument count per EventType, checked by IsValid; Nothing's -1 means any
            /// count passes.
            /// </summary>
            public static readonly int[] ARGS_COUNT = new int[]{
                -1,
                1,
                2,
                1,
                2,
                2,
                3,
                4,
                1,
                2
            };
            static Dictionary<string, Entity.EventType> tagDict = null;
            Color PROMO_C = new Color(0xED / 255.0f, 0x82 / 255.0f, 0x43 / 255.0f, 1.0f);
            Color FLOW_C = new Color(0x7d / 255.0f, 0x72 / 255.0f, 1.0f, 1.0f);
            Color ADMIN_C = new Color(0xfd / 255.0f, 0x6c / 255.0f, 0xd5 / 255.0f, 1.0f);

            public EventType type { get; private set; }
            public DateTime timestamp { get; private set; }
            public Gender gender { get; private set; }
            public string[] arguments { get; private set; }

            #endregion

            /// <summary>
            /// Builds the tag lookup on first use; an unknown tag maps to Nothing, as does the
            /// empty tag at index 0.
            /// </summary>
            private static EventType GetTypeFromTag(string tag)
            {
                if (tagDict == null)
                {
                    tagDict = new Dictionary<string, EventType>();
                    for (int i = 0; i < TAG.Length; i++)
                    {
                        tagDict[TAG[i]] = (EventType)i;
                    }
                }
                if (tagDict.ContainsKey(tag))
                    return tagDict[tag];
                return EventType.Nothing;
            }

            /// <summary>
            /// For example a Promote entry needs at least 3 arguments.
            /// </summary>
            public bool IsValid
            {
                get
                {
                    return ARGS_COUNT[(int)type] <= arguments.Length;
                }
            }

            /// <summary>
            /// Promote, Accept and Deny use PROMO_C; Update and WriteMessage use ADMIN_C; all other
            /// types use FLOW_C.
            /// </summary>
            public Color GetColor()
            {
                return type == Entity.EventType.Promote || type == Entity.EventType.Accept || type == Entity.EventType.Deny
                   ? PROMO_C
                   : (type == Entity.EventType.Update || type == Entity.EventType.WriteMessage ? ADMIN_C : FLOW_C);
            }

            /// <summary>
            /// Format is tag%minutes%gender%args, with gender as "m", "f" or "n", e.g. a male Join
            /// with one argument "X" at minute 100 gives "JN%100%m%X".
            /// </summary>
            public string SerializeToString()
            {
                string symbol = "%";
                StringBuilder sb = new StringBuilder();
                sb.Append(TAG[(int)type]);
                sb.Append(symbol);
                sb.Append(timestamp.GetTotalMinutes());
                sb.Append(symbol);
                sb.Append(gender == Gender.Male ? "m" : ( gender == Gender.Female ? "f" : "n" ));
                sb.Append(symbol);
                sb.Append(string.Join(symbol, arguments));
                return sb.ToString();
            }

            /// <summary>
            /// Input with fewer than three '%' fields gives null; fields after the third are the
            /// arguments.
            /// </summary>
            public static Entity FromString(string data)
            {
                char c = '%';
                string[] splitData = data.Split(c);
                if(splitData.Length > 2)
                {
                    EventType type = GetTypeFromTag(splitData[0]);
                    // Minutes are counted from DateTime's zero tick, matching what
                    // SerializeToString writes.
                    DateTime baseD = new DateTime(0);
                    return new Entity(type, baseD.AddMinutes(int.Parse(splitData[1])), splitData[2] == "m" ? Gender.Male : (splitData[2] == "f" ? Gender.Female : Gender.None), splitData.Skip(3).ToArray());
                }
                return null;
            }
        }

        #region Manipulation
        /// <summary>
        /// Two entries count as repeats when they share type and first argument.
        /// </summary>
        private bool IsConsecutive(Entity pushed, Entity last)
        {
            return last.type == pushed.type && last.arguments[0] == pushed.arguments[0];
        }

        /// <summary>
        /// Returns false when the entry is dropped as a repeat of the last one. A repeated Update
        /// replaces the previous entry; repeated Promote, Kick, Accept and Deny are kept; other
        /// repeats are dropped.
        /// </summary>
        public bool Push(Entity entity)
        {
            if (m_log.Count > 0)
            {
                Entity last = m_log[m_log.Count -1];
                if (IsConsecutive(entity, last))
                {
                    if (entity.type == Entity.EventType.Update)
                    {
                        m_log.RemoveAt(m_log.Count - 1);
                    }
                    else if (entity.type != Entity.EventType.Promote && entity.type != Entity.EventType.Kick && entity.type != Entity.EventType.Accept && entity.type != Entity.EventType.Deny)
                        return false;
                }
            }
            m_log.Add(entity);
            // When this type exceeds its limit, only the oldest entry of this type is removed and
            // the total check is skipped, since the total count then equals what it was before the
            // Add.
            int typeC = m_log.Count(e => e.type == entity.type);
            if (typeC > MAX_TYPE_SIZE)
                m_log.Remove(m_log.Find(e => e.type == entity.type));
            else if (m_log.Count > MAX_LOG_SIZE)
                m_log.RemoveAt(0);
            return true;
        }
        #endregion

        #region Parsing
        public string SerializeToString()
        {
            char c = '*';
            StringBuilder sb = new StringBuilder();
            for (int j = 0; j < m_log.Count; j++)
            {
                if (j != 0)
                    sb.Append(c);
                sb.Append(m_log[j].SerializeToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Entries are added directly, not through Push, so no repeat or size limits are applied;
        /// parts that give null are skipped.
        /// </summary>
        public static GuildLog FromString(string serializedData)
        {
            char c = '*';
            string[] guildLogs = serializedData.Split(c);
            GuildLog g = new GuildLog();
            for (int j = 0; j < guildLogs.Length; j++)
            {
                var e = Entity.FromString(guildLogs[j]);
                if(e != null)
                    g.m_log.Add(e);
            }
            return g;
        }
        #endregion
    }
}
