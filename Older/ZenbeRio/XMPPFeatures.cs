/*
 * Reads the server's features element and records whether STARTTLS, SASL mechanisms and resource
 * binding are offered, each only when its xmlns matches the expected namespace. Child readers for
 * starttls and mechanisms are built on a subtree of the same XmlReader and pushed onto the client,
 * which then parses their content. Execute hands this whole object to the client's features
 * handler.
 */
using System;
using System.Xml;

namespace ZenbeRio
{
    internal class XMPPFeatures : XMPPDataReaderBase
    {
        public XMPPStartTLS XMPPStartTLS { get; set; }
        public XMPPMechanisms XMPPMechanisms { get; set; }
        public Boolean Bind { get; set; }

        public XMPPFeatures(XMPPClient xmppClient, XmlReader reader) : base(xmppClient, reader) {}

        public override Boolean Execute()
        {
            m_xmppClient.OnFeaturesReceived(this);
            return true;
        }

        /// <summary>
        /// Element names other than the three below fall through and are ignored; the method
        /// returns true on every path.
        /// </summary>
        protected override Boolean ProcessElement()
        {
            switch (m_xmlReader.Name)
            {
                case "starttls":
                    {
                        if (m_xmlReader.MoveToAttribute("xmlns"))
                        {
                            String xmlns = m_xmlReader.Value;
                            // Moving back to the element node is needed before ReadSubtree, which
                            // throws unless the reader is positioned on an element.
                            m_xmlReader.MoveToElement();
                            if (xmlns == "urn:ietf:params:xml:ns:xmpp-tls")
                            {
                                // The subtree reader covers only this element and its descendants,
                                // so the pushed reader cannot read past the element's end.
                                XMPPStartTLS = new XMPPStartTLS(m_xmppClient, m_xmlReader.ReadSubtree());
                                m_xmppClient.PushXMPPDataReader(XMPPStartTLS);
                            }
                        }
                        break;
                    }
                case "mechanisms":
                    {
                        if (m_xmlReader.MoveToAttribute("xmlns"))
                        {
                            String xmlns = m_xmlReader.Value;
                            m_xmlReader.MoveToElement();
                            if (xmlns == "urn:ietf:params:xml:ns:xmpp-sasl")
                            {
                                XMPPMechanisms = new XMPPMechanisms(m_xmppClient, m_xmlReader.ReadSubtree());
                                m_xmppClient.PushXMPPDataReader(XMPPMechanisms);
                            }
                        }
                        break;
                    }
                case "bind":
                    {
                        if (m_xmlReader.MoveToAttribute("xmlns"))
                        {
                            String xmlns = m_xmlReader.Value;
                            m_xmlReader.MoveToElement();
                            // A bind element without xmlns, or in another namespace, leaves Bind
                            // unchanged rather than setting it false.
                            if (xmlns == "urn:ietf:params:xml:ns:xmpp-bind")
                                Bind = true;
                        }
                        break;
                    } 
            }
            return true;
        }

    }
}
