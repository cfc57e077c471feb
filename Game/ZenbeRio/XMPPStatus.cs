/*
 * Reads the code attribute of a status element into Code, which stays null when the attribute is
 * absent; nothing else in the subtree is used.
 */
using System.Xml;

namespace ZenbeRio
{
  class XMPPStatus
    : XMPPDataReaderBase
  {
    public XMPPStatus(XMPPClient xmppClient, XmlReader reader)
      : base(xmppClient, reader)
    {}

    public string Code { get; set; }

    protected override bool ProcessElement()
    {
      switch(m_xmlReader.Name)
      {
        case "status":
          if (m_xmlReader.MoveToAttribute("code") == true)
          {
            Code = m_xmlReader.Value;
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
