/*
 * Reads one chat message element. The root tag's from, to and type attributes fill the matching
 * properties. A body child is handed to its own pushed reader, and a delay child only marks the
 * message as Delayed. Execute passes the filled message to the client's OnMessage.
 */
using System;
using System.Xml;

namespace ZenbeRio
{
	// Sample request:
	// <message from='romeo@example.net'
	//          to='juliet@example.com'
	//          type='chat'
	//          xml:lang='en'>
	//	<body>Art thou not Romeo, and a Montague?</body>
	// </message>

	internal class XMPPMessage : XMPPDataReaderBase
	{
		public XMPPMessage(XMPPClient xmppClient, XmlReader reader) : base(xmppClient, reader) { }
		public JId From { get; set; }
		public JId To { get; set; }
		public string Type { get; set; }
		public XMPPBody Body { get; set; }
		public bool Delayed { get; set; }

		public override bool Execute()
		{
			m_xmppClient.OnMessage(this);
			return true;
		}

		protected override bool ProcessElement()
		{
			var element = m_xmlReader.Name;
			switch (element)
			{
				case "message":
					// Each attribute read ends with MoveToElement, so the reader sits on the
					// element again before the next lookup. A missing attribute leaves its
					// property null.
					if (m_xmlReader.MoveToAttribute("from"))
					{
                        From = (JId)m_xmlReader.Value;
						m_xmlReader.MoveToElement();
					}
					if (m_xmlReader.MoveToAttribute("to"))
					{
                        To = (JId)m_xmlReader.Value;
						m_xmlReader.MoveToElement();
					}
					if (m_xmlReader.MoveToAttribute("type"))
					{
						Type = m_xmlReader.Value;
						m_xmlReader.MoveToElement();
					}
					break;

				case "body":
					Body = new XMPPBody(m_xmppClient, m_xmlReader.ReadSubtree());
					m_xmppClient.PushXMPPDataReader(Body);
					break;

				case "delay":
					// <delay xmlns='urn:xmpp:delay' stamp='2002-09-10T23:41:07Z' />
					Delayed = true;
					break;
			}

			return true;
		}
	}
}
