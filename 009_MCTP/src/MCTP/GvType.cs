/*
 * Enumerates five value kinds, numbered 0 to 4 in declaration order.
 */
namespace MCTP
{
    public enum GvType
    {
        Gv_bool,
        Gv_int,
        Gv_float,
        Gv_double,
        Gv_string
    }
}
