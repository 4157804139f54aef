namespace IxteTo.GuidsDefinitions
{
    public static class GUIDS
    {
        //module guids

        public const string CLSID_FenraDorProxy_MODULE = "{b6409570-230e-44d0-96b6-172819cb2c43}";
        public const string UUID_IFenraDorIniter = "a126c62a-3cb1-4590-ab0a-f99b627a3ba1";
        public const string CLSID_CFenraDorProxy = "6ff638a5-5a93-4bcb-a959-23d32599e9fe";
        public const string PROG_ID_FenraDorImpl = "GARNEVEX.FenraDor.1";
        public const string CLSID_FenraDorImpl = "066691c8-a9c5-47c3-9a51-cb43b589bac6";
        public const string CLSID_LMAXServerHost_MODULE = "{811834a7-c8f5-425b-b050-7aacb604eccb}";
        public const string UUID_ILMAXServerHost = "1554656c-edae-4e03-9d79-146dd6cb11b1";
        public const string CLSID_CServerHost = "fadc04c1-2644-4965-986c-743d6f127960";
        public const string CLSID_LMAXTradingPluginPropWindow = "b1c2a6bf-f732-45bd-aa23-1d3b945221ee";
        public const string PROG_ID_LMAXTradingPlugin = "GARNEVEX.LMAXTradingPlugin.1";
        public const string CLSID_LMAXTradingPlugin = "e95d3559-2ffb-4f92-8451-ec7fcebbd083";
    }
}
