/*
 * Top-level reader for the server stream: it keeps the stream id from the opening tag. For each
 * stanza it meets (features, iq, message or presence), it builds a child reader over that subtree
 * and pushes it to the client. TLS proceed and SASL success are acted on directly through client
 * callbacks. Execute does nothing further, because results travel through the child readers and
 * callbacks.
 */
using System.Xml;

namespace ZenbeRio
{
	internal class XMPPStream : XMPPDataReaderBase
	{
		public XMPPStream(XMPPClient xmppClient, XmlReader reader) : base(xmppClient, reader)
		{
			m_checkForData = true;
		}

		public XMPPFeatures XMPPFeatures { get; set; }

		/// <summary>
		/// Stays empty until a stream:stream tag carrying an id attribute has been read.
		/// </summary>
		private string m_id = string.Empty;
		public string Id { get { return m_id; } }

		public override bool Execute()
		{
			return true;
		}

		protected override bool ProcessElement()
		{
			string className;
			var element = m_xmlReader.Name;
			// Names are matched as raw qualified names, so the header and features tags are
			// recognised only with the stream: prefix.
			switch(element)
			{
				case "stream:stream":
					// sample response:
					// <stream:stream xmlns:stream='http://etherx.jabber.org/streams'
					// xmlns='jabber:client' from='domain.tld' id='84e04d8c-a98c-4a6b-a1d9-a417f6911590'
					// xml:lang='...' version='1.0'>
					{
						if (m_xmlReader.MoveToAttribute("id"))
						{
							m_id = m_xmlReader.Value;
							m_xmlReader.MoveToElement();
						}
					}
					break;

				case "stream:features":
					{
						XMPPFeatures = new XMPPFeatures(m_xmppClient, m_xmlReader.ReadSubtree());
						m_xmppClient.PushXMPPDataReader(XMPPFeatures);
					}
					break;

				case "proceed":
					// Sample request:
					// <proceed xmlns='urn:ietf:params:xml:ns:xmpp-tls' />
					if (m_xmlReader.MoveToAttribute("xmlns"))
					{
						className = m_xmlReader.Value;
						m_xmlReader.MoveToElement();
						if (className == "urn:ietf:params:xml:ns:xmpp-tls")
						{
							m_xmppClient.OnTlsProceed();
							// Only proceed and success end processing with false, and only when
							// their xmlns matches; an unexpected namespace falls through to break
							// and returns true like any ignored element.
							return false; // we should continue with TLS stream
						}
					}
					break;

				case "success":
					// Sample request:
					// <success xmlns='urn:ietf:params:xml:ns:xmpp-sasl'/>
					if (m_xmlReader.MoveToAttribute("xmlns"))
					{
						className = m_xmlReader.Value;
						m_xmlReader.MoveToElement();
						if (className == "urn:ietf:params:xml:ns:xmpp-sasl")
						{
							m_xmppClient.OnAuthSucceed();
							return false; // we should continue with next stream
						}
					}
					break;


				case "iq":
					{
						// Sample request:
						// <iq id="some-id-number" type="result">
						//  <bind xmlns="urn:ietf:params:xml:ns:xmpp-bind">
						//    <jid>user@domain.tld/resource-id-str</jid>
						//  </bind>
						// </iq>

						var iq = new XMPPIq(m_xmppClient, m_xmlReader.ReadSubtree());
						m_xmppClient.PushXMPPDataReader(iq);
					}
					break;

				case "message":
					{
						var msg = new XMPPMessage(m_xmppClient, m_xmlReader.ReadSubtree());
						m_xmppClient.PushXMPPDataReader(msg);
					}
					break;

				case "presence":
					{
						var pres = new XMPPPresence(m_xmppClient, m_xmlReader.ReadSubtree());
						m_xmppClient.PushXMPPDataReader(pres);
					}
					break;
			}

			return true;
		}
	}
}
