/*
 * Reads a presence element's from, to, id and type attributes. For an x child in the MUC user
 * namespace, it pushes an XMPPX reader over that child so its item and status children are parsed.
 * Execute hands the finished object to the client's OnPresence.
 */
using System;
using System.Xml;

namespace ZenbeRio
{
  class XMPPPresence
    : XMPPDataReaderBase
  {
    public XMPPPresence(XMPPClient xmppClient, XmlReader reader)
      : base(xmppClient, reader)
    {}

    public JId From {get; set; }
    public JId To {get; set; }
    public string Id {get; set; }
    public string Type {get; set; }

    public XMPPX X { get; set; }

    public override bool Execute()
    {
      m_xmppClient.OnPresence(this);
      return true;
    }

    protected override bool ProcessElement()
    {
      switch(m_xmlReader.Name)
      {
        case "presence":
          // Each lookup is followed by MoveToElement so the reader is back on the element for the
          // next one; absent attributes leave their property null.
          if(m_xmlReader.MoveToAttribute("from") == true)
          {
            From = m_xmlReader.Value;
            m_xmlReader.MoveToElement();
          }
          if(m_xmlReader.MoveToAttribute("to") == true)
          {
            To = m_xmlReader.Value;
            m_xmlReader.MoveToElement();
          }
          if(m_xmlReader.MoveToAttribute("id") == true)
          {
            Id = m_xmlReader.Value;
            m_xmlReader.MoveToElement();
          }
          if(m_xmlReader.MoveToAttribute("type") == true)
          {
            Type = m_xmlReader.Value;
            m_xmlReader.MoveToElement();
          }
          break;

        case "x":
          if(m_xmlReader.MoveToAttribute("xmlns") == true)
          {
            string xmlns = m_xmlReader.Value;
            m_xmlReader.MoveToElement();

            // An x element in any other namespace gets no reader of its own, and X stays null.
            if(xmlns == "http://jabber.org/protocol/muc#user")
            {
              X = new XMPPX(m_xmppClient, m_xmlReader.ReadSubtree());
              m_xmppClient.PushXMPPDataReader(X);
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
