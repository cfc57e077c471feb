using System;

namespace ZenbeRio
{
	public class XMPPClientException : Exception
	{
		internal XMPPClientException(string message) : base(message)
		{
		}
		
		internal XMPPClientException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class XMPPClientConnectException : Exception
	{
		public XMPPClientConnectException() : base("Server Not Available")
		{
		}
		
		internal XMPPClientConnectException(Exception innerException) : base("Server Not Available", innerException)
		{
		}
	}
}
