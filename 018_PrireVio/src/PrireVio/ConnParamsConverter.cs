/*
 * Copies connection settings between the COM struct SConnectionParams that the host holds and the
 * ConnectionParams type sent to the service, one field per direction. Only the TCP address, TCP
 * port, HTTP address and HTTP port move across.
 */
namespace PrireVio
{
    public static class ConnParamsConverter
    {
        public static SConnectionParams FromServiceParams(BridaRoServiceRef.ConnectionParams serviceParams)
        {
            SConnectionParams sdk_params = new SConnectionParams();
            sdk_params.m_IP = serviceParams.IP;
            sdk_params.m_port = serviceParams.Port;
            sdk_params.m_http_IP = serviceParams.HttpIP;
            sdk_params.m_http_port = serviceParams.HttpPort;

            return sdk_params;
        }

        /// <summary>
        /// Starting from an SConnectionParams, calling this and then FromServiceParams gives back
        /// the same four values.
        /// </summary>
        public static BridaRoServiceRef.ConnectionParams ToServiceParams(SConnectionParams sParams)
        {
            BridaRoServiceRef.ConnectionParams service_params = new BridaRoServiceRef.ConnectionParams();
            service_params.IP = sParams.m_IP;
            service_params.Port = sParams.m_port;
            service_params.HttpIP = sParams.m_http_IP;
            service_params.HttpPort = sParams.m_http_port;
          
            return service_params;
        }

    }
}
