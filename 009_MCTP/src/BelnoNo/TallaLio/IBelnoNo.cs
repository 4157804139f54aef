/*
 * Declares the dispatch-only COM interface that BelnoNo implements, fixing DispId 1 for the login
 * dialog and DispId 2 for the month.
 */
using System.Runtime.InteropServices;

namespace BelnoNo.TallaLio
{

    [Guid("6A19F39D-8DB9-42a1-8657-1971AB316FDD")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IBelnoNo
    {
        [DispId(1)]
        bool ShowLoginDialog(out string MCusername, out string MCpassword);
        [DispId(2)]
        int getmonth();
    }
}
