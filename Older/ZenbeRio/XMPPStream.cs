/*
 * Dispatches the top-level elements of the XMPP stream. It keeps the stream id from the
 * stream:stream header. Features, iq, message and presence elements are handed to new readers
 * built on subtrees and pushed onto the client. TLS proceed and SASL success in their matching
 * namespaces are reported to the client, and on those two paths ProcessElement returns false;
 * every other path returns true.
 */
using System;
using System.Xml;

namespace ZenbeRio
{
    internal class XMPPStream : XMPPDataReaderBase
    {
        public String Id { get { return m_id; } }
        /// <summary>
        /// Empty until a header carrying an id attribute arrives; a header without id keeps the
        /// earlier value.
        /// </summary>
        private String m_id = "";
        public XMPPFeatures XMPPFeatures { get; set; }

        public XMPPStream(XMPPClient xmppClient, XmlReader reader) : base(xmppClient, reader) {}

        /// <summary>
        /// Nothing to act on here; all of this reader's work happens per element in ProcessElement.
        /// </summary>
        public override Boolean Execute()
        {
            return true;
        }

        protected override Boolean ProcessElement()
        {
            switch(m_xmlReader.Name)
            {
                // Names are compared with their prefix, so the header and features only match when
                // the server uses the stream: prefix exactly.
                case "stream:stream":
                    {
                        if (m_xmlReader.MoveToAttribute("id"))
                        {
                            m_id = m_xmlReader.Value;
                            m_xmlReader.MoveToElement();
                        }
                        break;
                    }
                case "stream:features":
                    {
                        // The features reader is kept on this object, replacing any earlier one,
                        // while iq, message and presence readers below are not stored.
                        XMPPFeatures = new XMPPFeatures(m_xmppClient, m_xmlReader.ReadSubtree());
                        m_xmppClient.PushXMPPDataReader(XMPPFeatures);
                        break;
                    }
                case "proceed":
                    {
                        if (m_xmlReader.MoveToAttribute("xmlns"))
                        {
                            String xmlns = m_xmlReader.Value;
                            m_xmlReader.MoveToElement();
                            if (xmlns == "urn:ietf:params:xml:ns:xmpp-tls")
                            {
                                m_xmppClient.OnTlsProceed();
                                // Returned only after the client has been told; a proceed in
                                // another namespace breaks out and returns true like an unknown
                                // element.
                                return false;
                            }
                        }
                        break;
                    }
                case "success":
                    {
                        if (m_xmlReader.MoveToAttribute("xmlns"))
                        {
                            String xmlns = m_xmlReader.Value;
                            m_xmlReader.MoveToElement();
                            if (xmlns == "urn:ietf:params:xml:ns:xmpp-sasl")
                            {
                                m_xmppClient.OnAuthSucceed();
                                return false;
                            }
                        }
                        break;
                    }
                case "iq":
                    {
                        XMPPIq xmppIq = new XMPPIq(m_xmppClient, m_xmlReader.ReadSubtree());
                        m_xmppClient.PushXMPPDataReader(xmppIq);
                        break;
                    }
                case "message":
                    {
                        XMPPMessage xmppMessage = new XMPPMessage(m_xmppClient, m_xmlReader.ReadSubtree());
                        m_xmppClient.PushXMPPDataReader(xmppMessage);
                        break;
                    }
                case "presence":
                    {
                        XMPPPresence xmppPresence = new XMPPPresence(m_xmppClient, m_xmlReader.ReadSubtree());
                        m_xmppClient.PushXMPPDataReader(xmppPresence);
                        break;
                    }
            }
            return true;
        }
    }
}
