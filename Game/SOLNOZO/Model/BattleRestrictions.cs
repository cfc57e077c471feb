/*
 * Holds, for each restriction kind (units, heroes, special attacks), a list of blocked ids and
 * answers whether an id is blocked. FromString fills the lists from text; the three IsXBlocked
 * methods pass their kind to IsRestricted, which scans the matching list.
 */
using System.Collections.Generic;

namespace SOLNOZO.Model
{
    public class BattleRestrictions
    {

        #region Variables

        public enum RestrictionType
        {
            Unit = 0,
            Hero,
            Attack
        }

        public readonly int m_maxSize;
        private List<int>[] m_restrictions;

        #endregion
        public BattleRestrictions()
        {
            // One list per enum member, so adding a RestrictionType member adds a list; with three
            // members this is 3.
            m_maxSize = System.Enum.GetNames(typeof(RestrictionType)).Length;
            m_restrictions = new List<int>[m_maxSize];
            for (int i = 0; i < m_maxSize; i++)
            {
                m_restrictions[i] = new List<int>();
            }
        }

        /// <summary>
        /// Groups are split by '#', then by '*'; the first element picks the list, the rest are
        /// ids, e.g. "0*5*7#1*3" blocks units 5 and 7 and hero 3.
        /// </summary>
        public static BattleRestrictions FromString(string data)
		{
            BattleRestrictions restrictions = new BattleRestrictions();
            var lists = data.Split('#');
            foreach (string list in lists)
            {
                var elements = list.Split('*');
                int type = int.Parse(elements[0]);
                for (int j = 1; j < elements.Length; j++)
                {
                    restrictions.m_restrictions[type].Add(int.Parse(elements[j]));
                }
            }

            return restrictions;
        }

        /// <summary>
        /// Returns the stored list itself, so changes made to it change later checks.
        /// </summary>
        public List<int> GetRestrictionList(RestrictionType type)
        {
           return m_restrictions[(int)type];
        }

        public void AddRestriction(int id, int type)
        {
            m_restrictions[type].Add(id);
        }

        public bool IsTroopBlocked(int id)
		{
            return IsRestricted(id, (int)RestrictionType.Unit);
		}
		
		public bool IsHeroBlocked(int id)
		{
            return IsRestricted(id, (int)RestrictionType.Hero);
		}

        public bool IsSpecialAttackBlocked(int id)
        {
            return IsRestricted(id, (int)RestrictionType.Attack);
        }
        #region Restriction check
        /// <summary>
        /// A type outside 0..m_maxSize-1 yields false instead of indexing the array; otherwise it
        /// is a linear scan of that list.
        /// </summary>
        private bool IsRestricted(int id, int type)
        {
            if (type >= 0 && type < m_maxSize)
            {
                for (int i = 0; i < m_restrictions[type].Count; i++)
                {
                    if (m_restrictions[type][i] == id)
                        return true;
                }
            }
            return false;
        }
        #endregion
    }
}
