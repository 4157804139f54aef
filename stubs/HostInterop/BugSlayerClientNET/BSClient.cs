// Stands in for the host's crash-report client (BugSlayerClientNET): Activate() hooks the process's
// unhandled exceptions and writes each one to the trace log, once per process.
using System;
using System.Diagnostics;

namespace BugSlayerClientNET
{
    public static class BSClient
    {
        private static bool s_active;

        public static void Activate()
        {
            lock (typeof(BSClient))
            {
                if (s_active)
                    return;
                s_active = true;
                AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                    Trace.TraceError("Unhandled exception: {0}", e.ExceptionObject);
            }
        }
    }

    // the spelling 011 and 013 call
    public static class BSClientNET
    {
        public static void Activate()
        {
            BSClient.Activate();
        }
    }
}
