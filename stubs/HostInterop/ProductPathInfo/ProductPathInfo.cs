// Stands in for the host's ProductPathInfo assembly: the product's name and the registry path
// (under HKEY_CURRENT_USER) where the host and its plug-ins keep their settings.
namespace ProductPathInfo
{
    public static class ProductPathInfo
    {
        public const string ProductName = "IxteTo";

        public static string RegisterPath
        {
            get { return @"Software\" + ProductName; }
        }
    }
}
