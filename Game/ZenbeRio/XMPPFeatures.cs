/*
 * Reads the stream features element and records which ones the server offers. Starttls and
 * mechanisms get their own child readers pushed to the client, while bind is kept only as a flag.
 * Each child counts only when its xmlns attribute equals the expected namespace string; otherwise
 * it is skipped and its property stays null or false. Execute hands the finished set to
 * OnFeaturesReceived.
 */
using System.Xml;

namespace ZenbeRio
{
	internal class XMPPFeatures : XMPPDataReaderBase
	{
		public XMPPFeatures(XMPPClient xmppClient, XmlReader reader) : base(xmppClient, reader) { }
		public XMPPStartTLS XMPPStartTLS { get; set; }
		public XMPPMechanisms XMPPMechanisms { get; set; }
		public bool Bind { get; set; }

		public override bool Execute()
		{
			m_xmppClient.OnFeaturesReceived(this);
			return true;
		}

		protected override bool ProcessElement()
		{
			// check element children
			string className;
			var element = m_xmlReader.Name;
			switch (element)
			{
				case "starttls":
					{
						if (m_xmlReader.MoveToAttribute("xmlns"))
						{
							className = m_xmlReader.Value;
							m_xmlReader.MoveToElement();
							if (className == "urn:ietf:params:xml:ns:xmpp-tls")
							{
								// ReadSubtree limits the child reader to this element and its
								// descendants, so it cannot read past the closing starttls tag.
								XMPPStartTLS = new XMPPStartTLS(m_xmppClient, m_xmlReader.ReadSubtree());
								m_xmppClient.PushXMPPDataReader(XMPPStartTLS);
							}
						}
					}
					break;

				case "mechanisms":
					{
						if (m_xmlReader.MoveToAttribute("xmlns"))
						{
							className = m_xmlReader.Value;
							m_xmlReader.MoveToElement();
							if (className == "urn:ietf:params:xml:ns:xmpp-sasl")
							{
								XMPPMechanisms = new XMPPMechanisms(m_xmppClient, m_xmlReader.ReadSubtree());
								m_xmppClient.PushXMPPDataReader(XMPPMechanisms);
							}
						}
					}
					break;

				case "bind":
					{
						if (m_xmlReader.MoveToAttribute("xmlns"))
						{
							className = m_xmlReader.Value;
							m_xmlReader.MoveToElement();
							if (className == "urn:ietf:params:xml:ns:xmpp-bind")
							{
								Bind = true;
							}
						}
					}
					break;
			}

			return true;
		}
	}
}
