/*
 * Reads the affiliation, role and jid attributes of an item element into properties, leaving any
 * absent one null; child elements are ignored.
 */
using System.Xml;

namespace ZenbeRio
{
  class XMPPItem
    : XMPPDataReaderBase
  {
    public XMPPItem(XMPPClient xmppClient, XmlReader reader)
      : base(xmppClient, reader)
    {}

    public string Affiliation { get; set; }
    public string Role { get; set; }
    public JId JId { get; set; }

    protected override bool ProcessElement()
    {
      switch(m_xmlReader.Name)
      {
        case "item":
          if (m_xmlReader.MoveToAttribute("affiliation") == true)
          {
            Affiliation = m_xmlReader.Value;
            m_xmlReader.MoveToElement();
          }
          if (m_xmlReader.MoveToAttribute("role") == true)
          {
            Role = m_xmlReader.Value;
            m_xmlReader.MoveToElement();
          }
          if (m_xmlReader.MoveToAttribute("jid") == true)
          {
            // The attribute string becomes a JId through JId's conversion from string.
            JId = m_xmlReader.Value;
            m_xmlReader.MoveToElement();
          }
          break;

        default:
          break;
      }

      return true;
    }
  }
}
