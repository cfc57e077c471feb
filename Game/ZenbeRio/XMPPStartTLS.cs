/*
 * Reads a starttls feature and sets Required only when a required child element is met; without
 * that child it stays false.
 */
using System.Xml;

namespace ZenbeRio
{
	// Sample request:
	//<starttls xmlns="urn:ietf:params:xml:ns:xmpp-tls">
	//	<required />
	//</starttls>

	internal class XMPPStartTLS : XMPPDataReaderBase
	{
		public XMPPStartTLS(XMPPClient xmppClient, XmlReader reader) : base(xmppClient, reader) { }
		public bool Required { get; set; }

		protected override bool ProcessElement()
		{
			var element = m_xmlReader.Name;
			switch (element)
			{
				case "required":
					Required = true;
					break;
			}

			return true;
		}
	}
}
