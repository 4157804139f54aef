// Stands in for the host's HttpNamespaceManger.Utils: on Windows it checks that the user may listen on the service's
// HTTP namespace (URL reservation). The service listens on net.tcp on the loopback here, which needs no reservation.
namespace HttpNamespaceManger
{
    public static class Utils
    {
        public static bool CheckHttpRegistered()
        {
            return true;
        }
    }
}
