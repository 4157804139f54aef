/*
 * Declares the COM-visible types that cross between host and plugin: connection parameters
 * marshalled as BSTR addresses and unsigned 16-bit ports in declaration order, an account holder,
 * and an imported interface with Advise and Unadvise at dispatch IDs 1 and 2.
 */
using System;
using System.Runtime.InteropServices;
using IxteTo;
using IxteTo.GuidsDefinitions;

[Serializable]
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode), ComVisible(true)]
[Guid(GUIDS.CLSID_DEFINE_ConnectionParams)]
public struct SConnectionParams
{
    [MarshalAs(UnmanagedType.BStr)]
    public string m_IP;

    [MarshalAs(UnmanagedType.U2)]
    public ushort m_port;

    [MarshalAs(UnmanagedType.BStr)]
    public string m_http_IP;

    [MarshalAs(UnmanagedType.U2)]
    public ushort m_http_port;
};

[Serializable]
[ComVisible(true)]
[Guid(GUIDS.CLSID_DEFINE_AdditionalParams)]
public struct AdditionalParams
{
    [MarshalAs(UnmanagedType.BStr)]
    public string Account;
};

[ComImport]
[Guid(GUIDS.UUID_IBridaRoServerHost)]
public interface IBridaRoProxy
{
    [DispId(1)]
    long Advise();

    [DispId(2)]
    long Unadvise();
}
