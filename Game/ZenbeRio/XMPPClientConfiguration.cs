namespace ZenbeRio
{
	public class XMPPClientConfiguration
	{
		public XMPPClientConfiguration()
		{
			this.Port = 5222;
		}
		
		public string Host { get; set; }
		
		public int Port { get; set; }
		
		public bool UseAnonymousAuthorization { get; set; }
		
		public string UserName { get; set; }
		
		public string Password { get; set; }
		
		public string VirtualHost { get; set; }
		
		public string MucVirtualHost { get; set; }

		private ConnectedDelegate connectedHandler;
		private MessageReceivedDelegate messageReceivedHandler;
		private PresenceReceivedDelegate presenceReceivedHandler;
		private ErrorOccuredDelegate errorOccuredHandler;
		
		
		public event ConnectedDelegate Connected {
			add {
				connectedHandler += value;
			}
			remove {
				connectedHandler -= value;
			}
		}
		
		public event MessageReceivedDelegate MessageReceived {
			add {
				messageReceivedHandler += value;
			}
			remove {
				messageReceivedHandler -= value;
			}
		}
		
		public event PresenceReceivedDelegate PresenceReceived {
			add {
				presenceReceivedHandler += value;
			}
			remove {
				presenceReceivedHandler -= value;
			}
		}
		
		public event ErrorOccuredDelegate ErrorOccured {
			add {
				errorOccuredHandler += value;
			}
			remove {
				errorOccuredHandler -= value;
			}
		}

		
		internal void InvokeConnected(XMPPClient xmppClient, JId asJid)
		{
			if (connectedHandler != null)
				connectedHandler(xmppClient, asJid);
		}
		
		internal void InvokeMessageReceived(XMPPClient xmppClient, JId from, JId to, string type, string message, bool delayed)
		{
			if (messageReceivedHandler != null)
				messageReceivedHandler(xmppClient, from, to, type, message, delayed);
		}
		
		internal void InvokePresenceReceived(XMPPClient xmppClient, JId from, JId to, string type)
		{
			if (presenceReceivedHandler != null)
				presenceReceivedHandler(xmppClient, from, to, type);
		}
		
		internal void InvokeErrorOccured(XMPPClient xmppClient, System.Exception e)
		{
			if (errorOccuredHandler != null)
				errorOccuredHandler(xmppClient, e);
		}
		
		
		public delegate void ConnectedDelegate(XMPPClient xmppClient, JId asJid);
		public delegate void ErrorOccuredDelegate(XMPPClient xmppClient, System.Exception e);
		public delegate void MessageReceivedDelegate(XMPPClient xmppClient, JId from, JId to, string type, string message, bool delayed);
		public delegate void PresenceReceivedDelegate(XMPPClient xmppClient, JId from, JId to, string type);
	}
}
