/*
 * Application settings stored per user through ApplicationSettingsBase; a synchronized wrapper is
 * shared as Default, and each property reads and writes its own name through the indexer, so
 * UserData can reach the same values by string key. Values read before any save come from the
 * DefaultSettingValue attribute.
 */
using System.Configuration;
using Dalriria.Core.Messenger;

namespace Dalriria.Core
{
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized makes the settings object thread-safe, which matters because uploads, the
        /// timer and the pipe server read it from background threads.
        /// </summary>
        private static readonly Settings _default = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get
            {
                return _default;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpdateSettings
        {
            get { return (bool)this["UpdateSettings"]; }
            set { this["UpdateSettings"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool FirstRun
        {
            get { return (bool)this["FirstRun"]; }
            set { this["FirstRun"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpdateShellExtension
        {
            get { return (bool)this["UpdateShellExtension"]; }
            set { this["UpdateShellExtension"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ApplyUpdateOnNextLaunch
        {
            get { return (bool)this["ApplyUpdateOnNextLaunch"]; }
            set { this["ApplyUpdateOnNextLaunch"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("CopyLinkToClipboard")]
        public JSPostUploadAction UploadAction
        {
            // The getter casts, so any write to this key through UserData must pass a
            // JSPostUploadAction value.
            get { return (JSPostUploadAction)this["UploadAction"]; }
            set { this["UploadAction"] = value; }
        }

        /// <summary>
        /// The Dalriria server that the managers talk to, ending in a slash.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("http://localhost:8080/")]
        public string ServerUrl
        {
            get { return (string)this["ServerUrl"]; }
            set { this["ServerUrl"] = value; }
        }
    }
}
