/*
 * Client error exception whose internal constructors let only this assembly throw it.
 */
using System;

namespace ZenbeRio
{
    public class XMPPClientException : Exception
    {
        internal XMPPClientException(String message) : base(message) {}
        internal XMPPClientException(String message, Exception innerException) : base(message, innerException) {}
    }
}
