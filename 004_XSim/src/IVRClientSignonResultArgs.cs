/*
 * Declares the handler signature for sign-on results raised by an XSimIvrClient.
 */
namespace XSim
{
    public delegate void IvrClientSignonResultHandler(XSimIvrClient sender, IvrClientSignonResultArgs e);
}
