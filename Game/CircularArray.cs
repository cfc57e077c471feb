/*
 * Double-ended ring buffer of job queue entries that grows on demand; JobsManager keeps one per
 * queue type and priority, appending with PushBack and taking with PopFront while holding a lock
 * on the instance. m_startIndex marks the first item and m_endIndex one past the last, both
 * wrapping at m_capacity.
 */
using JobQueueEntry = JobsManager.JobQueueEntry;

public class CircularArray
{
  private JobQueueEntry[] m_buffer;
  private int m_capacity, m_startIndex, m_endIndex, m_count;

  public CircularArray()
  {
    ResizeInternalBuffer(10); // set initial buffer to some value other than 0
  }

  public CircularArray(int capacity)
  {
    ResizeInternalBuffer(capacity);
  }

  public int Count
  {
    get
    {
      return m_count;
    }
  }

  public JobQueueEntry this[int i]
  {
    get
    {
      // Logical index i counts from the front and wraps: with start 8 and capacity 10, i = 3 reads
      // slot 1.
      return m_buffer[(m_startIndex + i) % m_capacity];
    }
    set
    {
      m_buffer[(m_startIndex + i) % m_capacity] = value;
    }
  }

  public void Clear()
  {
    m_capacity = 0;
    m_startIndex = 0;
    m_endIndex = 0;
    m_count = 0;
    // After this the buffer is null and capacity 0, so the next push resizes to 10.
    m_buffer = null;
  }

  public void PushFront(JobQueueEntry item)
  {
    if (m_count + 1 > m_capacity)
    {
      // Doubles when full, or uses 10 when the buffer was cleared to capacity 0.
      ResizeInternalBuffer(m_capacity > 0 ? m_capacity*2 : 10);
    }

    m_startIndex--;
    if (m_startIndex < 0)
    {
      m_startIndex = m_capacity - 1;
    }

    m_buffer[m_startIndex] = item;
    m_count++;
  }

  public void PushBack(JobQueueEntry item)
  {
    if (m_count + 1 > m_capacity)
    {
      ResizeInternalBuffer(m_capacity > 0 ? m_capacity*2 : 10);
    }

    if (m_endIndex >= m_capacity)
    {
      m_endIndex = 0;
    }

    m_buffer[m_endIndex] = item;
    m_endIndex++;
    m_count++;
  }

  public JobQueueEntry PopFront()
  {
    if (m_count == 0)
    {
      return null;
    }

    JobQueueEntry item = m_buffer[m_startIndex];
    // Clears the slot so the buffer no longer references the popped entry.
    m_buffer[m_startIndex] = null;
    m_startIndex++;

    if (m_startIndex >= m_capacity)
    {
      m_startIndex = 0;
    }

    m_count--;
    return item;
  }


  public JobQueueEntry PopBack()
  {
    if (m_count == 0)
    {
      return null;
    }

    // m_endIndex may sit at 0 after wrapping; treating it as m_capacity makes the last item slot
    // m_capacity - 1.
    if (m_endIndex <= 0)
    {
      m_endIndex = m_capacity;
    }

    JobQueueEntry item = m_buffer[m_endIndex - 1];
    m_buffer[m_endIndex - 1] = null;
    m_endIndex--;

    if (m_endIndex <= 0)
    {
      m_endIndex = m_capacity;
    }

    m_count--;
    return item;
  }


  private void ResizeInternalBuffer(int capacity)
  {
    JobQueueEntry[] newBuffer = new JobQueueEntry[capacity];
    if (m_count == 0)
    {
      m_buffer = newBuffer;
      m_startIndex = m_endIndex = 0;
      m_capacity = capacity;
      return;
    }

    // A full buffer has start equal to end and takes the wrapped path: with capacity 4 and start
    // 2, slots 2 and 3 are copied first, then 0 and 1.
    if (m_startIndex < m_endIndex)
    {
      for (int i = 0; i < m_count; i++)
      {
        newBuffer[i] = m_buffer[m_startIndex + i];
      }
    }
    else
    {
      int amountLeftAtEnd = m_capacity - m_startIndex;
      for (int j = 0; j < amountLeftAtEnd; j++)
      {
        newBuffer[j] = m_buffer[m_startIndex + j];
      }

      for (int z = 0; z < m_endIndex; z++)
      {
        newBuffer[z + amountLeftAtEnd] = m_buffer[z];
      }
    }

    // Items are now contiguous from slot 0, so end equals count.
    m_buffer = newBuffer;
    m_startIndex = 0;
    m_endIndex = m_count;
    m_capacity = capacity;
  }
}
