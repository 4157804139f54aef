namespace IxteTo.GuidsDefinitions
{
    public static class GUIDS
    {
        public const string CLSID_BridaRoServer = "{b1b867f9-e4cb-4b8b-8d11-4471f51fb185}";

        public const string UUID_IBridaRoServerHost = "c7fc3a74-5aa3-454b-a84a-8b1579bbbfc2";
        public const string UUID_CBridaRoServerHost = "f6c59937-610d-4ac1-a95f-bd1fe17c8acb";
    }
}
