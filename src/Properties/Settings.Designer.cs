namespace PenPusher.Properties
{
    using System.Configuration;

    /// <summary>
    /// The user's settings, as Settings.settings lists them.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string HubAddress
        {
            get { return (string)this["HubAddress"]; }
            set { this["HubAddress"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int HubPort
        {
            get { return (int)this["HubPort"]; }
            set { this["HubPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string EmailAddress
        {
            get { return (string)this["EmailAddress"]; }
            set { this["EmailAddress"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PhoneNumber
        {
            get { return (string)this["PhoneNumber"]; }
            set { this["PhoneNumber"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ProxyEnabled
        {
            get { return (bool)this["ProxyEnabled"]; }
            set { this["ProxyEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("SOCKS5")]
        public string ProxyType
        {
            get { return (string)this["ProxyType"]; }
            set { this["ProxyType"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyHost
        {
            get { return (string)this["ProxyHost"]; }
            set { this["ProxyHost"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1080")]
        public int ProxyPort
        {
            get { return (int)this["ProxyPort"]; }
            set { this["ProxyPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyUsername
        {
            get { return (string)this["ProxyUsername"]; }
            set { this["ProxyUsername"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyPassword
        {
            get { return (string)this["ProxyPassword"]; }
            set { this["ProxyPassword"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool HideWhenMinimized
        {
            get { return (bool)this["HideWhenMinimized"]; }
            set { this["HideWhenMinimized"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("3600")]
        public int RemoveAfterSeconds
        {
            get { return (int)this["RemoveAfterSeconds"]; }
            set { this["RemoveAfterSeconds"] = value; }
        }
    }
}
