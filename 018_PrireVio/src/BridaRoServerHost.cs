/*
 * The server host behind GUIDS.UUID_CBridaRoServerHost that both BridaRo plug-ins (018, 019) create and Advise before
 * they register with the service: the first Advise in the process starts 020's service host, the last Unadvise
 * stops it.
 */
using System;
using System.Runtime.InteropServices;
using DalbeVia;
using IxteTo.GuidsDefinitions;

// 019 shows the same connection messages (Resource)
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CynoDor")]

namespace PrireVio
{
    [ComVisible(true)]
    [Guid(GUIDS.UUID_CBridaRoServerHost)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class BridaRoServerHost : IBridaRoProxy
    {
        private static readonly object m_locker = new object();
        private static WeServiceHost m_host;
        private static int m_count;

        public long Advise()
        {
            lock (m_locker)
            {
                if (m_count == 0)
                    m_host = new WeServiceHost();
                return ++m_count;
            }
        }

        public long Unadvise()
        {
            lock (m_locker)
            {
                if (m_count > 0 && --m_count == 0)
                {
                    m_host.Destroy();
                    m_host = null;
                }
                return m_count;
            }
        }
    }
}
