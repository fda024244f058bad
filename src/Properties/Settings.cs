/*
 * Holds three user-scoped settings behind one shared instance reached through Default: the upgrade
 * flag, the email and the licence key. Each property reads or writes the base class's indexer
 * under its own name. A change is only stored when Save is called, as the register button and the
 * tests do.
 */
using System.Configuration;

namespace iTunesFolderWatch.Properties
{
    /// <summary>
    /// The user's settings: the licence details and whether settings from an earlier version
    /// still have to be upgraded.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance for thread-safe access, and every caller of
        /// Default shares this object.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Defaults to true, so a new settings store reports an upgrade as due until a start saves
        /// it as false, which the upgrade test checks after reloading.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool UpgradeSettings
        {
            get
            {
                return ((bool)(this["UpgradeSettings"]));
            }
            set
            {
                this["UpgradeSettings"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string email
        {
            get
            {
                return ((string)(this["email"]));
            }
            set
            {
                this["email"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string LicenceKey
        {
            get
            {
                return ((string)(this["LicenceKey"]));
            }
            set
            {
                this["LicenceKey"] = value;
            }
        }
    }
}
