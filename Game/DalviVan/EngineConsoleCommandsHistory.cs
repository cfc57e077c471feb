/*
 * Keeps at most 100 typed commands, dropping the oldest first, with a cursor that each push resets
 * past the newest entry.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DalviVan
{
	internal class EngineConsoleCommandsHistory
	{
		private const int HISTORY_LIMIT = 100;

		private List<string> m_history = new List<string>();

		/// <summary>
		/// Ranges from 0 to Count, where Count means the empty slot. With a, b, c pushed, pos is 3:
		/// back gives c, back gives b, forward c, forward empty.
		/// </summary>
		private int m_pos;

		public EngineConsoleCommandsHistory()
		{
		}

		public void PushCommand(string command)
		{
			m_history.Add(command);
			while (m_history.Count > HISTORY_LIMIT)
			{
				m_history.RemoveAt(0);
			}
			m_pos = m_history.Count;
		}

		public string GoBackward()
		{
			m_pos--;
			if (m_pos < 0)
			{
				m_pos = 0;
			}
			return GetCurrent();
		}

		public string GoForward()
		{
			m_pos++;
			if (m_pos > m_history.Count)
			{
				m_pos = m_history.Count;
			}
			return GetCurrent();
		}

		public string GetCurrent()
		{
			if (m_pos >= 0 && m_pos < m_history.Count)
			{
				return m_history[m_pos];
			}
			return string.Empty;
		}
	}
}
