/*
 * Static helpers that store and read named values under a fixed Software subkey of
 * HKEY_LOCAL_MACHINE, with one subkey per Key argument. SaveSetting creates the subkey when it is
 * absent, while GetSetting never creates one. Each helper closes the key it opens, except GetKey,
 * which hands the open key to its caller.
 */
using Microsoft.Win32;

namespace VapourShared
{
    public class Settings
    {
        public static void SaveSetting(string Key, string Name, object Value)
        {
            RegistryKey readKey = null;

            try
            {
                readKey = Registry.LocalMachine.OpenSubKey("Software\\BitSync\\" + Key, true);

                if (readKey == null)
                {
                    readKey = Registry.LocalMachine.CreateSubKey("Software\\BitSync\\" + Key);
                }

                readKey.SetValue(Name, Value);
            }
            finally
            {
                if (readKey != null)
                {
                    readKey.Close();
                }
            }
        }

        /// <summary>
        /// Returns an empty string when either the subkey or the value is missing. Any other value
        /// comes back through ToString.
        /// </summary>
        public static string GetSetting(string Key, string Name)
        {
            RegistryKey readKey = null;

            try
            {
                readKey = Registry.LocalMachine.OpenSubKey("Software\\BitSync\\" + Key, false);

                if (readKey != null)
                {
                    return readKey.GetValue(Name) == null ? string.Empty : readKey.GetValue(Name).ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            finally
            {
                if (readKey != null)
                {
                    readKey.Close();
                }
            }
        }

        /// <summary>
        /// Returns an open key that the caller must close, creating the subkey first when it is
        /// missing.
        /// </summary>
        public static RegistryKey GetKey(string Key)
        {
            RegistryKey existingKey = Registry.LocalMachine.OpenSubKey("Software\\BitSync\\" + Key);
            if (existingKey == null)
            {
                return Registry.LocalMachine.CreateSubKey("Software\\BitSync\\" + Key);
            }
            else
            {
                return existingKey;
            }
        }
    }
}
