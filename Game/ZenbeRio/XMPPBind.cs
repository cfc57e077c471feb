/*
 * Reads a bind element's subtree; on a jid child it pushes an XMPPJid reader over that child onto
 * the client's reader stack and keeps it in Jid.
 */
using System.Xml;

namespace ZenbeRio
{
  class XMPPBind
    : XMPPDataReaderBase
  {
    public XMPPBind(XMPPClient xmppClient, XmlReader reader)
      : base(xmppClient, reader)
    {}

    public XMPPJid Jid { get; set; }

    protected override bool ProcessElement()
    {
      switch(m_xmlReader.Name)
      {
        case "jid":
          Jid = new XMPPJid(m_xmppClient, m_xmlReader.ReadSubtree());
          m_xmppClient.PushXMPPDataReader(Jid);
          break;

        default:
          break;
      }

      return true;
    }
  }
}
