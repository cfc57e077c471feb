/*
 * Base for readers that each walk one XML subtree, one node per Process call, passing element and
 * text nodes to overridable hooks. Process returns false while the subtree still has nodes and
 * true once it is finished, which is when Read runs out (the reader is then closed) or when a hook
 * returns false to end early.
 */
using System;
using System.Xml;


namespace ZenbeRio
{
  class XMPPDataReaderBase
    : IXMPPDataReader
  {
    protected XMPPClient m_xmppClient;

    // XML Stream Reader
    protected XmlReader m_xmlReader;
    // END XML Reader

    protected bool m_checkForData;

    public XMPPDataReaderBase(XMPPClient xmppClient, XmlReader reader)
    {
      m_xmppClient = xmppClient;
      m_xmlReader = reader;
    }

    public virtual bool Execute()
    {
      return true;
    }

    public virtual bool Process()
    {
      // NOTE: we are checking for data, before operating on ReadSubtree reader, because it throws ArgumentException regardles of MemoryStream capacity
      if (m_checkForData == true && m_xmppClient.IsDataAvailable == false)
        return false;

      if(m_xmlReader.Read() == true)
      {
        switch(m_xmlReader.NodeType)
        {
          case XmlNodeType.Element:
            if(ProcessElement() == false)
            {
              return true;
            }
            break;

          case XmlNodeType.Attribute:
            break;

          case XmlNodeType.Text:
            if(ProcessText() == false)
            {
              return true;
            }
            break;

          default:
            break;
        }

        // A node was consumed but the subtree is not finished, so the caller must call Process
        // again.
        return false;
      }
      else
      {
        Close();
        return true;
      }
    }

    public void Close()
    {
      try
      {
        // Exceptions from closing are swallowed, and the field is left null, so Process cannot be
        // called again after it has returned true.
        m_xmlReader.Close();
        m_xmlReader = null;
      }
      catch (Exception)
      {
      }
    }

    protected virtual bool ProcessText()
    {
        return true;
    }

    protected virtual bool ProcessElement()
    {
      return true;
    }
  }
}
