/// <summary>
/// Holds GUID strings as compile-time constants, grouped by the type library, the data objects, the
/// interface, the event interfaces and the class they name; as const values they are copied into
/// any caller at compile time.
/// </summary>
internal class BC_UIDS {
	
	// Component type library
	public const string UUID_DEFINE_TypeLib		               = "a549b7d2-4b47-4ab6-863e-340a422bdffb";	
	
	// Data passed by other events
	public const string UUID_DEFINE_BCContractData             = "4dcde044-b3c2-4fc0-87a7-ea2f1d2d65e7";
	public const string UUID_DEFINE_BCRTData                   = "7b95b8c0-ddbd-4358-93d2-6d7ec0620861";	
	
	// Interface BELRATOInterface
	public const string UUID_DEFINE_BELRATOInterface            = "1c67fed5-8286-40ff-a2ab-3c86ce5631f5";	
	
	// Events BELRATOEvents
	public const string UUID_DEFINE_BELRATOEvents               = "243431fd-38d1-4b4d-9e68-e6f58fe91eb7";
	/// <summary>
	/// Three event GUIDs sit in this group, and each value must differ from every other GUID here.
	/// </summary>
	public const string UUID_DEFINE_BC_APIHTEvents             = "854a0f09-3982-46a1-9549-5d6265e9dd4d";
	public const string UUID_DEFINE_BC_APIHTEvents2            = "14e08681-5102-472d-93db-909dc2a2961c";
	
	// Class BELRATOClass	
	public const string UUID_DEFINE_BELRATOClass                = "589a8de6-f62b-4282-bbaa-f36fc8517f0d";

}
