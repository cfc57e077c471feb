/*
 * Walks an x element's subtree, giving each item and status child its own reader. Only the last
 * item is kept in Item, while every status is appended to Statuses.
 */
using System.Xml;
using System.Collections.Generic;

namespace ZenbeRio
{
  class XMPPX
    : XMPPDataReaderBase
  {
    public XMPPX(XMPPClient xmppClient, XmlReader reader)
      : base(xmppClient, reader)
    {}

    public XMPPItem Item { get; set; }

    public List<XMPPStatus> Statuses { get { return m_statuses; } } 

    protected override bool ProcessElement()
    {
      switch(m_xmlReader.Name)
      {
        case "item":
          // The pushed reader sits on top of the client's stack, so it consumes its child's
          // subtree before this reader reads further.
          Item = new XMPPItem(m_xmppClient, m_xmlReader.ReadSubtree());
          m_xmppClient.PushXMPPDataReader(Item);
          break;

        case "status":
          XMPPStatus status = new XMPPStatus(m_xmppClient, m_xmlReader.ReadSubtree());
          m_xmppClient.PushXMPPDataReader(status);
          m_statuses.Add(status);
          break;

        default:
          break;
      }

      return true;
    }

    private List<XMPPStatus> m_statuses = new List<XMPPStatus>();
  }
}
