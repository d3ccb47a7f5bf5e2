/*
 * Per-user store for the signed-in account, filled by the login handler in JSController through
 * UserData and saved after each field.
 */
using System.Configuration;

namespace Dalriria.Core
{
    /// <summary>
    /// The signed-in user's details, kept apart from the program's settings.
    /// </summary>
    public sealed class UserSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// A synchronized instance, since the upload threads and the state timer read Token in the
        /// background.
        /// </summary>
        private static readonly UserSettings _default = (UserSettings)Synchronized(new UserSettings());

        public static UserSettings Default
        {
            get
            {
                return _default;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Email
        {
            get { return (string)this["Email"]; }
            set { this["Email"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FirstName
        {
            get { return (string)this["FirstName"]; }
            set { this["FirstName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastName
        {
            get { return (string)this["LastName"]; }
            set { this["LastName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Token
        {
            // Empty until a login succeeds; ApplicationChecker treats a non-empty Token as signed
            // in, and UploadManager sends it as the Authorization header.
            get { return (string)this["Token"]; }
            set { this["Token"] = value; }
        }
    }
}
