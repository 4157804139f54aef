// Stand-in for the ddfplus vendor API: the process-wide connection settings and status of the real-time feed.
// The stand-in market lives in this process, as if on 127.0.0.1: a forced server other than a loopback name
// cannot be reached, and a login needs a user name and a password.
using System;

namespace ddfplus
{
    public enum ConnectionMode { Forced, Automatic }

    public static class Connection
    {
        public delegate void StatusChangeEventHandler(object sender, ddfplus.Net.StatusChangeEventArgs e);
        public static event StatusChangeEventHandler StatusChange;

        public static string Username = "";
        public static string Password = "";
        public static string Server = "127.0.0.1";
        public static UInt16 Port = 7500;
        public static ConnectionMode Mode = ConnectionMode.Automatic;

        // the server side: the user's rights are fetched again before history requests; nothing to keep here
        public static void RefreshUserInfo()
        {
        }

        internal static bool CanLogin()
        {
            bool reachable = Mode == ConnectionMode.Automatic || Server == "127.0.0.1" || Server == "localhost";
            return reachable && !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password);
        }

        internal static void Raise(object sender, ddfplus.Net.Status status)
        {
            StatusChangeEventHandler handler = StatusChange;
            if (handler != null)
                handler(sender, new ddfplus.Net.StatusChangeEventArgs(status));
        }
    }
}

namespace ddfplus.Net
{
    public enum Status { Connected, Disconnected, Aborted, Closed }

    public class StatusChangeEventArgs : EventArgs
    {
        public StatusChangeEventArgs(Status status) { NewStatus = status; }
        public Status NewStatus { get; private set; }
    }
}
