/// <summary>
/// Holds fixed GUID strings as compile-time constants so code in the same assembly can refer to
/// each identifier by name instead of repeating its literal. The class has no state or behaviour of
/// its own. Each value is a lowercase, hyphenated 36-character string without braces, a form that
/// Guid parsing and the Guid attribute accept.
/// </summary>
internal class CQG_UIDS
{
	/// <summary>
	/// The type-library entries are separate values of the same string type, so swapping two of
	/// them would change which identifier each name stands for without any compile error.
	/// </summary>
	public const string UUID_DEFINE_TypeLib = "9af02b7a-9e98-4b3a-940c-7a5fe51be6d3";

	public const string UUID_DEFINE_TraderTypeLib = "9e1ada99-428c-420e-b5fa-24386889a67c";

	public const string UUID_DEFINE_CQGDOMData = "8bb0a75d-8b0a-43d4-b6d2-0c152d19c2ea";

	public const string UUID_DEFINE_CQGOrderType = "579bf1ff-d0aa-4e3d-ac2a-104b1cfece2e";

	public const string UUID_DEFINE_CQGOrderState = "e28c03d9-9059-4295-b7d6-09274449e9d7";

	public const string UUID_DEFINE_CQGOrderTIF = "ec73afad-8ae0-4c0e-b092-07a7f329c29d";

	public const string UUID_DEFINE_CQGOrderAddParams = "be06d88b-7ce3-4050-b226-d3c628dbda9c";

	public const string UUID_DEFINE_CQGOrderParams = "d3b419b4-5550-4808-b4d8-0ad6747ff1fb";

	public const string UUID_DEFINE_CQGOrderBaseData = "0bfc7fe6-deae-4acc-962b-7d2d225c521e";

	public const string UUID_DEFINE_CQGOrderCollType = "f8f84d72-d626-40a5-8050-7b7c971d63a0";

	public const string UUID_DEFINE_CQGOrderCollParams = "481e8ed8-965b-4a0d-81b0-727e4b9a30b8";

	public const string UUID_DEFINE_CQGConnectParams = "b83abc45-558a-46f4-8ef2-3e12ce0917d8";

	public const string UUID_DEFINE_CQGHistoryType = "a3906b20-d569-4f3c-8773-6fc7057a122c";

	public const string UUID_DEFINE_CQGHistoryRequestParams = "06cbae6f-0dda-4e32-90ec-dbf80b1eab2c";

	public const string UUID_DEFINE_CQGRTData = "36e21940-5a55-46d5-90f4-82be2215fc22";

	public const string UUID_DEFINE_CQGDataInfo = "d3bbd14f-593e-45c8-b657-203b9611c495";

	public const string UUID_DEFINE_CQGTickData = "aaf877fc-789a-4af6-9143-f0e8727e7330";

	public const string UUID_DEFINE_CQGBarData = "d570292b-d43e-477b-b42e-4d2e3e90ee28";

	public const string UUID_DEFINE_CQGContractType = "7253dff7-5d91-454e-b715-7efbdbd3ea02";

	public const string UUID_DEFINE_CQGContractData = "a21ff54b-7fe2-4bd1-9fad-34d4383923ad";

	public const string UUID_DEFINE_CQGSubscrType = "6fbef226-b1f2-4966-88a6-74f218677061";

	public const string UUID_DEFINE_CQGReplayType = "afb2e5b6-7f13-4690-90e7-8043f4269b7b";

	/// <summary>
	/// The event entries are ordinary string constants like the rest. Two names must never be given
	/// the same value, or they would stand for one identifier.
	/// </summary>
	public const string UUID_DEFINE_CQGOrderStateEvent = "b77299e1-f2a9-4ff6-9b22-786a190e8cec";

	public const string UUID_DEFINE_CQGOrderFill = "24ec6dbb-a194-4c13-be8d-a55bea1f4abc";

	public const string UUID_DEFINE_CQGOrderFilledEvent = "0354e8a5-8431-4e15-9b74-1f1dd7d0d2f3";

	public const string UUID_DEFINE_CQGOrderConfirmedEvent = "a897b11f-da95-4a98-86d8-b61879c12f76";

	public const string UUID_DEFINE_CQGAvgPositionChangedEvent = "949c88f7-6861-4261-b45f-78507f953a66";

	public const string UUID_DEFINE_API4Interface = "6e112fe8-245c-4a2c-8784-8e5278833d99";

	public const string UUID_DEFINE_API4Events = "8ad92afe-c982-4a9f-98ed-70959dc7f414";

	/// <summary>
	/// Constants prefixed CLSID_ differ from the UUID_ ones only by name. The compiler treats both
	/// groups the same way, as constant strings that can appear in attribute arguments.
	/// </summary>
	public const string CLSID_DEFINE_APIClass = "73a0614a-c538-4a17-90be-75e49a45af65";

	public const string CLSID_DEFINE_TraderAPIClass = "16870185-a3f2-4911-b90d-c6c9d5a2c727";
}
