/*
 * Callback interface for changed items: OnItemChanged gets an ETM_ChangeTypeOfEvent and an array
 * of the affected objects, and the ComVisible(false) delegate repeats that signature for managed
 * handlers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [ComVisible(false)]
    public delegate void ITC_ItemsChanged_OnItemChangedEventHandler([In] ETM_ChangeTypeOfEvent kind_of_changes, [In] object[] _items);

    [InterfaceType(1)]
    [TypeLibType(256)]
    [Guid("3DD2CE32-61B4-483C-A7F2-765BDA9C5992")]
    [ComImport]
    public interface ITC_ItemsChanged
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnItemChanged([In] ETM_ChangeTypeOfEvent kind_of_changes, [In] object[] _items);
    }
}
