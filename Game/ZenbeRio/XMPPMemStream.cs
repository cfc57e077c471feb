/*
 * A byte queue exposed as a Stream. Write appends to the end of a growable buffer, and Read takes
 * bytes from the front and shifts the rest down, so bytes that have been read are gone. Length
 * reports the unread count, Position stays 0, and seeking is unsupported.
 */
using System;
using System.IO;

namespace ZenbeRio
{
	class XMPPMemStream : Stream
  {
    public XMPPMemStream()
    { }

    public override bool CanRead
    {
      get { return true; }
    }

    public override bool CanSeek
    {
	    get { return false; }
    }

    public override bool CanWrite
	  {
	    get { return true; }
    }

    public override long Length
	  {
	    get { return m_writePos; }
    }

    public override long Position
	  {
	    get { return 0; }
      set { throw new NotSupportedException(); }
    }
    
    public override void Flush()
    {
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      int bytesToCopy = count;
      if (m_writePos < count)
      {
        bytesToCopy = m_writePos;
      }

      if (bytesToCopy > 0)
      {
        Array.Copy(m_buffer, 0, buffer, offset, bytesToCopy);

        // Example: with 10 bytes queued, a Read of 4 copies bytes 0 to 3, sets m_writePos to 6 and
        // moves bytes 4 to 9 to the front; a following Read of 20 returns 6 and empties the queue.
        if (bytesToCopy == m_writePos)
        {
          m_writePos = 0;
        }
        else
        {
          m_writePos -= bytesToCopy;

          Array.Copy(m_buffer, bytesToCopy, m_buffer, 0, m_writePos);
        }
      }

      return bytesToCopy;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      throw new NotSupportedException();
    }

    public override void SetLength(long value)
    {
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      // Grows by doubling, or to the exact needed size when doubling is not enough; because of the
      // >= test it also grows when the data would just fit.
      if((count + m_writePos) >= m_buffer.Length)
      {
        int newBufferLen = m_buffer.Length * 2;
        if(newBufferLen < (count + m_writePos))
        {
          newBufferLen = (count + m_writePos);
        }
        
        byte[] newBuffer = new byte[newBufferLen];
        Array.Copy(m_buffer, newBuffer, m_buffer.Length);
        m_buffer = newBuffer;
      }

      Array.Copy(buffer, offset, m_buffer, m_writePos, count);
      m_writePos += count;
    }

    private byte[] m_buffer              = new byte[4096*64];
    private int    m_writePos            = 0;
  }
}
