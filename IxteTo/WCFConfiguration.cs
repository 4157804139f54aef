using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace IxteTo
{
    // where the BridaRo service listens (net.tcp on the loopback, port from the shared settings) and the client side's
    // binding: a net.tcp one is replaced by the LoopbackTcpBinding the service listens with, its limits raised (history and
    // search answers come back in single callbacks far larger than WCF's defaults)
    public static class WCFConfiguration
    {
        public const string PropName_ServicePort = "BridaRoServicePort";
        public const int DefaultServicePort = 8733;

        public static Uri ServiceAddress
        {
            get
            {
                string[] values;
                int port;
                if (!Utils.ReadSettings(new string[] { PropName_ServicePort }, out values) || !int.TryParse(values[0], out port))
                    port = DefaultServicePort;
                return new Uri("net.tcp://127.0.0.1:" + port + "/DalbeVia/BridaRoService");
            }
        }

        public static void ClientConfig<T>(ref T binding, ref ServiceEndpoint endpoint) where T : Binding
        {
            NetTcpBinding tcp = binding as NetTcpBinding;
            if (tcp != null)
            {
                binding = (T)(Binding)(tcp = new LoopbackTcpBinding());
                tcp.MaxReceivedMessageSize = int.MaxValue;
                tcp.MaxBufferSize = int.MaxValue;
                tcp.ReaderQuotas.MaxArrayLength = int.MaxValue;
                tcp.ReaderQuotas.MaxStringContentLength = int.MaxValue;
                tcp.ReceiveTimeout = TimeSpan.MaxValue;
            }
            endpoint.Binding = binding;
        }
    }
}
