using System;
using System.Collections.Generic;
#if UNITY_EDITOR || UNITY_XBOX360
using System.Linq;
#endif
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

namespace ZenbeRio
{
  public class XMPPClient
    : IXMPPDataReader
  {
    // Client Status
    public JId JId
    {
      get { return m_jid; }
    }


    // Connection Status
    public bool Connected
    {
      get { return (m_socket != null && m_socket.Connected == true); }
    }
    // END Connection Status


    public XMPPClient()
    {
    }

    public XMPPClient(XMPPClientConfiguration configuration)
    {
      if (Initialize(configuration) == false)
        throw new XMPPClientException("XMPPClient initialization falied!");
    }

    public bool Initialize(XMPPClientConfiguration configuration)
    {
      // Init Config
      m_configuration = configuration;

      // Init JID
      m_jid = m_configuration.UserName + "@" + m_configuration.VirtualHost;

      // Init Thread Parameters
			m_exitEvent = new ManualResetEvent(false);
      // END Init Thread Parameters
      
			// Start Thread
			m_thread = new Thread(ThreadProc);
      m_thread.Name = "ZenbeRio";
			m_thread.Start();

      return true;
    }

    public void Close()
    {
      try
      {
				// Stop Thread
				m_exitEvent.Set();
        m_thread.Join();

        if (m_dataReaderStack.Count > 0)
        {
          var list = new List<IXMPPDataReader>(m_dataReaderStack);
          m_dataReaderStack.Clear();
          for (int i = 0; i < list.Count; ++i)
          {
            list[i].Close();
          }
        }

        if (m_readerStream != null)
          m_readerStream.Close();

        if (m_stream != null)
          m_stream.Close();

        if (m_socket != null)
        {
          if (m_socket.Connected)
            m_socket.Disconnect(false);

          m_socket.Close();
        }
      }
      catch(Exception ex)
      {
        OnError(ex);
      }
    }


		public void KeepAlive()
    {
			try
			{
        SendWhitespaceKeepAlive();
			}
			catch(Exception ex)
			{
				OnError(ex);
			}
    }

    public void EnterRoom(string roomName, string uniqueNick)
    {
      try
      {
        EnterRoom(roomName, null, uniqueNick);
      }
      catch (Exception ex)
      {
        OnError(ex);
      }
    }

    public void EnterRoom(string roomName, string roomPassword, string uniqueNick)
    {
      try
      {
        SendEnterRoom(roomName, roomPassword, uniqueNick);
      }
      catch(Exception ex)
      {
        OnError(ex);
      }
    }

    public void LeaveRoom(string roomName, string uniqueNick)
    {
      try
      {
        SendLeaveRoom(roomName, uniqueNick);
      }
      catch(Exception ex)
      {
        OnError(ex);
      }
    }

    public void SendChatMessage(JId to, string message)
    {
			try
			{
				SendMessageInternal("chat", to, message);
			}
			catch(Exception ex)
			{
				OnError(ex);
			}
    }

    public void SendRoomChatMessage(string roomName, string message)
    {
			try
			{
        SendMessageInternal("groupchat", System.Security.SecurityElement.Escape(roomName) + "@" + m_configuration.MucVirtualHost, message);
			}
			catch(Exception ex)
			{
				OnError(ex);
			}
    }

    public void RequestInstantRoom(string roomName)
    {
      try
      {
        SendInstantRoomRequest(roomName);
      }
      catch(Exception ex)
      {
        OnError(ex);
      }
    }

    public bool Process()
    {
      // Initialize m_xmlReader From Memory Stream
      if (m_xmlReader == null)
        m_xmlReader = new XmlTextReader(m_readerStream);

      // Check for Data Availability
      if (IsDataAvailable == false)
        return false;

      if (m_xmlReader.Read() == true)
      {
        switch(m_xmlReader.NodeType)
        {
          case XmlNodeType.Element:
            switch(m_xmlReader.Name)
            {
              case "stream:stream":
                m_xmppStream = new XMPPStream(this, m_xmlReader.ReadSubtree());
                PushXMPPDataReader(m_xmppStream);
                break;

              default:
                break;
            }
            break;
        }
      }

      return false;
    }

    public bool Execute()
    {
      return true;
    }

    // Internal Processing Interface
    internal void OnFeaturesReceived(XMPPFeatures xmppFeatures)
    {
      if (xmppFeatures.XMPPStartTLS != null)
      {
        SendStartTLS();
      }
      else if(xmppFeatures.XMPPMechanisms != null)
      {
        var xmppMechanismPlain = xmppFeatures.XMPPMechanisms.Mechanisms.Find((XMPPMechanism m) => { return m.Name == "PLAIN"; });
        var xmppMechanismAnonymous = xmppFeatures.XMPPMechanisms.Mechanisms.Find((XMPPMechanism m) => { return m.Name == "ANONYMOUS"; });

        if (m_configuration.UseAnonymousAuthorization == true && xmppMechanismAnonymous != null)
          SendAuth_Anonymous();
        else if (xmppMechanismPlain != null)
          SendAuth_Plain();
      }
      else if(xmppFeatures.Bind == true)
      {
        SendBindRequest();
      }
    }
    
    internal void OnAuthSucceed()
    {
      m_initStream = true;
    }

    internal void OnIq(XMPPIq xmppIq)
    {
      if (xmppIq.Id != m_xmppStream.Id)
        return;

      if(xmppIq.Type == "result" && xmppIq.Bind != null && xmppIq.Bind.Jid != null)
      {
        m_jid = xmppIq.Bind.Jid.Id;
        m_configuration.InvokeConnected(this, m_jid);
      }
    }

    internal void OnMessage(XMPPMessage xmppMessage)
    {
      if(xmppMessage.Body == null)
        return;

      m_configuration.InvokeMessageReceived(this, xmppMessage.From, xmppMessage.To, xmppMessage.Type, xmppMessage.Body.Text, xmppMessage.Delayed);
    }

    internal void OnTlsProceed()
    {
      SetupSsl();
    }

    internal void OnPresence(XMPPPresence xmppPresence)
    {
      m_configuration.InvokePresenceReceived(this, xmppPresence.From, xmppPresence.To, xmppPresence.Type);
    }

    internal void OnError(Exception  e)
    {
      m_configuration.InvokeErrorOccured(this, e);
    }
    // END Internal Processing Interface

    public bool IsDataAvailable
    {
      get { return (m_readerStream != null && m_readerStream.Length > 0); }
    }


    private void ThreadProc()
    {
      if (Connect() == false)
        return;

			try
			{
				while (false == m_exitEvent.WaitOne(0))
				{
          InternalUpdate();
				}
			}
			catch(Exception ex)
			{
				// once Close has told the thread to stop, an error is not reported
				if (false == m_exitEvent.WaitOne(0))
					OnError(ex);
			}
    }

    public void Update()
    {
    }

    private void InternalUpdate()
    {
      ProcessNetwork();

      ProcessOriginalStream();
      
      bool isNewReaderStreamData = false;
      do
      {
        if (m_initStream == false)
        {
          isNewReaderStreamData = ProcessReaderStream();
        }

        if(m_dataReaderStack.Count > 0)
        {
          IXMPPDataReader xmppDataReader = m_dataReaderStack[m_dataReaderStack.Count - 1];
          if (xmppDataReader.Process() == false)
          {
            if (isNewReaderStreamData == true || IsDataAvailable == true)
            {
              continue;
            }
            
            return;
          }

          // WARNING: this will delete Xml Nodes that are beeing processed (we dont have 'Stream of Tree' parsing implemented)
          PopXMPPDataReader();

          if (xmppDataReader.Execute() == false)
          {
            throw new XMPPClientException("TODO: Unknown Error");
          }
        }

        if(m_initStream == true)
        {
          InitStream();
        }
      }
			while ((isNewReaderStreamData == true || IsDataAvailable == true) && m_exitEvent.WaitOne(0) == false);
    }

    private void ProcessNetwork()
    {
    }

    private void ProcessOriginalStream()
    {
      // Over TLS a read is kept pending, as records already decrypted wait inside the SslStream
      // where the socket's count does not show them; the read is polled, so Close never waits on it.
      if (m_stream != null && (m_pendingRead != null || m_socket.Available > 0 || m_stream is SslStream))
      {
        try
        {
          if (m_pendingRead == null)
            m_pendingRead = m_stream.BeginRead(m_readBuffer, 0, m_readBuffer.Length, null, null);
          if (m_pendingRead.IsCompleted == false)
            return;
          int bytesRead = m_stream.EndRead(m_pendingRead);
          m_pendingRead = null;
					if (bytesRead > 0)
						m_stringBuffer += Encoding.UTF8.GetString(m_readBuffer, 0, bytesRead);
        }
        catch(Exception)
        {
          throw;
        }
      }
    }

    private bool ProcessReaderStream()
    {
      if (string.IsNullOrEmpty(m_stringBuffer) == false)
      {
        string parsedStr = string.Empty;

        // check for new xml
        if (m_stringBuffer.StartsWith("<?xml") == true)
        {
          int tagStartIdx = m_stringBuffer.IndexOf("<stream:stream");
          
          if(m_xmlReader != null)
          {
            // old XML stream is ended, should recreate XmlReader
            m_xmlReader.Close();
            m_xmlReader = null;

            m_readerStream.Dispose();
            m_readerStream = new XMPPMemStream();
          }
          
          if (tagStartIdx > 0)
          {
            int tagEndIdx = m_stringBuffer.IndexOf(">", tagStartIdx);
            if (tagEndIdx > 0)
            {
              parsedStr = m_stringBuffer.Substring(0, tagEndIdx+1);
            }
          }
        }
        else if (m_stringBuffer.StartsWith("</stream:stream>"))
        {
          // end of XML stream, should recreate XmlReader
          parsedStr = "</stream:stream>";
        }
        else if (m_stringBuffer.StartsWith("<"))
        {
          // check if this is simple type ('<' + any number of alpha chars + '>' + content until '</' + same alpha char + '>')
					int execIdx = m_stringBuffer.IndexOfAny(m_tagEnding);
					if (execIdx > 0)
					{
						string closeTagStr = "</" + m_stringBuffer.Substring(1, execIdx - 1) + ">";

						int tagEndIdx = m_stringBuffer.IndexOf(closeTagStr, execIdx);
            if(tagEndIdx < 0)
            {
              int tagEndAlt = m_stringBuffer.IndexOf("/>", execIdx);
              if(tagEndAlt > execIdx && m_stringBuffer.IndexOf('<', execIdx+1, tagEndAlt - execIdx) < 0)
              {
                tagEndIdx = tagEndAlt;
                closeTagStr = "/>";
              }
            }

						if (tagEndIdx > 0)
						{
							parsedStr = m_stringBuffer.Substring(0, tagEndIdx + closeTagStr.Length);
						}
					}
        }
        else
        {
          // this should be unreachable
          m_stringBuffer = m_stringBuffer.TrimStart();
          if (m_stringBuffer.Length > 0 && m_stringBuffer[0] != '<')
            throw new System.Exception("Unknown sstream element");
        }

        // get data to be parsed
        if(string.IsNullOrEmpty(parsedStr) == false)
        {
          m_stringBuffer = m_stringBuffer.Remove(0, parsedStr.Length).TrimStart();

          var parsedData = Encoding.UTF8.GetBytes(parsedStr);
          m_readerStream.Write(parsedData, 0, parsedData.Length);

          return true;
        }
      }

      return false;
    }

    private bool Connect()
    {
			try
			{
        m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        m_socket.Connect(m_configuration.Host, m_configuration.Port);

        m_stream = new NetworkStream(m_socket);
			}
			catch(Exception e)
			{
        // Cleanup Failed Connection
        if(m_socket != null)
        {
          m_socket.Close();
          m_socket = null;
        }

        m_configuration.InvokeErrorOccured(this, new XMPPClientConnectException(e));
        return false;
			}

      return true;
    }

    private void InitStream()
    {
      m_dataReaderStack.Clear();
      m_xmppStream = null;

      SendStreamHeader();

      m_readerStream = new XMPPMemStream();
      m_dataReaderStack.Add(this);

      m_initStream = false;
    }

    private void SetupSsl()
    {
      m_initStream = true;

      SslStream sslStream = new SslStream(m_stream, false, ValidateServerCertificate, null);
      try
      {
        sslStream.AuthenticateAsClient(m_configuration.VirtualHost);
      }
      catch (AuthenticationException e)
      {
        Console.WriteLine("Exception: {0}", e.Message);
        if (e.InnerException != null)
        {
          Console.WriteLine("Inner exception: {0}", e.InnerException.Message);
        }
        Console.WriteLine("Authentication failed - closing the connection.");
        sslStream.Close();
        throw;
      }

      m_stream = sslStream;
    }

		private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			return sslPolicyErrors == SslPolicyErrors.None;
		}

    private void SendString(string str)
    {
      if (m_socket == null || m_socket.Connected == false)
      {
        throw new XMPPClientException("There is no connection");
      }
      if (m_stream == null)
      {
        throw new XMPPClientException("There is no 'stream', it is 'null'");
      }

		  byte[] buffer = Encoding.UTF8.GetBytes(str);

			lock(m_stream)
			{
			  m_stream.Write(buffer, 0, buffer.Length);
			}
    }

    private void SendStreamHeader()
    {
      string xmlStream = string.Format("<?xml version='1.0' encoding='utf-8'?><stream:stream from='{0}' to='{1}' version='1.0' xml:lang='en' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams'>"
        , m_jid, m_configuration.VirtualHost);

      SendString(xmlStream);
    }

    private void SendStartTLS()
    {
      string startTLS = string.Format("<starttls xmlns='urn:ietf:params:xml:ns:xmpp-tls'/>");
      SendString(startTLS);
    }

    private void SendAuth_Plain()
    {
      string plainAuthStr = string.Format("{0}\0{1}\0{2}", m_configuration.VirtualHost, m_configuration.UserName, m_configuration.Password);

      var plainAuthBin = Encoding.UTF8.GetBytes(plainAuthStr);
      var b64authPlain = System.Convert.ToBase64String(plainAuthBin);
      
      var authPlain = "<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>" + b64authPlain + "</auth>";
      SendString(authPlain);
    }

    private void SendAuth_Anonymous()
    {
      string anonymousAuthStr = string.Format("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='ANONYMOUS'/>");

      SendString(anonymousAuthStr);
    }

    private void SendBindRequest()
    {
      string bindStr = string.Format("<iq id='{0}' type='set'><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'/></iq>", m_xmppStream.Id);
      SendString(bindStr);
    }

    internal void SendMessageInternal(string type, JId to, string message)
    {
			string messageStr = string.Format("<message from='{0}' to='{1}' type='{2}'><body>{3}</body></message>", m_jid, to, type, System.Security.SecurityElement.Escape(message));
			SendString(messageStr);
    }

    private void SendEnterRoom(string roomName, string roomPassword, string uniqueNick)
    {
      JId roomJId = string.Format("{0}@{1}/{2}", System.Security.SecurityElement.Escape(roomName), m_configuration.MucVirtualHost, System.Security.SecurityElement.Escape(uniqueNick));

      string enterStr = string.Empty;
      if (string.IsNullOrEmpty(roomPassword))
      {
        enterStr = string.Format("<presence from='{0}' id='{1}' to='{2}'><x xmlns='http://jabber.org/protocol/muc'/></presence>", m_jid, m_xmppStream.Id, roomJId);
			}
      else
      {
        enterStr = string.Format("<presence from='{0}' id='{1}' to='{2}'><x xmlns='http://jabber.org/protocol/muc'><password>{3}</password></x></presence>", m_jid, m_xmppStream.Id, roomJId, System.Security.SecurityElement.Escape(roomPassword));
      }

      SendString(enterStr);
    }

    private void SendLeaveRoom(string roomName, string uniqueNick)
    {
      JId roomJId = string.Format("{0}@{1}/{2}", System.Security.SecurityElement.Escape(roomName), m_configuration.MucVirtualHost, System.Security.SecurityElement.Escape(uniqueNick));

      string leaveStr = string.Format("<presence from='{0}' to='{1}' type='unavailable'/>", m_jid, roomJId);

      SendString(leaveStr);
    }

    private void SendWhitespaceKeepAlive()
    {
      SendString(" ");
    }

    private void SendInstantRoomRequest(string roomName)
    {
      JId roomJId = string.Format("{0}@{1}", roomName, m_configuration.MucVirtualHost);

      string irr = string.Format(@"
                <iq from='{0}'
                    id='{1}'
                    to='{2}'
                    type='set'>
                  <query xmlns='http://jabber.org/protocol/muc#owner'>
                    <x xmlns='jabber:x:data' type='submit'/>
                  </query>
                </iq>", m_jid, m_xmppStream.Id, roomJId);

      SendString(irr);
    }

    internal void PushXMPPDataReader(IXMPPDataReader XMPPDataReader)
    {
      m_dataReaderStack.Add(XMPPDataReader);
    }

    private void PopXMPPDataReader()
    {
      if(m_dataReaderStack.Count == 0)
      {
        return;
      }

      m_dataReaderStack.RemoveAt(m_dataReaderStack.Count - 1);
    }



    // Thread Parameters
    private Thread m_thread;
    private ManualResetEvent m_exitEvent;
    // END Thread Parameters

    // TCP Socket
    private Socket m_socket;

    private Stream m_stream;
    private IAsyncResult m_pendingRead;

    // Data Stream Reader
    private XMPPMemStream m_readerStream;
    private XmlReader m_xmlReader;
    private List<IXMPPDataReader> m_dataReaderStack = new List<IXMPPDataReader>(10);
    // END Data Stream Reader

    // Processed Data variables
    // IXMPPDataReader Interface is implemented outside of 'XMPPStream' so it can be used to easily change stream used for transfer if needed in future
    private bool m_initStream = true;
    private XMPPClientConfiguration m_configuration = new XMPPClientConfiguration();
    private byte[] m_readBuffer = new byte[4096*64];
    private string m_stringBuffer = string.Empty;
    private XMPPStream m_xmppStream;
		private char[] m_tagEnding = new char[] { '>', ' ', '\t', '\r', '\n' };
    private JId m_jid;
    // END Processed Data variables
  }
}
