/*
 * Collects an iq element's id and type attributes. For a bind child in the RFC 6120 binding
 * namespace, it pushes an XMPPBind reader over that child so the bound jid is parsed. When the
 * subtree is done, Execute hands this object to the client's OnIq.
 */
using System;
using System.Xml;

namespace ZenbeRio
{
  class XMPPIq
    : XMPPDataReaderBase
  {
    public XMPPIq(XMPPClient xmppClient, XmlReader reader)
      : base(xmppClient, reader)
    {}

    public string Id { get; set; }
    public string Type { get; set; }

    public XMPPBind Bind { get; set; }

    public override bool Execute()
    {
      m_xmppClient.OnIq(this);
      return true;
    }

    protected override bool ProcessElement()
    {
      switch(m_xmlReader.Name)
      {
        case "iq":
          // MoveToElement puts the reader back on the element after each attribute, so the next
          // lookup and the next Read start from there; a missing attribute leaves its property
          // null.
          if (m_xmlReader.MoveToAttribute("id") == true)
          {
            Id = m_xmlReader.Value;
            m_xmlReader.MoveToElement();
          }
          if (m_xmlReader.MoveToAttribute("type") == true)
          {
            Type = m_xmlReader.Value;
            m_xmlReader.MoveToElement();
          }
          break;

          // RFC 6120 Resource Binding
        case "bind":
          if(m_xmlReader.MoveToAttribute("xmlns") == true)
          {
            string xmlns = m_xmlReader.Value;
            m_xmlReader.MoveToElement();

            if(xmlns == "urn:ietf:params:xml:ns:xmpp-bind")
            {
              // RFC 6120

              Bind = new XMPPBind(m_xmppClient, m_xmlReader.ReadSubtree());
              m_xmppClient.PushXMPPDataReader(Bind);
            }
          }
          break;

        default:
          break;
      }

      return true;
    }
  }
}
