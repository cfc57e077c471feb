/*
 * Keeps the text of a body element in Text; each text node overwrites the last.
 */
using System.Xml;

namespace ZenbeRio
{
  class XMPPBody
    : XMPPDataReaderBase
  {
    public XMPPBody(XMPPClient xmppClient, XmlReader reader)
      : base(xmppClient, reader)
    {}

    public string Text { get; set; }

    protected override bool ProcessText()
    {
      Text = m_xmlReader.Value;

      return true;
    }
  }
}
