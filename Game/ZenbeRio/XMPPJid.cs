/*
 * Stores the text of a jid element in Id, converting the string to JId; a later text node
 * overwrites an earlier one.
 */
using System.Xml;

namespace ZenbeRio
{
  class XMPPJid
    : XMPPDataReaderBase
  {
    public XMPPJid(XMPPClient xmppClient, XmlReader reader)
      : base(xmppClient, reader)
    {}

    public JId Id { get; set; }

    protected override bool ProcessText()
    {
      Id = m_xmlReader.Value;

      return true;
    }
  }
}
