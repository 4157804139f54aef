// ReSharper disable once CheckNamespace
namespace IxteTo.GuidsDefinitions
{
    /// <summary>
    /// String constants used in Guid attributes as the COM identities of the plugin's classes,
    /// structs and host interfaces. Changing one changes the identity that COM clients register and
    /// look up.
    /// </summary>
    public static class GUIDS
    {
        public const string CLSID_DEFINE_BridaRoPluginPlugin = "beb5e660-9d58-41a7-9600-6d4f555fa5c6";
        public const string CLSID_DEFINE_BridaRoPlugin = "f10081f9-f2a2-4257-875b-968ca3616dd0";
        public const string CLSID_DEFINE_PropWindow = "4d743dc7-ecd1-410d-8f0e-e6646f971c09";
        public const string CLSID_DEFINE_ConnectionParams = "1f362ea3-509f-4a19-9e6a-2391ee488292";
        public const string CLSID_DEFINE_AdditionalParams = "1e46e2b0-d446-459f-9a82-56e23c32604e";
        /// <summary>
        /// Unlike the others, this value is wrapped in braces.
        /// </summary>
        public const string CLSID_BridaRoServer = "{b1b867f9-e4cb-4b8b-8d11-4471f51fb185}";
        public const string UUID_IBridaRoServerHost = "c7fc3a74-5aa3-454b-a84a-8b1579bbbfc2";
        public const string UUID_CBridaRoServerHost = "f6c59937-610d-4ac1-a95f-bd1fe17c8acb";
    }
}
