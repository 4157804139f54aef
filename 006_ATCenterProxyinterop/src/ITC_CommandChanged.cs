/*
 * Callback interface with one parameterless OnChange method, IUnknown-based under InterfaceType 1;
 * the ComVisible(false) delegate matches that empty signature for managed handlers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [ComVisible(false)]
    public delegate void ITC_CommandChanged_OnChangeEventHandler();

    [InterfaceType(1)]
    [TypeLibType(256)]
    [Guid("C9F612D4-DA65-403B-A376-03BB5B183D96")]
    [ComImport]
    public interface ITC_CommandChanged
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnChange();
    }
}
