/*
 * Message-only ApplicationException subclass, marked Serializable so it can be serialized.
 */
using System;

using System.Security.Cryptography;

namespace IXRONO.Core
{
    [Serializable()]
    public class CryptoHelpException : System.ApplicationException
    {
        public CryptoHelpException(string msg) : base(msg)
        {
        }
    }
}
