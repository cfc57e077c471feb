/*
 * Keeps a list of flags that grows when written, reads false past its end, and turns into and back
 * from a text of '1' and '0' characters through ToString and FromString.
 */
using System.Collections.Generic;
using System.Text;

namespace SOLNOZO.Model {
    /// <summary>
    /// List of boolean values for serialization.
    /// </summary>
    public class BooleanListSerializable {
        private List<bool> m_data;
        
        public BooleanListSerializable() {
            m_data = new List<bool>();
        }

        /// <summary>
        /// Returns the value at the ith index. If i is larger than the size
        /// of this array, false is returned.
        /// </summary>
        public bool this[int i] {
            get {
                return m_data.Count > i ? m_data[i] : false;
            }
            set {
                // Pads with false up to index i. For example, with 2 items, setting [5] adds false
                // at 2, 3 and 4, then appends the value, giving 6 items.
                while (m_data.Count < i) {
                    m_data.Add(false);
                }
                if (m_data.Count == i) {
                    m_data.Add(value);
                } else {
                   m_data[i] = value; 
                }
            }
        }

        public string ToString() {
            StringBuilder sb = new StringBuilder(m_data.Count);
            for (int i = 0; i < m_data.Count; i++) {
                // Writes one character per flag, so the text length equals Count.
                sb.Append(m_data[i] ? '1' : '0');
            }
            return sb.ToString();
        }

        public static BooleanListSerializable FromString(string value) {
            BooleanListSerializable list = new BooleanListSerializable();
            for (int i = 0; i < value.Length; i++) {
                // Any character other than '1' becomes false.
                list.m_data.Add(value[i] == '1');
            }
            return list;
        }
    }
}
