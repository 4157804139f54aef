internal class OEC_UIDS
{
    // OEC_UIDS
    public const string UUID_DEFINE_TypeLib = "8f12fa53-c02c-4623-80fb-f99a066b738a";
    public const string UUID_DEFINE_OECDOMData = "2ddef49f-c6b5-4ea3-857b-98cb0d29bf49";
    public const string UUID_DEFINE_OECOrderType = "f340be66-1370-47dd-bb61-258c660c26cb"; 
    public const string UUID_DEFINE_OECOrderState = "53db4a0b-ff8a-4a5d-9116-ce528b93689f";
    public const string UUID_DEFINE_OECOrderTIF = "456f95d6-4aa0-420b-a954-8d04bab2f1e2";
    public const string UUID_DEFINE_OECOrderAddParams = "8d48ae6f-01a9-4048-8ce9-2951e635dced"; 
    public const string UUID_DEFINE_OECOrderParams = "d4bfb85c-0b32-40fd-9142-b67543f4adca"; 
    public const string UUID_DEFINE_OECOrderBaseData = "8b36b9c5-c8a8-4fa2-8d1d-9f6a0b233938"; 
    public const string UUID_DEFINE_OECOrderCollType = "51a1e03a-f201-4675-b2f8-49a96fc6e503";
    public const string UUID_DEFINE_OECOrderCollParams = "22e403e2-cd79-4eda-8d4b-44fb5ca4649c"; 


    public const string UUID_DEFINE_OECConnectParams = "658bdc0a-aeab-4767-90aa-f1ef66208917";
    public const string UUID_DEFINE_OECHistoryType = "f8bf709a-3b98-43d7-9946-eb47f6b0f9d5";
    public const string UUID_DEFINE_OECHistoryRequestParams = "978db005-f123-4587-b454-9c878b43298c";
    public const string UUID_DEFINE_OECRTData = "10b84738-6939-4f00-902c-9c2858a7d7cc";
    public const string UUID_DEFINE_OECDataInfo = "32e81240-c348-4d0f-a1d1-cc40120d9a8d"; 

    public const string UUID_DEFINE_OECTickData = "1abc9b99-ae96-4403-bb73-1421f11e4f38";
    public const string UUID_DEFINE_OECBarData = "f467d29f-cf58-4222-82bf-acaddaa8e4e6";
    public const string UUID_DEFINE_OECContractType = "d2a86fd4-71a9-4715-b5f7-234673f49712";
    public const string UUID_DEFINE_OECContractData = "b3f9cd84-7442-43c1-87c6-216cec03e81f";
    public const string UUID_DEFINE_OECSubscrType = "9d224b5a-49d8-48d4-ad09-0dca35966573";
    public const string UUID_DEFINE_OECReplayType = "c7384e93-70a8-4d88-b9fd-199543166bcb";

    public const string UUID_DEFINE_OECOrderStateEvent = "83620cbc-72ea-4ba4-96b1-4f2ca2b34572";
    public const string UUID_DEFINE_OECOrderFill = "621ad5c7-d039-4b5a-a709-09815b16ce47";
    public const string UUID_DEFINE_OECOrderFilledEvent = "e8b40bdd-4053-4f6e-9c74-c0f26ec4e961";
    public const string UUID_DEFINE_OECOrderConfirmedEvent = "02e9dfe4-7d8f-4119-a186-8425dc4821c6";
    public const string UUID_DEFINE_OECAvgPositionChangedEvent = "f433c5af-7134-495d-ab73-16bce1e236d0";

    public const string UUID_DEFINE_API4Interface = "a98657a2-ac01-4445-b946-9b6cb81bc79b";
    public const string UUID_DEFINE_API4Events = "14094cc8-8ea3-4ab3-8d7d-0a24af006bf5";

    public const string CLSID_DEFINE_APIClass = "cdd7e2e7-b92d-4095-825a-7d0c0951346f";
}
