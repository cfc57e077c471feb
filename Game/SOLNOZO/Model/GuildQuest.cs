/*
 * Models a guild quest on a grid map of villages joined by straight connections, and answers what
 * can be attacked and how strong villages are for a given progress. A node is alive until progress
 * marks its map finished, and entry points are never alive; a connection is passable once either
 * end is not alive, so a live node becomes attackable when it touches a cleared node or an entry
 * point. Boost villages raise the HP and damage multipliers of live nodes in range while they are
 * alive themselves. The quest counts as finished when every stronghold is finished.
 * GuildQuest.FromString reads quest fields split by '%', the last being the map text.
 */
using System;
using System.Collections.Generic;
using DalviVan.SecureTypes;
using UnityEngine;

namespace SOLNOZO.Model
{
    #region Guild quest map

    public class GuildQuestMap
    {
        private int m_sizeX;
        private int m_sizeY;
        public int SizeX { get { return m_sizeX; } }
        public int SizeY { get { return m_sizeY; } }
        /// <summary>
        /// Node ids equal their index in this list, since FromString gives each node the list count
        /// at parse time.
        /// </summary>
        public List<Node> m_nodes { get; private set; }
        public List<Connection> m_connections { get; private set; }
        /// <summary>
        /// Sum of GetLength over all parsed connections.
        /// </summary>
        public int m_connectionsLength { get; private set; }
        private List<Node> m_strongholds;
        private List<Node> m_boostVillages;

        /// <summary>
        /// Every stronghold must have a finished progress entry; a stronghold with no entry counts
        /// as unfinished. With no strongholds the result is true.
        /// </summary>
        public bool IsQuestFinished(GuildQuestProgress progress)
        {
            List<int> keys = new List<int>(progress.m_mapsProgresses.Keys);
            Dictionary<int, GuildQuestProgress.MapProgress> maps = progress.m_mapsProgresses;
            for (int i = 0; i < m_strongholds.Count; i++)
            {
                if (maps.ContainsKey(m_strongholds[i].m_id))
                {
                    if (!maps[m_strongholds[i].m_id].IsFinished())
                        return false;
                }
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Counts all non-entry-point nodes, or only the live ones when onlyAlive is set.
        /// </summary>
        public int CountIslands(GuildQuestProgress progress, bool onlyAlive = false)
        {
            int count = 0;
            for (int i = 0; i < m_nodes.Count; i++)
            {
                if (m_nodes[i].m_type != Node.VillageType.entryPoint)
                    if (!onlyAlive || m_nodes[i].IsAlive(progress))
                        count++;
            }
            return count;
        }


        /// <summary>
        /// Collects node ids (m_id), not m_mapIndex values, of nodes passing Node.CanAttack.
        /// </summary>
        public List<int> GetListOfAttackableMapIds(GuildQuestProgress progress)
        {
            List<int> attackableMapIndexes = new List<int>();
            for (int i = 0; i < m_nodes.Count; i++)
            {
                if (m_nodes[i].CanAttack(progress))
                    attackableMapIndexes.Add(m_nodes[i].m_id);
            }
            return attackableMapIndexes;
        }

        /// <summary>
        /// nodeId indexes m_nodes, which works because node ids equal list positions.
        /// </summary>
        public float GetVillageHPBoost(int nodeId, GuildQuestProgress progress)
        {
            return GetVillageHPBoost(m_nodes[nodeId], progress);
        }

        /// <summary>
        /// Starts at 1 and adds the HP boost of each live boost village in range, e.g. two villages
        /// giving 0.2 and 0.1 result in 1.3.
        /// </summary>
        public float GetVillageHPBoost(Node node, GuildQuestProgress progress)
        {
            float hpBoost = 1;
            for (int i = 0; i < m_boostVillages.Count; i++)
            {
                if (node.IsInRangeOfBoostVillage(m_boostVillages[i], progress))
                {
                    hpBoost += m_boostVillages[i].m_boostHP;
                }
            }
            return hpBoost;
        }

        public float GetVillageDamageBoost(int nodeId, GuildQuestProgress progress)
        {
            return GetVillageDamageBoost(m_nodes[nodeId], progress);
        }

        public float GetVillageDamageBoost(Node node, GuildQuestProgress progress)
        {
            float damageBoost = 1;
            for (int i = 0; i < m_boostVillages.Count; i++)
            {
                if (node.IsInRangeOfBoostVillage(m_boostVillages[i], progress))
                {
                    damageBoost += m_boostVillages[i].m_boostDMG;
                }
            }
            return damageBoost;
        }

        public bool IsNodeInRangeOfBoost(Node node, GuildQuestProgress progress)
        {
            for (int i = 0; i < m_boostVillages.Count; i++)
            {
                if (node.IsInRangeOfBoostVillage(m_boostVillages[i], progress))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks only the lock and whether the node is alive, not whether any connection is
        /// passable.
        /// </summary>
        public bool CanAttackMap(Node node, GuildQuestProgress progress)
        {
            return !progress.IsMapLocked(node.m_id) && node.IsAlive(progress);
        }

        /// <summary>
        /// Returns the first node with that map index, or null. Entry points keep m_mapIndex 0, so
        /// they also match 0.
        /// </summary>
        public Node GetNodeByMapId(int mapId)
        {
            for (int i = 0; i < m_nodes.Count; i++)
            {
                if (m_nodes[i].m_mapIndex == mapId)
                    return m_nodes[i];
            }
            return null;
        }

        public class Node
        {
            /// <summary>
            /// Used both as the scale for the stored boost range and as the tolerance in the range
            /// check.
            /// </summary>
            private const float m_extraDistance = 0.1f;
            public readonly int m_x;
            public readonly int m_y;
            public readonly int m_id;
            public readonly int m_experience;
            /// <summary>
            /// One slot per Direction; a node keeps at most one connection per direction, and a
            /// later one in the same direction replaces the earlier.
            /// </summary>
            private Connection[] m_connections = new Connection[(int)Connection.Direction.nY + 1];
            private bool[] m_availableDirections = new bool[(int)Connection.Direction.nY + 1];
            public enum VillageType
            {
                standard = 0,
                entryPoint,
                stronghold,
                boost,
            }
            public VillageType m_type { get; private set; }
            public SecureFloat m_boostRange { get; private set; }
            public SecureFloat m_boostDMG { get; private set; }
            public SecureFloat m_boostHP { get; private set; }
            public int m_mapIndex { get; private set; }
            public BattleRestrictions m_battleRestriction { get; private set; }
            /// <summary>
            /// Boost values and map index start at 0; FromString sets them afterwards from the
            /// text.
            /// </summary>
            public Node(int id, int x, int y, VillageType type, int experience)
            {
                this.m_x = x;
                this.m_y = y;
                this.m_id = id;
                this.m_experience = experience;
                m_type = type;
                m_boostHP = 0f;
                m_boostDMG = 0f;
                m_boostRange = 0f;
                m_mapIndex = 0;
            }

            /// <summary>
            /// Ignores connections that do not touch this node; the slot is the direction as seen
            /// from this node.
            /// </summary>
            public void AddConnection(Connection connection)
            {
                if (connection.m_v1 == this || connection.m_v2 == this)
                {
                    m_connections[(int)connection.GetConnectionDirection(this)] = connection;
                }
            }

            /// <summary>
            /// Refills and returns the same array each call, so a kept result is overwritten by the
            /// next call.
            /// </summary>
            public bool[] GetListOfAvaliableDirections(GuildQuestProgress progress)
            {
                for (int i = 0; i < m_connections.Length; i++)
                {
                    m_availableDirections[i] = m_connections[i] != null && m_connections[i].IsPassable(progress);
                }

                return m_availableDirections;
            }

            /// <summary>
            /// A live node is attackable when at least one of its connections has a non-live end.
            /// </summary>
            public bool CanAttack(GuildQuestProgress progress)
            {
                if (!IsAlive(progress))
                    return false;
                for (int i = 0; i < m_connections.Length; i++)
                {
                    if (m_connections[i] != null)
                    {
                        if (m_connections[i].IsPassable(progress))
                            return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Alive unless progress has a finished entry for this id; a null progress or a missing
            /// entry counts as alive. Entry points are never alive.
            /// </summary>
            public bool IsAlive(GuildQuestProgress progress)
            {
                return ((progress == null || (progress.m_mapsProgresses.ContainsKey(m_id) && !progress.m_mapsProgresses[m_id].IsFinished()) || !progress.m_mapsProgresses.ContainsKey(m_id))
                    && m_type != VillageType.entryPoint);
            }

            /// <summary>
            /// Range is checked with a 0.1 tolerance: with range 2.5, distance 2.55 gives 2.45 &lt;
            /// 2.5 and is in range, while 2.6 gives 2.5 and is not.
            /// </summary>
            public bool IsInRangeOfBoostVillage(Node boostNode, GuildQuestProgress progress)
            {
                return boostNode.IsAlive(progress) && this.IsAlive(progress) && boostNode.m_type == VillageType.boost && DistanceFromNode(boostNode) - m_extraDistance < boostNode.m_boostRange;
            }

            /// <summary>
            /// Euclidean distance between grid positions.
            /// </summary>
            public float DistanceFromNode(Node node)
            {
                return Mathf.Sqrt(Mathf.Pow(m_x - node.m_x, 2) + Mathf.Pow(m_y - node.m_y, 2));
            }

            /// <summary>
            /// Fields are x:y:type:experience, then for non-entry nodes mapIndex, then for boost
            /// nodes range:damage:hp, then optional restrictions.
            /// </summary>
            public static Node FromString(string data, int id)
            {
                string[] dataArr = data.Split(':');
                int currentId = 0;
                Node node = new Node(id, int.Parse(dataArr[currentId++]), int.Parse(dataArr[currentId++]), (VillageType)int.Parse(dataArr[currentId++]), int.Parse(dataArr[currentId++]));

                if (node.m_type != VillageType.entryPoint)
                {
                    node.m_mapIndex = int.Parse(dataArr[currentId++]);

                    if (node.m_type == VillageType.boost)
                    {
                        // Range is stored in tenths, e.g. 25 becomes 2.5.
                        node.m_boostRange = int.Parse(dataArr[currentId++]) * m_extraDistance;
                        // Damage and HP are stored as percent, e.g. 20 becomes 0.2.
                        node.m_boostDMG = int.Parse(dataArr[currentId++]) * 0.01f;
                        node.m_boostHP = int.Parse(dataArr[currentId++]) * 0.01f;
                    }

                    // Restrictions are read only when a field remains, so m_battleRestriction
                    // stays null otherwise.
                    if (currentId < dataArr.Length)
                    {
                        node.m_battleRestriction = BattleRestrictions.FromString(dataArr[currentId++]);
                    }
                }

                return node;
            }
        }


        public class Connection
        {

            public readonly Node m_v1;
            public readonly Node m_v2;
            private Vector2 m_startPos;
            private int m_length = -1;
            public enum Direction
            {
                pX = 0,
                pY,
                nX,
                nY
            }

            /// <summary>
            /// Creating a connection registers it on both nodes, so construction changes the nodes'
            /// direction slots.
            /// </summary>
            public Connection(Node v1, Node v2)
            {
                m_v1 = v1;
                m_v2 = v2;
                v1.AddConnection(this);
                v2.AddConnection(this);
                // Start is the lower corner of the two endpoints, e.g. (2,7) and (2,3) give (2,3).
                m_startPos = new Vector2(Mathf.Min(m_v1.m_x, m_v2.m_x), Mathf.Min(m_v1.m_y, m_v2.m_y));
                // Length is the larger of the x and y gaps, e.g. (2,3) to (2,7) gives 4.
                m_length = Mathf.Max(Mathf.Abs(m_v1.m_x - m_v2.m_x), Mathf.Abs(m_v1.m_y - m_v2.m_y));
            }

            public Direction GetConnectionDirection()
            {
                return GetConnectionDirection(m_v1);
            }

            /// <summary>
            /// Seen from m_v1: v2 at larger x gives nX, smaller x gives pX, equal x with smaller y
            /// gives pY, otherwise nY. Seen from m_v2 the value moves two places, giving the
            /// opposite, e.g. nX (2) becomes pX (0). Any node other than m_v2 is treated as m_v1.
            /// </summary>
            public Direction GetConnectionDirection(Node fromNode)
            {
                Direction activeDir = Direction.nY;
                if (m_v1.m_x < m_v2.m_x)
                {
                    activeDir = Direction.nX;
                }
                else if (m_v1.m_x > m_v2.m_x)
                {
                    activeDir = Direction.pX;
                }
                else if (m_v1.m_y > m_v2.m_y)
                {
                    activeDir = Direction.pY;
                }

                if (fromNode == m_v2)
                    activeDir = (Direction)(((int)activeDir + 2) % 4);

                return activeDir;
            }

            /// <summary>
            /// False only when both ends are alive.
            /// </summary>
            public bool IsPassable(GuildQuestProgress progress)
            {
                return !(m_v1.IsAlive(progress) && m_v2.IsAlive(progress));
            }

            public int GetLength()
            {
                return m_length;
            }

            public Vector2 GetStartPosition()
            {
                return m_startPos;
            }

            /// <summary>
            /// Reads two node list indices "a:b"; a connection from a node to itself gives null.
            /// </summary>
            public static Connection FromString(string data, List<Node> nodes)
            {
                string[] splitData = data.Split(':');
                int firstNodeIndex = int.Parse(splitData[0]);
                int secondNodeIndex = int.Parse(splitData[1]);
                if (firstNodeIndex != secondNodeIndex)
                    return new Connection(nodes[firstNodeIndex], nodes[secondNodeIndex]);
                return null;
            }
        }
        /// <summary>
        /// Sections are split by '|': first the nodes, then the connections, each joined by '$'.
        /// </summary>
        public static GuildQuestMap FromString(string data)
        {
            GuildQuestMap map = new GuildQuestMap();
            char splitChar = '$';
            int currentArrayId = 0;
            string[] sections = data.Split('|');
            string[] questNodes = sections[currentArrayId++].Split(splitChar);
            map.m_nodes = new List<Node>(questNodes.Length);
            map.m_strongholds = new List<Node>();
            map.m_boostVillages = new List<Node>();
            int maxX = 0, maxY = 0;
            Node node = null;
            int i;
            for (i = 0; i < questNodes.Length; i++)
            {
                node = Node.FromString(questNodes[i], map.m_nodes.Count);
                map.m_nodes.Add(node);
                maxX = Mathf.Max(maxX, map.m_nodes[i].m_x);
                maxY = Mathf.Max(maxY, map.m_nodes[i].m_y);
                if(node.m_type == Node.VillageType.stronghold)
                {
                    map.m_strongholds.Add(node);
                }
                if(node.m_type == Node.VillageType.boost)
                {
                    map.m_boostVillages.Add(node);
                }
            }
            // Size is the largest coordinate plus one, e.g. a largest x of 9 gives SizeX 10.
            map.m_sizeX = maxX + 1;
            map.m_sizeY = maxY + 1;
            questNodes = sections[currentArrayId++].Split(splitChar);
            map.m_connections = new List<Connection>(questNodes.Length);
            Connection connection = null;

            for (i = 0; i < questNodes.Length; i++)
            {
                connection = Connection.FromString(questNodes[i], map.m_nodes);
                // Null connections are skipped, so they add neither to the list nor to the total
                // length.
                if (connection != null)
                {
                    map.m_connections.Add(connection);
                    map.m_connectionsLength += connection.GetLength();
                }
            }

            return map;
        }
    }

    #endregion

    public class GuildQuest
    {
        public readonly int m_id;
        public readonly string m_name;

        public readonly GuildQuestMap m_map;

        public readonly int m_category;
        private int m_experience;
        public readonly int m_minLvl;
        public GuildQuest(int id, string name, int category, int experience, int minLvl, GuildQuestMap map)
        {
            m_id = id;
            m_name = name;
            m_category = category;
            m_experience = experience;
            m_map = map;
            m_minLvl = minLvl;
        }

        public bool IsQuestFinished(GuildQuestProgress progress)
        {
            // A null progress, a progress that reports itself finished, or all strongholds
            // finished each count as finished.
            return progress == null || progress.IsQuestFinished() || m_map.IsQuestFinished(progress);
        }

        public int GetExperienceForQuest(int difficulty)
        {
            return GetExperienceForQuest(m_experience, difficulty);
        }

        /// <summary>
        /// Adds 25% of the base per difficulty step and truncates, e.g. base 100 at difficulty 3
        /// gives 175, and base 10 at difficulty 1 gives 12.
        /// </summary>
        public static int GetExperienceForQuest(int baseExperience, int difficulty)
        {
            return (int)(baseExperience * (1 + 0.25 * difficulty));
        }

        public float GetVillageHPBoost(int nodeId, GuildQuestProgress progress)
        {
            // The difficulty term is added to the map's multiplier, e.g. a map boost of 1.3 at
            // difficulty 2 gives 1.5; a null progress uses difficulty 0.
            return m_map.GetVillageHPBoost(nodeId, progress) + GetMultipilerByDifficulty(progress == null ? 0 : progress.m_difficulty);
        }

        public float GetVillageHPBoost(GuildQuestMap.Node node, GuildQuestProgress progress)
        {
            return m_map.GetVillageHPBoost(node, progress) + GetMultipilerByDifficulty(progress == null ? 0 : progress.m_difficulty);
        }

        public float GetVillageDamageBoost(int nodeId, GuildQuestProgress progress)
        {
            return m_map.GetVillageDamageBoost(nodeId, progress) + GetMultipilerByDifficulty(progress == null ? 0 : progress.m_difficulty);
        }

        public float GetVillageDamageBoost(GuildQuestMap.Node node, GuildQuestProgress progress)
        {
            return m_map.GetVillageDamageBoost(node, progress) + GetMultipilerByDifficulty(progress == null ? 0 : progress.m_difficulty);
        }

        /// <summary>
        /// Adds 0.1 per difficulty step.
        /// </summary>
        public static float GetMultipilerByDifficulty(int difficulty)
        {
            return 0.1f * difficulty;
        }

        public GuildQuestMap.Node GetNode(int id)
        {
            return m_map.m_nodes[id];
        }

        public GuildQuestMap.Node GetNodeByMapId(int mapId)
        {
            return m_map.GetNodeByMapId(mapId);
        }

        /// <summary>
        /// Fields are id%name%category%experience%minLvl%map, read in this order.
        /// </summary>
        public static GuildQuest FromString(string data)
        {
            int currentId = 0;
            string[] fields = data.Split('%');
            GuildQuest quest = new GuildQuest(
                    int.Parse(fields[currentId++]),
                    fields[currentId++],
                    int.Parse(fields[currentId++]),
                    int.Parse(fields[currentId++]),
                    int.Parse(fields[currentId++]),
                    GuildQuestMap.FromString(fields[currentId++]));

            return quest;
        }
    }
}
