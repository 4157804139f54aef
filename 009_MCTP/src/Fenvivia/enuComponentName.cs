/*
 * Lists the component names accepted in the version response, matched by Enum.Parse either by name
 * or by number.
 */
namespace Fenvivia
{
    public enum enuComponentName
    {
        MC = 0,//TallaLioMC
        BK =1,
        DF=2
    }
}
