/*
 * Callback interface for list changes: OnDataChanged gets an ETM_ChangeTypeOfEvent and two ints,
 * from and to, and the ComVisible(false) delegate repeats that signature for managed handlers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [ComVisible(false)]
    public delegate void ITC_ListItemsChanged_OnDataChangedEventHandler([In] ETM_ChangeTypeOfEvent kind_of_changes, [In] int from, [In] int to);

    [Guid("949FAA85-2768-4296-9065-4A62AC411DAA")]
    [InterfaceType(1)]
    [TypeLibType(256)]
    [ComImport]
    public interface ITC_ListItemsChanged
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnDataChanged([In] ETM_ChangeTypeOfEvent kind_of_changes, [In] int from, [In] int to);
    }
}
