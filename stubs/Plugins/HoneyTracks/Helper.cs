// Stand-in for the HoneyTracks SDK helpers (ThreadSafeQueue, TimeHelper) that the game's Transport uses.
using System;
using System.Collections.Generic;

namespace HoneyTracks.Helper
{
	/// <summary>A queue that several threads can use at once.</summary>
	public class ThreadSafeQueue<T>
	{
		readonly Queue<T> m_queue = new Queue<T>();

		public int Count
		{
			get
			{
				lock (m_queue)
					return m_queue.Count;
			}
		}

		public void Enqueue(T item)
		{
			lock (m_queue)
				m_queue.Enqueue(item);
		}

		public bool TryDequeue(out T item)
		{
			lock (m_queue)
				return m_queue.TryDequeue(out item);
		}
	}

	public static class TimeHelper
	{
		/// <summary>Milliseconds since 1970-01-01 UTC.</summary>
		public static long GetCurrentTimestampMilliseconds() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
	}
}
