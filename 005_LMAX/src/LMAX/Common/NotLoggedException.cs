/*
 * Raised when an action needs a logged-in session. The optional argument names the action and
 * appears in quotes inside the message; the protected constructor supports serialisation.
 */
using System;

namespace LMAX.Common
{
    [Serializable]
    public class NotLoggedException : LMAXException
    {
        public NotLoggedException()
            : base("Action has failed. You need to be logged in to perfrom this action.")
        {}

        public NotLoggedException(string _action)
            : base(String.Format("Action \"{0}\"  has failed. You need to be logged in to perfrom this action.", _action))
        {}

        protected NotLoggedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {}
    }
}
