namespace Collector.Properties
{
    /// <summary>
    /// アプリケーション設定 (AutoStart の既定値)
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool AutoStart
        {
            get { return (bool)this["AutoStart"]; }
            set { this["AutoStart"] = value; }
        }
    }
}
