using System.Configuration;

namespace MCTP.TallaLio.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default { get { return defaultInstance; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LoginUserName
        {
            get { return (string)this["LoginUserName"]; }
            set { this["LoginUserName"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CheckSaveState
        {
            get { return (bool)this["CheckSaveState"]; }
            set { this["CheckSaveState"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int SeverSelect
        {
            get { return (int)this["SeverSelect"]; }
            set { this["SeverSelect"] = value; }
        }
    }
}
