/*
 * Collects the authentication mechanism names the server lists. Each mechanism element gets its
 * own reader, whose ProcessText stores the element's text as Name. The parent keeps every such
 * reader in Mechanisms in document order.
 */
using System.Collections.Generic;
using System.Xml;

namespace ZenbeRio
{
	internal class XMPPMechanism : XMPPDataReaderBase
	{
		public XMPPMechanism(XMPPClient xmppClient, XmlReader reader) : base(xmppClient, reader) { }
		public string Name { get; set; }

		protected override bool ProcessText()
		{
			Name = m_xmlReader.Value;
			return true;
		}
	}

	//	<mechanisms xmlns="urn:ietf:params:xml:ns:xmpp-sasl">
	//	  <mechanism>PLAIN</mechanism>
	//	  <mechanism>DIGEST-MD5</mechanism>
	//	  <mechanism>SCRAM-SHA-1</mechanism>
	//	</mechanisms>

	internal class XMPPMechanisms : XMPPDataReaderBase
	{
		public XMPPMechanisms(XMPPClient xmppClient, XmlReader reader) : base(xmppClient, reader) { }
		private List<XMPPMechanism> m_mechanisms = new List<XMPPMechanism>();
		public List<XMPPMechanism> Mechanisms { get { return m_mechanisms; } }

		protected override bool ProcessElement()
		{
			var element = m_xmlReader.Name;
			switch(element)
			{
				case "mechanism":
					{
						var m = new XMPPMechanism(m_xmppClient, m_xmlReader.ReadSubtree());
						m_xmppClient.PushXMPPDataReader(m);
						// The entry is listed right away, but its Name is only filled once the
						// pushed reader processes the text.
						Mechanisms.Add(m);
					}
				break;
			}

			return true;
		}
	}
}
