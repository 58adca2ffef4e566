using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;

namespace Prefs
{
    /// <summary>
    /// The program's saved settings, kept as appSettings in the program's own .config file. Every
    /// key the program reads has a default, used until a value is saved.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Key and default pairs. A saved value always overrides its default, and every key listed
        /// here is always present in the result of RetrieveSettings.
        /// </summary>
        private static readonly string[,] s_defaults =
        {
            { "WindowState", "15" },
            { "RememberWindowPosition", "True" },
            { "WindowPositionX", "-1" },
            { "WindowPositionY", "-1" },
            { "AutoSearchOnStart", "True" },
            { "ExtendedBaudSearch", "False" },
            { "ApertureSpeed", "2" },
            { "FocusInFineString", "Left" },
            { "FocusInCourseString", "Shift+Left" },
            { "FocusOutFineString", "Right" },
            { "FocusOutCourseString", "Shift+Right" },
            { "ApertureOpenString", "Down" },
            { "ApertureCloseString", "Up" },
            { "DistanceUnits", "m" },
            { "PortsToIgnore", "" },
        };

        private static Configuration OpenConfiguration()
        {
            // Opens the appSettings file that sits beside the assembly, so the settings follow the
            // program's own location rather than the user's profile.
            return ConfigurationManager.OpenExeConfiguration(typeof(Settings).Assembly.Location);
        }

        public static Dictionary<string, string> RetrieveSettings()
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            // Defaults go in first so that saved values, copied next, replace them. Saved keys
            // with no default are returned as well.
            for (int i = 0; i < s_defaults.GetLength(0); i++)
            {
                settings[s_defaults[i, 0]] = s_defaults[i, 1];
            }
            KeyValueConfigurationCollection saved = OpenConfiguration().AppSettings.Settings;
            foreach (string key in saved.AllKeys)
            {
                settings[key] = saved[key].Value;
            }
            return settings;
        }

        /// <summary>
        /// The decorated port names ("... (COMn)") that detection skips, kept ";"-separated.
        /// </summary>
        public static StringCollection RetrievePortsToIgnore()
        {
            StringCollection ports = new StringCollection();
            string value;
            // The result of TryGetValue can be ignored because "PortsToIgnore" has a default, so
            // the value is never missing.
            RetrieveSettings().TryGetValue("PortsToIgnore", out value);
            // RemoveEmptyEntries makes an empty value, or a stray or doubled ";", add no entry.
            foreach (string port in value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ports.Add(port.Trim());
            }
            return ports;
        }

        /// <summary>
        /// Saves the given keys, leaving the others as they are.
        /// </summary>
        public static void SaveSettings(Dictionary<string, string> values)
        {
            Configuration config = OpenConfiguration();
            KeyValueConfigurationCollection saved = config.AppSettings.Settings;
            foreach (KeyValuePair<string, string> entry in values)
            {
                // The indexer gives null for a key not yet saved. A new key has to be added,
                // because only an existing entry can have its Value set.
                if (saved[entry.Key] == null)
                {
                    saved.Add(entry.Key, entry.Value);
                }
                else
                {
                    saved[entry.Key].Value = entry.Value;
                }
            }
            // Keys absent from values are left untouched in the file, so callers can save just the
            // settings they changed.
            config.Save(ConfigurationSaveMode.Modified);
        }
    }
}
