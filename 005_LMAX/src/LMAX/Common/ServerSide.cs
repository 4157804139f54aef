/*
 * Process-wide mutable flag, false unless other code sets Value.
 */
namespace LMAX.Common
{
    static public class ServerSide
    {
        static public bool Value = false;
    }
}
