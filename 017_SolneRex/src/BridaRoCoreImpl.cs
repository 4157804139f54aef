/*
 * Defines the data holders and callback signatures for market data, orders and positions, plus a
 * process-wide, reference-counted BridaRoCoreImpl instance. Construct registers an assembly
 * resolver once, then creates the shared instance on first use and counts each call. Destroy
 * decrements that count and, when it reaches zero, disconnects and drops the instance. Every
 * Construct therefore needs a matching Destroy for the instance to be released.
 */
#pragma warning disable 162

namespace SolneRex {
    using System;
    using System.Collections.Generic;
    using SolneRex.Properties;
    using IxteTo.Common;
    using System.Reflection;
    using System.Diagnostics;
    using System.IO;
    
    /// <summary>
    /// Keeps the latest positive open, high, low, last and volume values for one status line.
    /// </summary>
    public class StatusLineSnapshot {
        public Double Open = 0;
        public Double High = 0;
        public Double Low = 0;
        public Double Last = 0;
        public int Volume = 0;

        /// <summary>
        /// A field changes only when its incoming value is positive, so zeros keep the earlier
        /// value. For example, (1.2, 0, 0, 1.3, 0) returns false; a later call with (0, 1.4, 1.1,
        /// 0, 500) returns true because Open and Last were kept.
        /// </summary>
        public bool CheckValues(Double open, Double high, Double low, Double last, int volume)
        {
            if (open > 0)
                this.Open = open;
            if (high > 0)
                this.High = high;
            if (low > 0)
                this.Low = low;
            if (last > 0)
                this.Last = last;
            if (volume > 0)
                this.Volume = volume;

            return (this.Open > 0 & this.High > 0 & this.Low > 0 & this.Last > 0 & this.Volume > 0);
        }
    }

    public class RealTimeSnapshot {
        public Double Ask = 0; public Double Bid = 0;
    }

    public delegate void OnData(String data);
    public delegate void OnDataByID(int id, String data);
    public delegate void OnMessage(EMessageCodes code, EMessageAddressee addressee, String message);
    public delegate void OnOrderState(String account, String symbol_hash, int id, int q, int qFilled, int action,
            double priceL, double priceS, double priceFill, int state);
    public delegate void OnRealTimeImpl(String symbol_hash, Double price, int volume, int field);
    public delegate void OnPosition(String account, String symbol_hash, int quantity, double avg_price);
    public delegate void OnPositionPL(String account, String symbol_hash, double pl, String currency);
    public delegate void OnBalanceUpdate(String account, double balance);
    public delegate void OnSymbolSearch(String pattern, SymbolData[] data);
    public delegate void OnConnectionLoss();
    public delegate void OnTickHistory(int reqId, List<TickData> data);
    public delegate void OnBarHistory(int reqId, List<BarData> data);
    public delegate void OnStatusLineImpl(string symbol_hash, Double open, Double high, Double low, Double last, int volume);
    public delegate void OnDomImpl(int id, List<DOMlvl> levels, Double last);

    public sealed class BridaRoCoreImpl : BridaRoWrapper
    {
        /// <summary>
        /// The Name values are matched as substrings of the requested assembly name, and the Module
        /// values are file names appended to the resolved folder.
        /// </summary>
        private static String bugSlayerResolveName = "BugSlayerNETClient";
        private static String bugSlayerResolveModule = "BugSlayerNETClient.dll";
        private static String productPIResolveName = "ProductPathInfo";
        private static String productPIResolveModule = "ProductPathInfo.dll";
        
        /// <summary>
        /// m_server is shared by all callers, and m_counter holds the number of Construct calls not
        /// yet matched by Destroy.
        /// </summary>
        private static BridaRoCoreImpl m_server = null;
        private static bool m_resolveHooked = false;
        private static volatile int m_counter = 0;

        private BridaRoCoreImpl() {
        }

        /// <summary>
        /// Runs only from Destroy when the count reaches zero, and m_server is this same instance
        /// at that point.
        /// </summary>
        private void Dispose()
        {
            m_server.Disconnect();
            Trace.TraceInformation("SolneRex.BridaRoCoreImpl.Dispose");
        }
        
        public static BridaRoCoreImpl Construct()
        {
            // The flag is checked under the lock, so later calls do not add duplicate
            // AssemblyResolve handlers.
            lock (typeof(BridaRoCoreImpl)) {
            if (!m_resolveHooked) {
            m_resolveHooked = true;
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(
            (sender, args) =>
            {
                try
                {
                    bool isBugSlayerClientResolver = args.Name.IndexOf(bugSlayerResolveName) >= 0;
                    bool isPathInfoResolver = args.Name.IndexOf(productPIResolveName) >= 0;
                    if (isBugSlayerClientResolver || isPathInfoResolver)
                    {
                        String location = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        // Cuts the path at the last "BridaRo" and keeps the trailing separator.
                        // For example, C:\X\BridaRo\bin gives C:\X\, which loads
                        // C:\X\BugSlayerNETClient.dll. Without "BridaRo", Substring throws
                        // ArgumentOutOfRangeException, and the ArgumentException catch handles it.
                        location = location.Substring(0, location.LastIndexOf("BridaRo"));

                        var p = Environment.GetEnvironmentVariable("PATH");
                        // Appends the folder to this process's PATH on every matching resolve.
                        Environment.SetEnvironmentVariable("PATH", p + ";" + location);
                        
                        return Assembly.LoadFrom(location + (isBugSlayerClientResolver ? bugSlayerResolveModule : productPIResolveModule));
                    }
                    else return null;
                }
                catch (ArgumentException) { Trace.Assert(false, "ArgumentException. args.Name = ", args.Name); }
                catch (Exception ex) { Trace.Assert(false, ex.Message); }

                // Reached after a caught exception; returning null tells the runtime this handler
                // could not supply the assembly.
                return null;
            }
            );
            }
            }

            lock (typeof(BridaRoCoreImpl)) {
                if (object.ReferenceEquals(null, m_server))
                    m_server = new BridaRoCoreImpl();

                ++m_counter;
                return m_server;
            }
        }
        
        public static void Destroy()
        {
            Trace.TraceInformation("SolneRex.BridaRoCoreImpl.Destroy");

            lock (typeof(BridaRoCoreImpl))
            {
                // Only the Destroy that brings the count back to zero disconnects and clears the
                // shared instance, so a later Construct creates a new one.
                if (--m_counter == 0)
                {
                    m_server.Dispose();
                    m_server = null;
                }
            }
        }
    }
}
