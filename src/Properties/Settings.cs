using System.Configuration;

namespace RENTERO.Properties
{
    // user settings that the form reads and saves between runs
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        // map load delay in ms, shown in maploaddelay
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int delayMS
        {
            get { return (int)this["delayMS"]; }
            set { this["delayMS"] = value; }
        }

        // last port that connected, restored into commportB
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string comm_port
        {
            get { return (string)this["comm_port"]; }
            set { this["comm_port"] = value; }
        }

        // bluetooth address of the last board, saved by goOnline
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string JB4address
        {
            get { return (string)this["JB4address"]; }
            set { this["JB4address"] = value; }
        }
    }
}
