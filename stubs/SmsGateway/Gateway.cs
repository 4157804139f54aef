// Stands in for the SMS gateway of 010_ElsaVia's alerts (its protocol is not in the code): takes the message with
// the gateway account and the phone numbers and prints it instead of sending it.
using System;

namespace SmsGateway
{
    public static class Gateway
    {
        /// <summary>Where the messages are printed (tests may redirect it).</summary>
        public static Action<string> Output = Console.WriteLine;

        public static void Send(string id, string password, string numbers, string message)
        {
            Output(string.Format("SMS from {0} to {1}: {2}", id, numbers, message));
        }
    }
}
