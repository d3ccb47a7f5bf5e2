/*
 * Gets and sets values by property name on the two settings stores, Settings.Default and
 * UserSettings.Default; a key must match a property declared there.
 */
namespace Dalriria.Core.Helpers
{
    /// <summary>
    /// Reads and writes settings by name; every write is saved at once.
    /// </summary>
    public static class UserData
    {
        public static object GetSettingsForKey(string key)
        {
            return Settings.Default[key];
        }

        public static void SetSettingsForKey(string key, object value)
        {
            Settings.Default[key] = value;
            // Save persists the whole store, so the value survives a restart without any later
            // save call.
            Settings.Default.Save();
        }

        public static object GetUserSettingsForKey(string key)
        {
            return UserSettings.Default[key];
        }

        public static void SetUserSettingsForKey(string key, object value)
        {
            UserSettings.Default[key] = value;
            UserSettings.Default.Save();
        }
    }
}
