/*
 * Declares managed wrappers for COM classes so .NET code can create and call them. Each class is
 * marked ComImport with a CLSID Guid, so constructing one with new asks COM to instantiate that
 * class. The runtime routes every extern InternalCall method to the matching member of the COM
 * object, so no method has a managed body. ClassInterfaceType.None means no extra class interface
 * is generated, and callers work through the listed interfaces. ComSourceInterfaces names the
 * outgoing event interfaces, which the implemented _Event interfaces surface to .NET as events. No
 * class holds managed fields, so all state lives in the COM objects.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    /// <summary>
    /// The source list names one event interface, ITC_ItemsChanged. The runtime reads the string as
    /// a null-separated list that ends with a double null, so the trailing \0\0 must stay.
    /// </summary>
    [ComImport, Guid("01667794-4CCC-4EE7-8ADE-B954CBF64C70")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("ATCenterProxy.interop.ITC_ItemsChanged\0\0")]
    public class CATMSStorageClass : ITC_ATMStrategiesStorage, CATMSStorage, ITC_ItemsChanged_Event, ITS_DataChanged, ITC_ATMTradingDataChange
    {
        /// <summary>
        /// The array comes back as a COM SAFEARRAY of VARIANTs converted to object[], so its
        /// elements have no static type and each must be cast by the caller.
        /// </summary>
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern object[] GetItems([In] int _slot, [In] ETM_ATMStrategyType _type);

        /// <summary>
        /// Both the argument and the result cross as COM interface pointers, so the returned
        /// ITC_ATMStrategyItem is a runtime callable wrapper around whatever object the COM side
        /// hands back.
        /// </summary>
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ITC_ATMStrategyItem CreateFrom([In, MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _pattern);

        /// <summary>
        /// DispIds pin these members to fixed dispatch ids that late-bound IDispatch callers
        /// resolve by, so changing a number breaks name-to-id lookups against the COM type.
        /// </summary>
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Add([In, MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _val);

        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Change([In, MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _val);

        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Delete([In, MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _val);

        /// <summary>
        /// _desc is marshalled as a BSTR, and a null string crosses as a null BSTR.
        /// </summary>
        [DispId(14)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateFromAndAdd([In, MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _pattern, [In] int _slot, [In, MarshalAs(UnmanagedType.BStr)] string _desc);

        /// <summary>
        /// The bool parameter has no MarshalAs, so COM interop passes it as a VARIANT_BOOL, with -1
        /// for true and 0 for false.
        /// </summary>
        [DispId(15)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetAutoApply([In, MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _Item, [In] bool _val);

        /// <summary>
        /// Unlike Add, which returns nothing, AddSync hands an ITC_ATMStrategyItem back to the
        /// caller from the same kind of input.
        /// </summary>
        [DispId(16)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ITC_ATMStrategyItem AddSync([In, MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _val);

        /// <summary>
        /// For an object parameter, UnmanagedType.Struct means a COM VARIANT, so the payload can be
        /// any value the runtime can convert to a VARIANT. The same holds for the other
        /// object-taking On methods below.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OnAdded([In, MarshalAs(UnmanagedType.Struct)] object _data);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OnRemoved([In, MarshalAs(UnmanagedType.Struct)] object _data);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OnChanged([In, MarshalAs(UnmanagedType.Struct)] object _data);

        /// <summary>
        /// _bPaused is a plain int rather than bool, so it crosses as an unchanged 32-bit value
        /// with no VARIANT_BOOL conversion.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OnPaused([In] int _bPaused);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OnAutoAppliedAdd([In, MarshalAs(UnmanagedType.Struct)] object _new_defaults);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OnAutoAppliedRemoved([In, MarshalAs(UnmanagedType.Struct)] object _new_defaults);

        /// <summary>
        /// These notification methods take a bare int, which is passed through without conversion.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OnSymbolCategoryChanged([In] int _new_val);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OnAACountChanged([In] int _new_val);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OnAAStateChanged([In] int _new_val);
    }

    /// <summary>
    /// Two source interfaces are listed, ITC_ListItemsChanged first. Each name ends in \0 and a
    /// final extra \0 closes the list. The class exposes both interfaces through its two _Event
    /// interfaces.
    /// </summary>
    [ComImport, Guid("4B5F0F2C-76D3-4F1D-82F8-035B76DA0A13")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0")]
    public class CAccountsCollClass : ITC_AccountList, CAccountsColl, ITC_ListItemsChanged_Event, ITC_Clearable, ITC_ItemContent, ITC_ItemsChanged_Event
    {
        /// <summary>
        /// Clear is the only member declared on this class. Its other members reach callers through
        /// the implemented interfaces.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Clear();
    }

    /// <summary>
    /// This class shares ITC_PositionListFilter with both position collection classes, so code
    /// written against that interface can drive any of the three.
    /// </summary>
    [ComImport, Guid("0F44A42E-B129-433C-8D13-37BC05A0A371")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0")]
    public class CActiveATMsCollClass : ITC_ActiveATMsList, CActiveATMsColl, ITC_ListItemsChanged_Event, ITC_PositionListFilter, ITC_Clearable, ITC_ItemContent, ITC_ItemsChanged_Event
    {
        /// <summary>
        /// Apply and ApplySync are separate COM entry points with the same empty signature. Whether
        /// either one waits for completion is decided by the COM object, not by this declaration.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Apply();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ApplySync();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Clear();
    }

    /// <summary>
    /// This class follows the same pattern as the other collections. It adds ITC_AlertListFilter,
    /// which is where its Apply and ApplySync belong.
    /// </summary>
    [ComImport, Guid("62B66815-86A5-42EB-BC81-C516864237B7")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0")]
    public class CAlertsCollClass : ITC_AlertList, CAlertsColl, ITC_ListItemsChanged_Event, ITC_Clearable, ITC_ItemContent, ITC_AlertListFilter, ITC_ItemsChanged_Event
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Clear();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Apply();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ApplySync();
    }

    /// <summary>
    /// The four CListLikeFilter classes declare the same three members and implement matching
    /// interfaces, differing only in CLSID and their own coclass interface, so one piece of calling
    /// code can use any of them through ITC_ListLikeFilter.
    /// </summary>
    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("292792BF-54CA-47C1-B7B8-D90640E19BEE")]
    [ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0")]
    public class CListLikeFilterIntClass : ITC_ListLikeFilterContent, CListLikeFilterInt, ITC_ListItemsChanged_Event, ITC_ListLikeFilter, ITC_ItemsChanged_Event
    {
        /// <summary>
        /// Val crosses as a VARIANT, so it can carry whatever value type the filter holds, and the
        /// bool result is converted back from a VARIANT_BOOL.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsDefault([In, MarshalAs(UnmanagedType.Struct)] object Val);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetCurrentAsDefault();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ResetEmptyFilter2Default([In] bool _val);
    }

    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("AB469CCE-5634-43CB-B37B-F016B5A91CD1")]
    [ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0")]
    public class CListLikeFilterMaskIntClass : ITC_ListLikeFilterContent, CListLikeFilterMaskInt, ITC_ListItemsChanged_Event, ITC_ListLikeFilter, ITC_ItemsChanged_Event
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsDefault([In, MarshalAs(UnmanagedType.Struct)] object Val);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetCurrentAsDefault();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ResetEmptyFilter2Default([In] bool _val);
    }

    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("FBEBD378-F1FA-48FE-BE76-2E651B76A4DA")]
    [ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0")]
    public class CListLikeFilterStringsClass : ITC_ListLikeFilterContent, CListLikeFilterStrings, ITC_ListItemsChanged_Event, ITC_ListLikeFilter, ITC_ItemsChanged_Event
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsDefault([In, MarshalAs(UnmanagedType.Struct)] object Val);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetCurrentAsDefault();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ResetEmptyFilter2Default([In] bool _val);
    }

    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("F769CB2B-8F09-4237-979E-ED227FCA2D01")]
    [ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0")]
    public class CListLikeFilterSymbolsClass : ITC_ListLikeFilterContent, CListLikeFilterSymbols, ITC_ListItemsChanged_Event, ITC_ListLikeFilter, ITC_ItemsChanged_Event
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsDefault([In, MarshalAs(UnmanagedType.Struct)] object Val);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetCurrentAsDefault();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ResetEmptyFilter2Default([In] bool _val);
    }

    /// <summary>
    /// Unlike the other collections, this class also declares per-row getters keyed by an int
    /// index, alongside the same Clear, Apply and ApplySync trio.
    /// </summary>
    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("58202FE7-4139-44F2-AA13-967A27FE04D5")]
    [ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0")]
    public class CLogsCollClass : ITC_LogList, CLogsColl, ITC_ListItemsChanged_Event, ITC_Clearable, ITC_ItemContent, ITC_LogListFilter, ITC_ItemsChanged_Event
    {
        /// <summary>
        /// SpecialName with the get_ prefix marks each of these as an indexed property accessor.
        /// The marshaller converts each returned BSTR to a managed string and frees it, so callers
        /// never release it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(3)]
        [SpecialName]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern string get_Symbol([In] int index);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(4)]
        [SpecialName]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern string get_Broker([In] int index);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(5)]
        [SpecialName]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern string get_Message([In] int index);

        /// <summary>
        /// The enum comes back as the COM side's integer reinterpreted as ETM_MessageCategory, with
        /// no range check, so an undefined value can appear.
        /// </summary>
        [DispId(6)]
        [SpecialName]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ETM_MessageCategory get_Category([In] int index);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(7)]
        [SpecialName]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern string get_Source([In] int index);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(8)]
        [SpecialName]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern string get_BrokerSymbol([In] int index);

        /// <summary>
        /// Rather than returning a single field, get_Item returns the whole row at index as an
        /// ITC_LogItem interface.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(10)]
        [SpecialName]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ITC_LogItem get_Item([In] int index);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Clear();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Apply();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ApplySync();
    }

    /// <summary>
    /// This class matches the other filtered collections, with ITC_OrderListFilter supplying the
    /// Apply and ApplySync pair.
    /// </summary>
    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("00847B7D-630E-4414-922D-DECC02FBBA7D")]
    [ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0")]
    public class COrdersCollClass : ITC_OrderList, COrdersColl, ITC_ListItemsChanged_Event, ITC_Clearable, ITC_ItemContent, ITC_OrderListFilter, ITC_ItemsChanged_Event
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Clear();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Apply();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ApplySync();
    }

    /// <summary>
    /// The attributes here are listed in a different order than on the other classes, which has no
    /// effect.
    /// </summary>
    [ComImport, Guid("0F667142-D3D4-460F-90E8-63CF1E1124A1")]
    [ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CPositionsCollClass : ITC_OpenPositionList, CPositionsColl, ITC_ListItemsChanged_Event, ITC_PositionListFilter, ITC_Clearable, ITC_ItemContent, ITC_ItemsChanged_Event
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Apply();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ApplySync();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Clear();
    }

    /// <summary>
    /// This class implements ITC_OpenPositionList like CPositionsCollClass and differs from it only
    /// in CLSID and its coclass interface, so both can be handled through the same interfaces.
    /// </summary>
    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("CFEC8235-5BB2-45D8-AED6-DD25E925E05A")]
    [ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0")]
    public class CPositionsHistoryCollClass : ITC_OpenPositionList, CPositionsHistoryColl, ITC_ListItemsChanged_Event, ITC_PositionListFilter, ITC_Clearable, ITC_ItemContent, ITC_ItemsChanged_Event
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Apply();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ApplySync();

        /// <summary>
        /// As on every collection here, Clear goes straight to the COM object's implementation.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Clear();
    }
}
