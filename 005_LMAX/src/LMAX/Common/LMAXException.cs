/*
 * Base exception for this module's broker errors. The parameterless form carries an empty message,
 * and the protected constructor rebuilds serialised instances.
 */
using System;

namespace LMAX.Common
{
    [Serializable]
    public class LMAXException : ApplicationException
    {
        public LMAXException() : base(string.Empty) { }
        public LMAXException(string _what) : base(_what) { }
        protected LMAXException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
