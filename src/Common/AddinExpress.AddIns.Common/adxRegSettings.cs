/*
 * Reads and writes typed option values under HKEY_CURRENT_USER, at keys built from a product name
 * and an optional subkey. Reads open the key read-only and return the caller's default when the
 * key or value is missing or doesn't parse. Writes create the key as needed. Booleans are stored
 * as DWORD 0 or 1. Decimals are stored as invariant-culture strings, so they read back the same
 * under any locale.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace AddinExpress.AddIns.Common
{
    /// <summary>
    /// Options stored under the current user's registry key of the product.
    /// </summary>
    public static class adxRegSettings
    {
        public static string GetOptionsRegistryKey(string productName, string subKey)
        {
            // For example, product "Sort" with subkey "Options" gives Software\Sort\Options, and a
            // null or empty subkey gives Software\Sort.
            return @"Software\" + productName + (string.IsNullOrEmpty(subKey) ? string.Empty : @"\" + subKey);
        }

        private static object get(string key, string name)
        {
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(key))
            {
                // A missing key yields null rather than an exception, and every getter treats null
                // as "use the default".
                return regKey == null ? null : regKey.GetValue(name);
            }
        }

        private static void set(string key, string name, object value, RegistryValueKind kind)
        {
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(key))
            {
                regKey.SetValue(name, value, kind);
            }
        }

        public static bool RegGetBoolValue(string key, string name, bool defaultValue)
        {
            // Any non-zero integer reads as true, and the default goes through as 1 or 0.
            return RegGetIntValue(key, name, defaultValue ? 1 : 0) != 0;
        }

        public static void RegSetBoolValue(string key, string name, bool value)
        {
            RegSetIntValue(key, name, value ? 1 : 0);
        }

        public static int RegGetIntValue(string key, string name, int defaultValue)
        {
            object value = get(key, name);
            int result;
            // The value is turned to text first, so a DWORD 5 and a string "5" both read as 5,
            // while text like "abc" gives the default.
            return value != null && int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out result) ? result : defaultValue;
        }

        public static void RegSetIntValue(string key, string name, int value)
        {
            set(key, name, value, RegistryValueKind.DWord);
        }

        public static decimal RegGetDecimalValue(string key, string name, decimal defaultValue)
        {
            object value = get(key, name);
            decimal result;
            // Parsed with the invariant culture to match RegSetDecimalValue, so "2.5" reads as 2.5
            // even where the comma is the decimal separator.
            return value != null && decimal.TryParse(Convert.ToString(value), NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static void RegSetDecimalValue(string key, string name, decimal value)
        {
            set(key, name, value.ToString(CultureInfo.InvariantCulture), RegistryValueKind.String);
        }
    }
}
