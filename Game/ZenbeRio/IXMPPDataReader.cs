/*
 * Declares a reader contract with separate parse, act and close steps.
 */
using System;

namespace ZenbeRio
{
    public interface IXMPPDataReader
    {
        Boolean Process();
        Boolean Execute();
        void Close();
    }
}
